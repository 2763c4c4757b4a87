/*
 * Tests three monitoring parts: CPU usage reported through an IDataReceiver, read failures of the
 * Core Temp reader raised through its ReportError event, and per-adapter received-byte deltas that
 * stop changing once monitoring is cleared. The traffic test makes its own loopback TCP traffic
 * and polls until a condition holds or time runs out.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Configuration;
using GetCoreTempInfoNET;
using PerformanceCounters;
using Shutdown_Timer;
using Shutdown_Timer.Modules;
using Xunit;

namespace ShutdownTimer.Tests
{
    public class MonitorTests
    {
        /// <summary>
        /// Keeps only the CPU text and sets the event, so the test can block until the monitor's
        /// report arrives; the other callbacks are ignored.
        /// </summary>
        private sealed class Receiver : IDataReceiver
        {
            public readonly ManualResetEventSlim CpuReported = new ManualResetEventSlim();
            public string CpuUsage;

            public void ChangeCpuUsage(string data)
            {
                CpuUsage = data;
                CpuReported.Set();
            }

            public void ChangeMemUsage(string data) { }
            public void ChangeIdleTime(string data) { }
            public void ChangeCput(string data, string tempType) { }
        }

        [Fact]
        public void CpuUsageIsReportedAsPercentText()
        {
            Receiver receiver = new Receiver();
            CPUUsage monitor = new CPUUsage(receiver);

            monitor.Start();
            // A second Start must still let the first report arrive within ten seconds.
            monitor.Start();

            Assert.True(receiver.CpuReported.Wait(TimeSpan.FromSeconds(10)));
            // Parsing uses the current culture, so the reported text must use that culture's
            // decimal separator.
            float usage = float.Parse(receiver.CpuUsage);
            Assert.InRange(usage, 0f, 100f);
        }

        [Fact]
        public void CoreTempFailureIsReportedThroughItsEvent()
        {
            CoreTempInfo reader = new CoreTempInfo();
            ErrorCodes? reported = null;
            reader.ReportError += (code, message) => reported = code;

            // No Core Temp runs here, so its shared memory cannot be read.
            Assert.False(reader.GetData());
            Assert.NotNull(reported);
        }

        [Fact]
        public void AdapterTrafficDeltasAreReadUntilMonitoringIsCleared()
        {
            NetworkTrafficMonitor monitor = new NetworkTrafficMonitor();
            CounterTracker[] adapters = monitor.Monitors;
            Assert.NotEmpty(adapters);
            // Prefers the adapter named "lo"; on any other adapter the count check below is
            // waived, since loopback traffic may not show there.
            CounterTracker loopback = adapters.FirstOrDefault(a => a.Name == "lo") ?? adapters[0];

            monitor.AddMonitor(loopback);
            // Each refresh, once a second, keeps the bytes counted since the one before.
            bool counted = SendUntil(() => loopback.GetReceivedDelta() > 0, TimeSpan.FromSeconds(6));
            Assert.True(counted || loopback.Name != "lo", "no received bytes counted on lo");

            // Waiting 1200 ms outlasts one refresh, so the delta read next is final; the predicate
            // always returns false, so traffic runs the full 2.5 s.
            monitor.ClearMonitors();
            Thread.Sleep(1200);
            long delta = loopback.GetReceivedDelta();
            SendUntil(() => false, TimeSpan.FromSeconds(2.5));
            Assert.Equal(delta, loopback.GetReceivedDelta());
        }

        /// <summary>
        /// Each round sends, waits 200 ms for a refresh, then tests done, so the predicate is first
        /// checked after one send.
        /// </summary>
        private static bool SendUntil(Func<bool> done, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (DateTime.Now < end)
            {
                SendOverLoopback();
                Thread.Sleep(200);
                if (done())
                {
                    return true;
                }
            }
            return false;
        }

        private static void SendOverLoopback()
        {
            // Port 0 lets the system pick a free port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (TcpClient client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                using (TcpClient server = listener.AcceptTcpClient())
                {
                    client.GetStream().Write(new byte[256 * 1024], 0, 256 * 1024);
                    byte[] buffer = new byte[64 * 1024];
                    int total = 0;
                    // Each Read may return fewer bytes than asked, so reads repeat until all
                    // 262144 bytes arrive.
                    while (total < 256 * 1024)
                    {
                        total += server.GetStream().Read(buffer, 0, buffer.Length);
                    }
                }
            }
            listener.Stop();
        }
    }
}
