using System;
using System.Threading;

namespace Shutdown_Timer.Modules
{
    /// <summary>
    /// A monitor that reads its value about once a second on a background thread and reports it
    /// as text to the receiver. A reading that fails is skipped.
    /// </summary>
    internal abstract class MonitorModule
    {
        protected readonly IDataReceiver receiver;
        private readonly object startLock = new object();
        private bool started;

        protected MonitorModule(IDataReceiver receiver)
        {
            this.receiver = receiver;
        }

        /// <summary>
        /// Starts the background loop on the first call; later calls return at once.
        /// </summary>
        public void Start()
        {
            lock (startLock)
            {
                if (started)
                {
                    return;
                }
                started = true;
            }

            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        protected abstract void Report();

        private void Run()
        {
            while (true)
            {
                try
                {
                    Report();
                }
                catch (Exception)
                {
                    // Skip this report and try again in a second.
                }
                Thread.Sleep(1000);
            }
        }
    }
}
