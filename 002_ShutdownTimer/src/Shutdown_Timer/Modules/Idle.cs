using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Shutdown_Timer.Modules
{
    /// <summary>
    /// Reports the whole seconds since the last keyboard or mouse input, about once a second.
    /// </summary>
    internal class Idle : MonitorModule
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        public Idle(IDataReceiver receiver) : base(receiver)
        {
        }

        protected override void Report()
        {
            LASTINPUTINFO info = new LASTINPUTINFO();
            info.cbSize = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO));
            if (GetLastInputInfo(ref info))
            {
                // Both are milliseconds since boot and wrap after about 49.7 days; the unsigned
                // difference stays right across the wrap.
                uint idleMs = unchecked((uint)Environment.TickCount - info.dwTime);
                receiver.ChangeIdleTime((idleMs / 1000).ToString(CultureInfo.CurrentCulture));
            }
        }
    }
}
