using System;
using System.Runtime.InteropServices;
using NativeInterop;

namespace GetCoreTempInfoNET
{
    /// <summary>
    /// Reads the values Core Temp publishes in its shared memory block "CoreTempMappingObject".
    /// </summary>
    public class CoreTempInfo
    {
        private const string MappingName = "CoreTempMappingObject";
        private const uint FILE_MAP_READ = 4;
        private const int ERROR_FILE_NOT_FOUND = 2;
        private const int ERROR_ACCESS_DENIED = 5;

        /// <summary>
        /// Layout of Core Temp's shared memory, 4-byte aligned.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct CoreTempSharedData
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public uint[] uiLoad;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public uint[] uiTjMax;
            public uint uiCoreCnt;
            public uint uiCPUCnt;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public float[] fTemp;
            public float fVID;
            public float fCPUSpeed;
            public float fFSBSpeed;
            public float fMultiplier;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
            public byte[] sCPUName;
            public byte ucFahrenheit;
            public byte ucDeltaToTjMax;
        }

        private uint[] tjMax = new uint[0];
        private float[] temperatures = new float[0];
        private uint coreCount;
        private bool isFahrenheit;
        private bool isDeltaToTjMax;

        /// <summary>
        /// Raised when GetData fails, with the kind of failure and a message.
        /// </summary>
        public event ErrorOccured ReportError;

        /// <summary>
        /// TjMax of each CPU, from the last successful GetData.
        /// </summary>
        public uint[] TjMax
        {
            get { return tjMax; }
        }

        /// <summary>
        /// Temperature values of every core of every CPU (CoreCount * CPUCount entries). They are
        /// distances to TjMax when IsDeltaToTjMax is set.
        /// </summary>
        public float[] Temperatures
        {
            get { return temperatures; }
        }

        /// <summary>
        /// Number of cores of each CPU.
        /// </summary>
        public uint CoreCount
        {
            get { return coreCount; }
        }

        /// <summary>
        /// True when Core Temp reports in Fahrenheit.
        /// </summary>
        public bool IsFahrenheit
        {
            get { return isFahrenheit; }
        }

        /// <summary>
        /// True when Temperatures hold the distance to TjMax rather than the temperature.
        /// </summary>
        public bool IsDeltaToTjMax
        {
            get { return isDeltaToTjMax; }
        }

        /// <summary>
        /// Reads the shared memory once. Returns false, and raises ReportError, on failure.
        /// </summary>
        public bool GetData()
        {
            ErrorCodes errorCode = ErrorCodes.DataRetrieveFailed;
            string errorMessage = null;
            IntPtr mapping = IntPtr.Zero;
            IntPtr view = IntPtr.Zero;
            try
            {
                mapping = NativeMethods.OpenFileMapping(FILE_MAP_READ, false, MappingName);
                if (mapping == IntPtr.Zero)
                {
                    int error = Marshal.GetLastWin32Error();
                    if (error == ERROR_ACCESS_DENIED)
                    {
                        errorCode = ErrorCodes.AccessDenied;
                        errorMessage = "Access to Core Temp's shared memory was denied.";
                    }
                    else if (error == ERROR_FILE_NOT_FOUND)
                    {
                        errorCode = ErrorCodes.CoreTempNotFound;
                        errorMessage = "Core Temp's shared memory was not found. Is Core Temp running?";
                    }
                    else
                    {
                        errorMessage = "Could not open Core Temp's shared memory (error " + error + ").";
                    }
                }
                else
                {
                    view = NativeMethods.MapViewOfFile(mapping, FILE_MAP_READ, 0, 0, 0);
                    if (view == IntPtr.Zero)
                    {
                        int error = Marshal.GetLastWin32Error();
                        if (error == ERROR_ACCESS_DENIED)
                        {
                            errorCode = ErrorCodes.AccessDenied;
                        }
                        errorMessage = "Could not map Core Temp's shared memory (error " + error + ").";
                    }
                    else
                    {
                        Read(view);
                    }
                }
            }
            catch (Exception ex)
            {
                // E.g. kernel32 is missing (not Windows) or the block could not be marshalled.
                errorCode = ErrorCodes.DataRetrieveFailed;
                errorMessage = ex.Message;
            }
            finally
            {
                if (view != IntPtr.Zero)
                {
                    NativeMethods.UnmapViewOfFile(view);
                }
                if (mapping != IntPtr.Zero)
                {
                    NativeMethods.CloseHandle(mapping);
                }
            }

            if (errorMessage != null)
            {
                OnError(errorCode, errorMessage);
                return false;
            }
            return true;
        }

        private void Read(IntPtr view)
        {
            CoreTempSharedData data = (CoreTempSharedData)Marshal.PtrToStructure(view, typeof(CoreTempSharedData));

            // Guard against counts that are out of range (e.g. a block not filled in yet).
            uint cores = Math.Min(data.uiCoreCnt, 256u);
            uint cpus = Math.Min(data.uiCPUCnt, 128u);
            uint total = Math.Min(cores * cpus, 256u);

            float[] temps = new float[total];
            Array.Copy(data.fTemp, temps, (int)total);

            tjMax = data.uiTjMax;
            temperatures = temps;
            coreCount = cores;
            isFahrenheit = data.ucFahrenheit != 0;
            isDeltaToTjMax = data.ucDeltaToTjMax != 0;
        }

        private void OnError(ErrorCodes code, string message)
        {
            ErrorOccured handler = ReportError;
            if (handler != null)
            {
                handler(code, message);
            }
        }
    }
}
