using System;
using System.Data.SQLite;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using Shutdown_Timer.Properties;

namespace Shutdown_Timer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IDataReceiver
    {
        /// <summary>
        /// Picks the condition for the task at currentTask[0] by its type. Every branch but the
        /// date branch with no date used ends with a callback registered, so this method returns
        /// before the condition is met.
        /// </summary>
        void ConditionalStartTimer()
        {
            
            if (arrayTaskType[currentTask[0]] == constDate)
            {
                bool ignoreDate = true;

                if (arrayUsesDate[currentTask[0]] != constIgnored) ignoreDate = false;

                // With the date ignored the value label gets a leading space before the time.
                string conditionVal = ignoreDate ? "" : arrayDateValue[currentTask[0]];

                lblTimerConditionValue.Content = conditionVal + " " + arrayTimeValue[currentTask[0]];
                lblTimerTask.Content = (currentTask[0] + 1) + ". When the Date is " + arrayDateValue[currentTask[0]] + " and the System Time is " + arrayTimeValue[currentTask[0]];

                if (!ignoreDate)
                {
                    lblTimerCondition.Content = "Date & Time:";

                    void Waiting()
                    {
                        lblTimerStatus.Content = "Waiting for Date condition to be met, " + conditionVal;
                    }

                    // Re-entering ConditionalStartTimer when the date is met re-reads the task
                    // type, so the same task is evaluated again rather than advanced here.
                    MonitorCondition.AddNewCondition(Waiting, () => {
                        ConditionalStartTimer();
                    }, true);

                    return;
                }


            }
            else if (arrayTaskType[currentTask[0]] == constTime)
            {
                // Throws FormatException if the stored time value is not numeric. Above zero it is
                // shown as a remaining count, otherwise as a clock time.
                double totalMins = Convert.ToDouble(arrayTimeValue[currentTask[0]]);
                string timeCond = arrayTimeValue[currentTask[0]];

                lblTimerConditionValue.Content = arrayTimeValue[currentTask[0]];
                lblTimerTask.Content = (currentTask[0] + 1) + ". When the Time is " + arrayTimeValue[currentTask[0]];

                
                if (totalMins > 0)
                {

                    lblTimerCondition.Content = "Time Remaining:";
                    
                }
                else
                {

                    lblTimerCondition.Content = "Time:";
                }




                void Waiting()
                {
                    if (totalMins > 0)
                        lblTimerStatus.Content = "Waiting for Time condition to be met, " + timeCond;
                    else
                        lblTimerStatus.Content = timeCond;
                }


                MonitorCondition.AddNewCondition(Waiting, () => {
                    lblTimerCounter.Content = "";
                    // Unlike the date and CPU branches, a met time condition marks the task passed
                    // and advances directly.
                    arrayTaskSuccess[currentTask[0]] = constPassed;
                    SwitchToNextTask();
                }, true);

                return;
                

                
            }

            else if (arrayTaskType[currentTask[0]] == constCpuThreshold)
            {
                lblTimerConditionValue.Content = arrayTimeValue[currentTask[0]]+"%";


                // Captured once, so the Waiting callback always shows the usage read at
                // registration, not a live value.
                double currentCpuU = appCPUUsage;

                void Waiting()
                {
                    lblTimerCondition.Content = "CPU Usage:";
                    lblTimerConditionValue.Content = currentCpuU + "%";
                    lblTimerTask.Content = (currentTask[0] + 1) + ". When the CPU Usage is " + tasks[currentTask[0]].FirstValue + " " + tasks[currentTask[0]].SecondValue + "%";
                }

                MonitorCondition.AddNewCondition(Waiting, () => {
                    ConditionalStartTimer();
                }, true);

            }
            else
            {
                int setTimer = 0;

                void Success()
                {
                    lblTimerStatus.Content = "Timer Running";

                    // Minutes to seconds, e.g. 5 minutes gives 300. A non-numeric
                    // textGlobalMinutes throws FormatException.
                    setTimer = Convert.ToInt32(textGlobalMinutes.Text) * 60; //number of seconds

                    void Tick()
                    {
                        // Seconds are not zero-padded, so 125 seconds shows as "2:5".
                        lblTimerCounter.Content = (setTimer / 60) + ":" + (setTimer % 60);
                    }

                    MonitorTime.AddNewTimeEvent(Tick, onComplete: () => {
                        // Set before switching so the next task sees the global timer as already
                        // counted.
                        global_timer_has_counted = true;
                        arrayTaskSuccess[currentTask[0]] = constPassed;
                        SwitchToNextTask();
                    });
                }

                Success();
            }

        }
    }
}
