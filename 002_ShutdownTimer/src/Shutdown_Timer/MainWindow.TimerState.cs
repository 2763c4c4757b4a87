/*
 * Runs the memory-threshold countdowns for the timer's current task on a background worker, and
 * supplies the status and task labels that the monitoring modes show. Each Run method reads the
 * countdown length on the UI thread, then waits until available memory crosses the task's
 * threshold. Once it does, it counts down one second per pass and sends every label write through
 * the owner's Dispatcher. At zero it starts the owner's shutdown action, and a pending
 * cancellation ends the run earlier. The Show methods read the shared currentTask index, tickTimer
 * and task values, and as WPF label writes they must run on the UI thread.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;

namespace Shutdown_Timer
{
    public partial class MainWindow : Window, IDataReceiver
    {
        private sealed partial class TimerState
        {
            /// <summary>
            /// DoWork handler. The task's SecondValue is the memory threshold, converted to a
            /// double on every check. The condition is checked again before each counted second. If
            /// memory falls back, the countdown pauses in the inner loop but keeps its
            /// RemainingSeconds.
            /// </summary>
            public void RunWaitForMemoryAbove(object sender, DoWorkEventArgs e)
            {
                CountdownScope scope = new CountdownScope();
                scope.State = this;
                scope.RemainingSeconds = 0;
                // Reading the TextBox needs the UI thread, so this call is invoked synchronously.
                // For 2 minutes, RemainingSeconds becomes 120. Text that is not a number makes
                // Convert.ToInt32 throw inside this call.
                Owner.Dispatcher.Invoke(new UiAction(scope.ReadDurationFromInput));

                while (true)
                {
                    // A cancel ends the wait for the memory condition too.
                    while (!(Owner.availableRam > Convert.ToDouble(Owner.tasks[currentTask[0]].SecondValue)))
                    {
                        // The inner loop polls without pausing, so it can only exit when
                        // availableRam changes while it spins or a cancel is requested.
                        if (Owner.TimerWorker.CancellationPending)
                        {
                            return;
                        }
                    }
                    Owner.Dispatcher.Invoke(new UiAction(ShowRunningTimerStatus));
                    // Cancellation is also honoured once per counted second.
                    if (Owner.TimerWorker.CancellationPending == true)
                    {
                        Owner.TimerWorker.CancelAsync();
                        return;
                    }
                    // The check comes before the decrement. With a count of 120, the counter shows
                    // 2:0 down to 0:1 over 120 passes, and the shutdown starts on pass 121. A
                    // count of 0 shuts down as soon as memory qualifies.
                    if (scope.RemainingSeconds <= 0)
                    {
                        Owner.InitializeShutdownAction();
                        return;
                    }
                    Owner.Dispatcher.Invoke(new UiAction(scope.ShowCountdown));
                    scope.RemainingSeconds--;
                    // Each pass sleeps one second, and the dispatcher calls add their own time, so
                    // the countdown runs slightly slower than real time.
                    Thread.Sleep(1000);
                }
            }

            public void ShowWaitingMemoryAboveStatus()
            {
                Owner.lblTimerStatus.Content = "Waiting for Available Memory to go above " + Owner.tasks[currentTask[0]].SecondValue;
            }

            public void ShowMemoryMonitoringStatus()
            {
                // tickTimer is split as minutes:seconds with no zero padding, so 125 shows as 2:5.
                Owner.lblTimerStatus.Content = "Monitoring Memory Usage for " + tickTimer / 60 + ":" + tickTimer % 60;
            }

            /// <summary>
            /// Same as RunWaitForMemoryAbove with the comparison reversed. The countdown advances
            /// only while availableRam is below the threshold.
            /// </summary>
            public void RunWaitForMemoryBelow(object sender, DoWorkEventArgs e)
            {
                CountdownScope scope = new CountdownScope();
                scope.State = this;
                scope.RemainingSeconds = 0;
                Owner.Dispatcher.Invoke(new UiAction(scope.ReadDurationFromInput));

                while (true)
                {
                    while (!(Owner.availableRam < Convert.ToDouble(Owner.tasks[currentTask[0]].SecondValue)))
                    {
                        if (Owner.TimerWorker.CancellationPending)
                        {
                            return;
                        }
                    }
                    Owner.Dispatcher.Invoke(new UiAction(ShowRunningTimerLabel));
                    if (Owner.TimerWorker.CancellationPending == true)
                    {
                        Owner.TimerWorker.CancelAsync();
                        return;
                    }
                    if (scope.RemainingSeconds <= 0)
                    {
                        Owner.InitializeShutdownAction();
                        return;
                    }
                    Owner.Dispatcher.Invoke(new UiAction(scope.ShowCountdown));
                    scope.RemainingSeconds--;
                    Thread.Sleep(1000);
                }
            }

            public void ShowWaitingMemoryBelowStatus()
            {
                Owner.lblTimerStatus.Content = "Waiting for Available Memory to go below " + Owner.tasks[currentTask[0]].SecondValue;
            }

            public void ShowIdleStatus()
            {
                // currentTask[0] is zero-based, so index 0 is shown as task 1. FirstValue is the
                // idle limit in minutes, while idleTime is shown in seconds.
                Owner.lblTimerTask.Content = currentTask[0] + 1 + ". When the system is Idle for " + Owner.tasks[currentTask[0]].FirstValue + " Minutes";
                Owner.lblTimerCondition.Content = "Idle For:";
                Owner.lblTimerConditionValue.Content = Owner.idleTime + " Seconds";
            }

            public void ShowWaitingInactivityStatus()
            {
                Owner.lblTimerStatus.Content = "Waiting for System Inactivity time to reach " + Owner.tasks[currentTask[0]].FirstValue + " minutes";
            }

            public void ShowNetworkUsageStatus()
            {
                Owner.lblTimerStatus.Content = "Monitoring Network Usage for " + tickTimer / 60 + ":" + tickTimer % 60;
            }

            public void ShowWaitingNetworkAboveStatus()
            {
                // FirstValue names the network whose speed is compared against ThirdValue, in
                // kbps.
                Owner.lblTimerStatus.Content = "Waiting for network " + Owner.tasks[currentTask[0]].FirstValue + " Speed to go above " + Owner.tasks[currentTask[0]].ThirdValue + " kbps";
            }

            public void ShowNetworkUsageCountdown()
            {
                Owner.lblTimerStatus.Content = "Monitoring Network Usage for " + tickTimer / 60 + ":" + tickTimer % 60;
            }

            public void ShowWaitingNetworkBelowStatus()
            {
                Owner.lblTimerStatus.Content = "Waiting for network " + Owner.tasks[currentTask[0]].FirstValue + " Speed to go below " + Owner.tasks[currentTask[0]].ThirdValue + " kbps";
            }

            public void ShowProcessCondition()
            {
                Owner.lblTimerTask.Content = currentTask[0] + 1 + ". When the process: " + Owner.tasks[currentTask[0]].FirstValue + " , is " + Owner.tasks[currentTask[0]].SecondValue;
                Owner.lblTimerCondition.Content = "Process:";
                // When the combo box holds the Other.. entry, the process is shown by the file
                // name of currentFileName, without its extension.
                if (Owner.comboProcess.Text != "Other..")
                    Owner.lblTimerConditionValue.Content = Owner.comboProcess.Text;
                else
                    Owner.lblTimerConditionValue.Content = Path.GetFileNameWithoutExtension(Owner.currentFileName);
            }

            public void ShowProcessMonitoringStatus()
            {
                Owner.lblTimerStatus.Content = "Monitoring Processes for " + tickTimer / 60 + ":" + tickTimer % 60;
            }

            public void ShowWaitingProcessRunningStatus()
            {
                // Only the file name of FirstValue, without its extension, is shown, so a path
                // ending in app.exe appears as app.
                Owner.lblTimerStatus.Content = "Waiting for " + Path.GetFileNameWithoutExtension(Owner.tasks[currentTask[0]].FirstValue) + " to be running";
            }

            public void ShowProcessMonitoringCountdown()
            {
                Owner.lblTimerStatus.Content = "Monitoring Processes for " + tickTimer / 60 + ":" + tickTimer % 60;
            }

            public void ShowWaitingProcessStoppedStatus()
            {
                Owner.lblTimerStatus.Content = "Waiting for " + Path.GetFileNameWithoutExtension(Owner.tasks[currentTask[0]].FirstValue) + " to stop running";
            }

            private void ShowRunningTimerStatus()
            {
                Owner.lblTimerStatus.Content = "Running Timer";
            }

            /// <summary>
            /// Sets the same text as ShowRunningTimerStatus; the below-threshold run uses this one.
            /// </summary>
            private void ShowRunningTimerLabel()
            {
                Owner.lblTimerStatus.Content = "Running Timer";
            }

            /// <summary>
            /// Holds the countdown for a single Run call, so the worker loop and the dispatcher
            /// callbacks share one RemainingSeconds. State gives access to the owner's controls.
            /// </summary>
            private sealed class CountdownScope
            {
                public TimerState State;
                public int RemainingSeconds;

                public void ReadDurationFromInput()
                {
                    RemainingSeconds = Convert.ToInt32(State.Owner.textGlobalMinutes.Text) * 60;
                }

                public void ShowCountdown()
                {
                    // Uses the same unpadded minutes:seconds format as the status labels, so 61
                    // shows as 1:1.
                    State.Owner.lblTimerCounter.Content = RemainingSeconds / 60 + ":" + RemainingSeconds % 60;
                }
            }
        }
    }
}
