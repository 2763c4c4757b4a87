using System.Diagnostics;
using System.Globalization;

namespace Shutdown_Timer.Modules
{
    /// <summary>
    /// Reports the available memory, in whole megabytes, about once a second.
    /// </summary>
    internal class MemUsage : MonitorModule
    {
        private PerformanceCounter counter;

        public MemUsage(IDataReceiver receiver) : base(receiver)
        {
        }

        protected override void Report()
        {
            if (counter == null)
            {
                counter = new PerformanceCounter("Memory", "Available MBytes");
            }
            receiver.ChangeMemUsage(counter.NextValue().ToString("0", CultureInfo.CurrentCulture));
        }
    }
}
