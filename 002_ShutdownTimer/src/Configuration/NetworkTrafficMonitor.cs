/*
 * Builds one tracker per instance of the "Network Interface" performance counter category,
 * skipping the loopback instance, and lets callers choose which trackers are watched. Trackers
 * added through UpdateMonitoring or AddMonitor take a snapshot and join a synchronized list. A
 * one-second timer then calls Refresh on each watched tracker from a thread-pool thread. The timer
 * is switched on when trackers are added and off when ClearMonitors or RemoveMonitor leaves the
 * watched list empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using PerformanceCounters;

namespace Configuration
{
    class NetworkTrafficMonitor
    {
        private readonly System.Timers.Timer timer;
        /// <summary>
        /// Every non-loopback interface tracker, filled once in the constructor and not changed
        /// afterwards.
        /// </summary>
        private readonly ArrayList counters;
        private readonly ArrayList monitored;

        public NetworkTrafficMonitor()
        {
            counters = new ArrayList();
            // Synchronized, since the timer reads it on a thread-pool thread.
            monitored = ArrayList.Synchronized(new ArrayList());
            InitializeCounters();

            // The interval is in milliseconds, and the timer starts disabled, so RefreshAll does
            // not run until a tracker is added.
            timer = new System.Timers.Timer(1000);
            timer.Elapsed += RefreshAll;
        }

        private void InitializeCounters()
        {
            PerformanceCounterCategory pcg = new PerformanceCounterCategory("Network Interface");
            String[] instNames = pcg.GetInstanceNames();

            for (int i = 0; i < instNames.Length; i++)
            {
                string item = instNames[i];

                // Only this exact instance name is skipped; other loopback names are kept.
                if (item == "MS TCP Loopback interface")
                {
                    continue;
                }

                CounterTracker obj = new CounterTracker(item);
                obj.receivedCounter = new PerformanceCounter("Network Interface", "Bytes Received/sec", item);
                obj.sentCounter = new PerformanceCounter("Network Interface", "Bytes Sent/sec", item);

                counters.Add(obj);
            }
        }

        private void RefreshAll(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread, so it walks a copy taken under the list's lock while
            // Add, Remove or Clear may change the list.
            foreach (CounterTracker item in monitored.ToArray())
            {
                item.Refresh();
            }
        }

        /// <summary>
        /// Returns a new array on each call, so callers cannot change the internal list.
        /// </summary>
        public CounterTracker[] Monitors
        {
            get
            {
                return (CounterTracker[])counters.ToArray(typeof(CounterTracker));
            }
        }

        public void UpdateMonitoring()
        {
            // With no interfaces found, the timer stays off.
            if (counters.Count > 0)
            {
                foreach (CounterTracker item in counters.Cast<CounterTracker>().Where(IsNotMonitored))
                {
                    monitored.Add(item);
                    item.CaptureSnapshot();
                }
                timer.Enabled = true;
            }
        }

        public void AddMonitor(CounterTracker obj)
        {
            // An already watched tracker turns the timer back on without taking a new snapshot.
            if (monitored.Contains(obj))
            {
                timer.Enabled = true;
                return;
            }
            monitored.Add(obj);
            obj.CaptureSnapshot();
            timer.Enabled = true;
        }

        public void ClearMonitors()
        {
            monitored.Clear();
            timer.Enabled = false;
        }

        public void RemoveMonitor(CounterTracker obj)
        {
            if (monitored.Contains(obj))
            {
                monitored.Remove(obj);
            }

            // This check runs even when obj was not watched, so calling this on an empty list
            // still stops the timer.
            if (monitored.Count == 0)
            {
                timer.Enabled = false;
            }
        }

        private bool IsNotMonitored(CounterTracker obj)
        {
            return !monitored.Contains(obj);
        }
    }
}
