using System.Diagnostics;
using System.Globalization;

namespace Shutdown_Timer.Modules
{
    /// <summary>
    /// Reports the total processor load, in whole percent, about once a second.
    /// </summary>
    internal class CPUUsage : MonitorModule
    {
        private PerformanceCounter counter;

        public CPUUsage(IDataReceiver receiver) : base(receiver)
        {
        }

        protected override void Report()
        {
            if (counter == null)
            {
                // The first NextValue always returns 0; the next one covers the second in between.
                counter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                counter.NextValue();
                return;
            }
            receiver.ChangeCpuUsage(counter.NextValue().ToString("0", CultureInfo.CurrentCulture));
        }
    }
}
