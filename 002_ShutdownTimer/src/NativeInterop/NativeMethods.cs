/*
 * Declares kernel32 entry points for two jobs: loading a native library and looking up its
 * exports, and opening a named file mapping, mapping a view of it, then unmapping the view and
 * closing the handle. The mapping calls set SetLastError, so their error codes can be read through
 * Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;

namespace NativeInterop
{
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, EntryPoint = "CloseHandle", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, EntryPoint = "FreeLibrary", ExactSpelling = true)]
        public static extern IntPtr FreeLibrary(IntPtr module);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, EntryPoint = "GetProcAddress", ExactSpelling = true)]
        public static extern IntPtr GetProcAddress(IntPtr module, string procName);

        /// <summary>
        /// ExactSpelling is false, so with the Ansi charset the runtime may bind the ANSI-suffixed
        /// export.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, EntryPoint = "LoadLibrary", ExactSpelling = false)]
        public static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, EntryPoint = "MapViewOfFile", SetLastError = true)]
        public static extern IntPtr MapViewOfFile(IntPtr fileMappingObject, uint desiredAccess, uint fileOffsetHigh, uint fileOffsetLow, uint numberOfBytesToMap);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, EntryPoint = "OpenFileMapping", SetLastError = true)]
        public static extern IntPtr OpenFileMapping(uint desiredAccess, bool inheritHandle, string name);

        /// <summary>
        /// The Win32 function reports success as a nonzero value, which arrives here as an IntPtr.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, EntryPoint = "UnmapViewOfFile", SetLastError = true)]
        public static extern IntPtr UnmapViewOfFile(IntPtr baseAddress);
    }
}
