using System.Diagnostics;
using System.Windows.Forms;

namespace Shutdown_Timer.Actions
{
    /// <summary>
    /// The power actions the timer runs when its tasks are done. A forced action closes running
    /// programs without asking.
    /// </summary>
    internal class Shutdown
    {
        public void ShutDown(bool force)
        {
            RunShutdownCommand("/s /t 0", force);
        }

        public void Restart(bool force)
        {
            RunShutdownCommand("/r /t 0", force);
        }

        public void LogOff(bool force)
        {
            RunShutdownCommand("/l", force);
        }

        /// <summary>
        /// Sleep. Wake events stay on, so a waitable timer armed before can wake the system.
        /// </summary>
        public void Sleep(bool force)
        {
            Application.SetSuspendState(PowerState.Suspend, force, false);
        }

        private static void RunShutdownCommand(string arguments, bool force)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("shutdown", force ? arguments + " /f" : arguments);
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;
            Process.Start(startInfo);
        }
    }
}
