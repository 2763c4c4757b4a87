/*
 * Schedules a delayed wake-up through a Win32 waitable timer and can optionally run a program when
 * it fires. The constructor calls ScheduleShutdown, which arms the timer through ScheduleTimer,
 * then calls Shutdown.Sleep and sets the thread execution state. ScheduleTimer stores the timer
 * handle and launch delegate in static fields and starts a separate thread running WaitForTimer.
 * That thread blocks on the handle, closes it, and then runs ProcessLauncher.Launch, which calls
 * StartProgram. Both fields must be set before the thread starts, because it reads them.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using Shutdown_Timer.Actions;

namespace ShutdownTimer
{
    internal partial class ShutdownScheduler
    {
        private delegate void LaunchCallback();

        private delegate void WakeUpHandler(string wakeUpTime);

        /// <summary>
        /// This is the largest uint value, passed as the wait timeout so that WaitForTimer blocks
        /// until the timer is signalled.
        /// </summary>
        private const uint Infinite = 4294967295u;
        /// <summary>
        /// Waitable timer due times are counted in 100-nanosecond units, so one second is ten
        /// million ticks.
        /// </summary>
        private const long TicksPerSecond = 10000000L;
        private static object wakeUpCallback;
        private static object launchCallback;
        /// <summary>
        /// ScheduleTimer writes this before the wait thread starts; that thread then reads it and
        /// closes it.
        /// </summary>
        private static IntPtr timerHandle;

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll")]
        private static extern IntPtr CreateWaitableTimer(IntPtr timerAttributes, bool manualReset, string timerName);

        [DllImport("kernel32.dll")]
        private static extern bool SetWaitableTimer(IntPtr timer, [In] ref System.Runtime.InteropServices.ComTypes.FILETIME dueTime, int period,
            LaunchCallback completionRoutine, IntPtr argToCompletionRoutine, bool resume);

        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern int WaitForSingleObject(IntPtr handle, uint milliseconds);

        [DllImport("kernel32.dll")]
        private static extern bool CancelWaitableTimer(IntPtr timer);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern ExecutionState SetThreadExecutionState(ExecutionState flags);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ScheduleTimer(long seconds, object path, object arguments)
        {
            var launcher = new ProcessLauncher();
            launcher.path = (string) path;
            launcher.arguments = (string) arguments;

            // A negative due time is relative to now. For 60 seconds, -60 * 10,000,000 gives
            // -600,000,000.
            var dueTime = -seconds * TicksPerSecond;
            var fileTime = default(System.Runtime.InteropServices.ComTypes.FILETIME);
            // FILETIME holds the 64-bit value as two 32-bit halves. For -600,000,000, the low half
            // cast to int is -600,000,000, and the arithmetic shift gives a high half of -1.
            fileTime.dwLowDateTime = (int) (dueTime & 4294967295L);
            fileTime.dwHighDateTime = (int) (dueTime >> 32);

            var callback = new LaunchCallback(launcher.Launch);
            // The wait thread runs the chosen program once the timer has fired; with no program
            // chosen the timer only wakes the system. The static field keeps the delegate alive.
            launchCallback = string.IsNullOrEmpty(launcher.path) ? null : callback;
            timerHandle = CreateWaitableTimer(IntPtr.Zero, false, "WaitableTimer");
            // resume is true so the timer can wake the system from sleep when it fires. No
            // completion routine is queued: it would run only on an alertable wait of this thread.
            SetWaitableTimer(timerHandle, ref fileTime, 0, null, IntPtr.Zero, true);

            // This thread is started only after timerHandle and launchCallback are set, since
            // WaitForTimer reads both of them.
            var thread = new Thread(WaitForTimer);
            thread.Start();

            if (wakeUpCallback != null)
            {
                ((WakeUpHandler) wakeUpCallback).Invoke(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WaitForTimer()
        {
            // This wait blocks only this thread, not the caller. The handle is closed once the
            // timer has fired.
            WaitForSingleObject(timerHandle, Infinite);
            CloseHandle(timerHandle);
            if (launchCallback != null)
            {
                ((LaunchCallback) launchCallback).Invoke();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void StartProgram(object fileName, object arguments)
        {
            var process = new Process();
            process.StartInfo.FileName = (string) fileName;
            process.StartInfo.Arguments = (string) arguments;
            process.Start();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ScheduleShutdown(long seconds, object path, object arguments)
        {
            // The timer is armed first, so its due time counts from before Sleep is called.
            ScheduleTimer(seconds, path, arguments);
            var shutdown = new Shutdown();
            shutdown.Sleep(true);
            SetThreadExecutionState(ExecutionState.Continuous);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ShutdownScheduler(long seconds, string path, string arguments)
        {
            // All scheduling happens here, so building an instance arms the timer and starts the
            // wait thread.
            ScheduleShutdown(seconds, path, arguments);
        }

        /// <summary>
        /// Holds path and arguments so that the parameterless LaunchCallback delegate can pass them
        /// on to StartProgram.
        /// </summary>
        private sealed class ProcessLauncher
        {
            public string path;
            public string arguments;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Launch()
            {
                StartProgram(path, arguments);
            }
        }
    }
}
