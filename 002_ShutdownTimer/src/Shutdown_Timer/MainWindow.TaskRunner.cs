/*
 * Runs the scheduled task list on a background worker. Once a second it updates the display, reads
 * the module of the current task, and tests that task's condition against the clock, CPU usage or
 * temperature, free memory, idle time, network speed or a running process. Progress lives in one
 * TimerState object shared with small view objects, whose display methods are sent to the window's
 * dispatcher. Most conditions must hold without a break for the task's minutes before the list
 * moves on, while Time and Idle pass as soon as they are met. When the last task is satisfied, a
 * final countdown handler is attached to a fresh TimerWorker, that worker is started and polling
 * ends; cancelling TaskWorker is the only other way out of the loop.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Markup;


namespace Shutdown_Timer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IDataReceiver, IComponentConnector
    {
        #region Support Methods
        //Background worker that checks the current task once per second
        private void TaskWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // checkTime becomes true inside the Time block once the date part is satisfied, either
            // because the date is ignored or because it is today, and it is reset to false at the
            // start of every Time pass.
            bool checkTime = false;
            // Every module block reuses conditionStr to hold the operator or mode read from the
            // current task.
            string conditionStr;

            // schedCtrl carries all progress for this run: the current task index, the task count,
            // and tickTimer, the seconds the current condition still has to hold. Every view
            // object below is given it as State.
            TimerState schedCtrl = new TimerState();
            schedCtrl.Owner = this;
            PushSettingsUpdate();
            // The last-task tests compare currentTask[0] + 1 against numberOfTasks, so while this
            // is still 0, any met condition is treated as the last one and starts the final
            // countdown.
            schedCtrl.numberOfTasks = 0;
            // The current task index is kept in slot 0 of this one-element array, and every read
            // below goes through currentTask[0]; 0 is the first task.
            schedCtrl.currentTask = new int[1];
            // tickTimer counts seconds, so a task set to 2 minutes starts at 120. tasks[0] is read
            // here, so the list needs at least one task before the worker runs.
            schedCtrl.tickTimer = GetTaskMinutes(tasks[0]) * 60;

            // A new worker is made on every run, so the one DoWork handler this method attaches
            // before it returns is the only one it adds to that worker.
            BackgroundWorker worker = new BackgroundWorker();
            SetWorkerSupportsCancellation(worker, true);
            this.TimerWorker = worker;

            // InitializeTaskList runs once, on the UI thread, before the first poll.
            InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.InitializeTaskList), new object[0]);

            // The loop exits on cancellation of TaskWorker, not of TimerWorker. Every branch
            // that starts the final countdown returns, so no later pass adds it again.
            while (!IsWorkerCancellationPending(TaskWorker))
            {
                // The one-second sleep paces the loop. Each countdown below takes one off
                // tickTimer per pass, so a pass stands for one second plus the time the checks
                // themselves take.
                SleepThread(1000);
                // The display is refreshed on every pass before any condition is tested.
                InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.UpdateTick), new object[0]);

                // The module checks are separate ifs rather than else-ifs. When a block advances
                // to the next task, a later block can test that new task in the same pass, while a
                // block earlier in this order waits for the next pass.
                if (AreStringsEqual(GetTaskModule(tasks[schedCtrl.currentTask[0]]), "Time"))
                {
                    // New view objects are built on every pass. Each gets its values as fields and
                    // schedCtrl as State before its method is sent to the dispatcher with an empty
                    // argument array.
                    DateConditionView dateView = new DateConditionView();
                    dateView.State = schedCtrl;
                    // ignoreDate and conditionVal are reset before UpdateConditionDisplay runs,
                    // and ignoreDate is read right after it. The dispatcher call must therefore
                    // finish before InvokeOnDispatcher returns for the flag to take effect on this
                    // pass.
                    dateView.ignoreDate = false;
                    checkTime = false;
                    dateView.conditionVal = "";
                    InvokeOnDispatcher(GetDispatcher(this), new UiAction(dateView.UpdateConditionDisplay), new object[0]);

                    // When the date is ignored, only the time of day matters, so the check goes
                    // straight to the time comparison.
                    if (dateView.ignoreDate)
                    {
                        checkTime = true;
                    }
                    else
                    {
                        // The first task value holds the date. Comparing short date strings
                        // matches on the calendar day alone and disregards any time part.
                        DateTime taskDate = ParseDate(GetTaskFirstValue(tasks[schedCtrl.currentTask[0]]));
                        if (AreStringsEqual(taskDate.ToShortDateString(), GetCurrentDateTime().ToShortDateString()))
                        {
                            checkTime = true;
                        }
                        else
                        {
                            // The date is not today, so this pass only reports how far away it is
                            // and never reaches the time test.
                            DateWaitView dateTrigger = new DateWaitView();
                            dateTrigger.DateCondition = dateView;
                            dateTrigger.State = schedCtrl;
                            DateTime targetDate = ParseDate(GetTaskFirstValue(tasks[schedCtrl.currentTask[0]]));
                            DateTime now = GetCurrentDateTime();
                            TimeSpan untilDate = targetDate.Subtract(now);
                            // Days are rounded up. A target 1.4 days away gives 2 and shows "2
                            // days left.", while one 0.5 days away gives 1 and switches to the
                            // hours-and-minutes form.
                            double daysLeft = RoundUpToWholeNumber(untilDate.TotalDays);
                            // A result of 0 or less means the date has passed. For example, 0.06
                            // days in the past rounds up to 0, so the history message is shown
                            // instead.
                            if (daysLeft > 0d)
                            {
                                if (daysLeft < 2d)
                                {
                                    // Only the Hours and Minutes parts of the span are shown.
                                    // Below two rounded days the span is at most one day, so 750
                                    // minutes shows as 12 hours and 30 minutes.
                                    TimeSpan remaining = CreateTimeSpanFromMinutes(untilDate.TotalMinutes);
                                    dateTrigger.dateCond = (string)ConcatObjects(new object[]
                                    {
                                        RoundUpToWholeNumber(remaining.Hours),
                                        " hours and ",
                                        RoundUpToWholeNumber(remaining.Minutes),
                                        " minutes remaining."
                                    });
                                }
                                else
                                {
                                    dateTrigger.dateCond = (string)ConcatTwoObjects(daysLeft, " days left.");
                                }
                                InvokeOnDispatcher(GetDispatcher(this), new UiAction(dateTrigger.ShowDateWaiting), new object[0]);
                            }
                            else
                            {
                                InvokeOnDispatcher(GetDispatcher(this), new UiAction(ShowDateInHistoryMessage), new object[0]);
                            }
                        }
                    }

                    // checkTime is true only when the date was ignored or is today; on any other
                    // day the time is not examined at all.
                    if (checkTime)
                    {
                        // The second task value holds the time of day.
                        DateTime taskTime = ParseDate(GetTaskSecondValue(tasks[schedCtrl.currentTask[0]]));
                        // Short time strings in common cultures leave out seconds, so the match
                        // holds for every poll during that minute. It acts only once, because it
                        // either advances the task or returns.
                        if (AreStringsEqual(taskTime.ToShortTimeString(), GetCurrentDateTime().ToShortTimeString()))
                        {
                            // This is the last task when no index follows it. With 3 tasks that is
                            // index 2, since 2 + 1 >= 3.
                            if (schedCtrl.currentTask[0] + 1 >= schedCtrl.numberOfTasks)
                            {
                                // TimeCountdownWork is attached to the worker created at the top
                                // of this run, which is then started unless already busy.
                                // Returning ends polling, so the handler is attached only once.
                                AddDoWorkHandler(TimerWorker, new DoWorkEventHandler(TimeCountdownWork));
                                if (!IsWorkerBusy(TimerWorker))
                                {
                                    StartWorker(TimerWorker);
                                }
                                return;
                            }
                            // The increment is reached only when currentTask[0] + 1 <
                            // numberOfTasks, so the index stays below the task count. tickTimer is
                            // reloaded with the new task's minutes in seconds.
                            schedCtrl.currentTask[0]++;
                            schedCtrl.tickTimer = GetTaskMinutes(tasks[schedCtrl.currentTask[0]]) * 60;
                        }
                        else
                        {
                            // The set minute has not arrived yet, so this works out and shows how
                            // long is left.
                            TimeConditionView timeView = new TimeConditionView();
                            timeView.DateView = dateView;
                            timeView.State = schedCtrl;
                            DateTime targetTime = ParseDate(GetTaskSecondValue(tasks[schedCtrl.currentTask[0]]));
                            DateTime currentTime = GetCurrentDateTime();
                            TimeSpan untilTime = targetTime.Subtract(currentTime);
                            // With the date ignored, a time already passed today means tomorrow. A
                            // target of 08:00 with the clock at 09:30 gives -90 minutes, and
                            // adding one day gives 1350 minutes.
                            if (IsTimeSpanLessThan(untilTime, TimeSpan.Zero) && dateView.ignoreDate)
                            {
                                untilTime = AddTimeSpans(untilTime, DaysToTimeSpan(1d));
                            }
                            // Minutes are rounded up, so 3.2 minutes counts as 4.
                            timeView.totalMins = RoundUpToWholeNumber(untilTime.TotalMinutes);
                            if (timeView.totalMins > 0d)
                            {
                                // Below five rounded minutes the text switches to seconds, so 3.2
                                // minutes shows as "192 seconds left.".
                                if (timeView.totalMins < 5d)
                                {
                                    timeView.timeCond = (string)ConcatTwoObjects(RoundUpToWholeNumber(untilTime.TotalSeconds), " seconds left.");
                                }
                                else
                                {
                                    timeView.timeCond = (string)ConcatTwoObjects(timeView.totalMins, " minutes left.");
                                }
                            }
                            else
                            {
                                // A dated task whose time has already gone today lands here, since
                                // only an ignored date rolls the span over to the next day.
                                timeView.timeCond = "Timer will not run as date is before todays date.";
                            }
                            InvokeOnDispatcher(GetDispatcher(this), new UiAction(timeView.UpdateTimeCondition), new object[0]);
                        }
                    }
                }

                // For CPU Usage the first task value is Above or Below, and the second is the
                // threshold.
                if (AreStringsEqual(GetTaskModule(tasks[schedCtrl.currentTask[0]]), "CPU Usage"))
                {
                    CpuConditionView cpuView = new CpuConditionView();
                    cpuView.State = schedCtrl;
                    RunCpuUsageWork(cpuUsageMonitor);
                    // The reading is floored, so 42.9 compares as 42.
                    cpuView.currentCpuU = FloorValue(GetCpuUsage());
                    InvokeOnDispatcher(GetDispatcher(this), new UiAction(cpuView.UpdateCpuCondition), new object[0]);

                    conditionStr = (string)GetTaskFirstValue(tasks[schedCtrl.currentTask[0]]);
                    // A null operator, or one other than Above or Below, skips the test and leaves
                    // tickTimer untouched for this pass.
                    if (conditionStr != null)
                    {
                        if (AreStringsEqual(conditionStr, "Above"))
                        {
                            // The reading must stay past the threshold for a whole hold period.
                            // While tickTimer is above 0, each pass shows the countdown and takes
                            // one second off, and the pass that finds it at 0 either starts the
                            // final countdown or moves on. A 2-minute task therefore needs 120
                            // passes in a row and acts on the 121st.
                            if (cpuView.currentCpuU > ParseDouble(GetTaskSecondValue(tasks[schedCtrl.currentTask[0]])))
                            {
                                if (schedCtrl.tickTimer > 0)
                                {
                                    InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowCpuAboveCountdown), new object[0]);
                                    schedCtrl.tickTimer--;
                                }
                                else if (schedCtrl.currentTask[0] + 1 >= schedCtrl.numberOfTasks)
                                {
                                    AddDoWorkHandler(TimerWorker, new DoWorkEventHandler(CpuAboveCountdownWork));
                                    if (!IsWorkerBusy(TimerWorker))
                                    {
                                        StartWorker(TimerWorker);
                                    }
                                    return;
                                }
                                else
                                {
                                    schedCtrl.currentTask[0]++;
                                    schedCtrl.tickTimer = GetTaskMinutes(tasks[schedCtrl.currentTask[0]]) * 60;
                                }
                            }
                            else
                            {
                                // Any pass where the condition fails reloads the full hold period,
                                // so the seconds must run without a break.
                                schedCtrl.tickTimer = GetTaskMinutes(tasks[schedCtrl.currentTask[0]]) * 60;
                                InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowWaitingCpuAboveStatus), new object[0]);
                            }
                        }
                        else if (AreStringsEqual(conditionStr, "Below"))
                        {
                            // Below mirrors Above with the comparison reversed; a reading equal to
                            // the threshold satisfies neither.
                            if (cpuView.currentCpuU < ParseDouble(GetTaskSecondValue(tasks[schedCtrl.currentTask[0]])))
                            {
                                if (schedCtrl.tickTimer > 0)
                                {
                                    InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowCpuBelowCountdown), new object[0]);
                                    schedCtrl.tickTimer--;
                                }
                                else if (schedCtrl.currentTask[0] + 1 >= schedCtrl.numberOfTasks)
                                {
                                    SetWorkerSupportsCancellation(TimerWorker, true);
                                    AddDoWorkHandler(TimerWorker, new DoWorkEventHandler(CpuBelowCountdownWork));
                                    if (!IsWorkerBusy(TimerWorker))
                                    {
                                        StartWorker(TimerWorker);
                                    }
                                    return;
                                }
                                else
                                {
                                    schedCtrl.currentTask[0]++;
                                    schedCtrl.tickTimer = GetTaskMinutes(tasks[schedCtrl.currentTask[0]]) * 60;
                                }
                            }
                            else
                            {
                                schedCtrl.tickTimer = GetTaskMinutes(tasks[schedCtrl.currentTask[0]]) * 60;
                                InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowWaitingCpuBelowStatus), new object[0]);
                            }
                        }
                    }
                }

                // CPU Temperature follows the same hold pattern against the cpuTemperature field,
                // which this method only reads. RunCpuTempWork is called just before the
                // comparison.
                if (AreStringsEqual(GetTaskModule(tasks[schedCtrl.currentTask[0]]), "CPU Temperature"))
                {
                    RunCpuTempWork(cpuTempMonitor);
                    InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowCpuTempStatus), new object[0]);

                    conditionStr = (string)GetTaskFirstValue(tasks[schedCtrl.currentTask[0]]);
                    if (conditionStr != null)
                    {
                        if (AreStringsEqual(conditionStr, "Above"))
                        {
                            if (cpuTemperature > ParseDouble(GetTaskSecondValue(tasks[schedCtrl.currentTask[0]])))
                            {
                                if (schedCtrl.tickTimer > 0)
                                {
                                    InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowCpuTempAboveCountdown), new object[0]);
                                    schedCtrl.tickTimer--;
                                }
                                else if (schedCtrl.currentTask[0] + 1 >= schedCtrl.numberOfTasks)
                                {
                                    AddDoWorkHandler(TimerWorker, new DoWorkEventHandler(CpuTempAboveCountdownWork));
                                    if (!IsWorkerBusy(TimerWorker))
                                    {
                                        StartWorker(TimerWorker);
                                    }
                                    return;
                                }
                                else
                                {
                                    schedCtrl.currentTask[0]++;
                                    schedCtrl.tickTimer = GetTaskMinutes(tasks[schedCtrl.currentTask[0]]) * 60;
                                }
                            }
                            else
                            {
                                schedCtrl.tickTimer = GetTaskMinutes(tasks[schedCtrl.currentTask[0]]) * 60;
                                InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowWaitingCpuTempAboveStatus), new object[0]);
                            }
                        }
                        else if (AreStringsEqual(conditionStr, "Below"))
                        {
                            if (cpuTemperature < ParseDouble(GetTaskSecondValue(tasks[schedCtrl.currentTask[0]])))
                            {
                                if (schedCtrl.tickTimer > 0)
                                {
                                    InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowCpuTempBelowCountdown), new object[0]);
                                    schedCtrl.tickTimer--;
                                }
                                else if (schedCtrl.currentTask[0] + 1 >= schedCtrl.numberOfTasks)
                                {
                                    AddDoWorkHandler(TimerWorker, new DoWorkEventHandler(CpuTempBelowCountdownWork));
                                    if (!IsWorkerBusy(TimerWorker))
                                    {
                                        StartWorker(TimerWorker);
                                    }
                                    return;
                                }
                                else
                                {
                                    schedCtrl.currentTask[0]++;
                                    schedCtrl.tickTimer = GetTaskMinutes(tasks[schedCtrl.currentTask[0]]) * 60;
                                }
                            }
                            else
                            {
                                schedCtrl.tickTimer = GetTaskMinutes(tasks[schedCtrl.currentTask[0]]) * 60;
                                InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowWaitingCpuTempBelowStatus), new object[0]);
                            }
                        }
                    }
                }

                // Memory Usage uses the same hold pattern, comparing the availableRam field with
                // the threshold in the second task value.
                if (AreStringsEqual(GetTaskModule(tasks[schedCtrl.currentTask[0]]), "Memory Usage"))
                {
                    RunMemUsageWork(memUsageMonitor);
                    InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowMemoryUsageStatus), new object[0]);

                    conditionStr = (string)GetTaskFirstValue(tasks[schedCtrl.currentTask[0]]);
                    if (conditionStr != null)
                    {
                        if (AreStringsEqual(conditionStr, "Above"))
                        {
                            if (availableRam > ParseDouble(GetTaskSecondValue(tasks[schedCtrl.currentTask[0]])))
                            {
                                if (schedCtrl.tickTimer > 0)
                                {
                                    InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowMemoryAboveCountdown), new object[0]);
                                    schedCtrl.tickTimer--;
                                }
                                else if (schedCtrl.currentTask[0] + 1 >= schedCtrl.numberOfTasks)
                                {
                                    // Here the final handler is a method of schedCtrl rather than
                                    // of the window, so it runs on the same TimerState object this
                                    // loop updates.
                                    AddDoWorkHandler(TimerWorker, new DoWorkEventHandler(schedCtrl.RunWaitForMemoryAbove));
                                    if (!IsWorkerBusy(TimerWorker))
                                    {
                                        StartWorker(TimerWorker);
                                    }
                                    return;
                                }
                                else
                                {
                                    schedCtrl.currentTask[0]++;
                                    schedCtrl.tickTimer = GetTaskMinutes(tasks[schedCtrl.currentTask[0]]) * 60;
                                }
                            }
                            else
                            {
                                schedCtrl.tickTimer = GetTaskMinutes(tasks[schedCtrl.currentTask[0]]) * 60;
                                InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowWaitingMemoryAboveStatus), new object[0]);
                            }
                        }
                        else if (AreStringsEqual(conditionStr, "Below"))
                        {
                            if (availableRam < ParseDouble(GetTaskSecondValue(tasks[schedCtrl.currentTask[0]])))
                            {
                                if (schedCtrl.tickTimer > 0)
                                {
                                    // While the reading is below the threshold, the countdown
                                    // display uses ShowMemoryMonitoringStatus; the hold period
                                    // works as in the other modules.
                                    InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowMemoryMonitoringStatus), new object[0]);
                                    schedCtrl.tickTimer--;
                                }
                                else if (schedCtrl.currentTask[0] + 1 >= schedCtrl.numberOfTasks)
                                {
                                    AddDoWorkHandler(TimerWorker, new DoWorkEventHandler(schedCtrl.RunWaitForMemoryBelow));
                                    if (!IsWorkerBusy(TimerWorker))
                                    {
                                        StartWorker(TimerWorker);
                                    }
                                    return;
                                }
                                else
                                {
                                    schedCtrl.currentTask[0]++;
                                    schedCtrl.tickTimer = GetTaskMinutes(tasks[schedCtrl.currentTask[0]]) * 60;
                                }
                            }
                            else
                            {
                                schedCtrl.tickTimer = GetTaskMinutes(tasks[schedCtrl.currentTask[0]]) * 60;
                                InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowWaitingMemoryBelowStatus), new object[0]);
                            }
                        }
                    }
                }

                // Idle has no hold period. The first task value gives minutes of inactivity and is
                // compared as minutes times 60, so idleTime is taken as seconds. A value of 10
                // gives 600, and an idle time of 600 passes at once.
                if (AreStringsEqual(GetTaskModule(tasks[schedCtrl.currentTask[0]]), "Idle"))
                {
                    RunIdleWork(idleMonitor);
                    InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowIdleStatus), new object[0]);

                    if (idleTime < ParseInt(GetTaskFirstValue(tasks[schedCtrl.currentTask[0]])) * 60)
                    {
                        InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowWaitingInactivityStatus), new object[0]);
                    }
                    else if (schedCtrl.currentTask[0] + 1 >= schedCtrl.numberOfTasks)
                    {
                        AddDoWorkHandler(TimerWorker, new DoWorkEventHandler(IdleCountdownWork));
                        // If the worker is already busy, DoWork returns and polling ends here.
                        if (IsWorkerBusy(TimerWorker))
                        {
                            return;
                        }
                        StartWorker(TimerWorker);
                        return;
                    }
                    else
                    {
                        // tickTimer is loaded for the next task even though the Idle block itself
                        // never reads it.
                        schedCtrl.currentTask[0]++;
                        schedCtrl.tickTimer = GetTaskMinutes(tasks[schedCtrl.currentTask[0]]) * 60;
                    }
                }

                // For Network Usage the first task value picks Download or Upload, the second
                // gives Above or Below, and the third holds the threshold.
                if (AreStringsEqual(GetTaskModule(tasks[schedCtrl.currentTask[0]]), "Network Usage"))
                {
                    NetworkConditionView trigger = new NetworkConditionView();
                    trigger.State = schedCtrl;
                    trigger.adapter = null;
                    InvokeOnDispatcher(GetDispatcher(this), new UiAction(trigger.LoadAdapter), new object[0]);
                    // value starts at 1 and keeps that value when the first task value is neither
                    // Download nor Upload, so the test then compares 1 against the threshold.
                    trigger.value = 1m;

                    conditionStr = (string)GetTaskFirstValue(tasks[schedCtrl.currentTask[0]]);
                    if (conditionStr != null)
                    {
                        if (AreStringsEqual(conditionStr, "Download"))
                        {
                            // The speed is converted to decimal and rounded to two places, so
                            // 3.456 becomes 3.46 before the comparison.
                            trigger.value = RoundDecimal(ConvertDoubleToDecimal(downloadSpeed), 2);
                            InvokeOnDispatcher(GetDispatcher(this), new UiAction(trigger.ShowDownloadSpeed), new object[0]);
                        }
                        else if (AreStringsEqual(conditionStr, "Upload"))
                        {
                            trigger.value = RoundDecimal(ConvertDoubleToDecimal(uploadSpeed), 2);
                            InvokeOnDispatcher(GetDispatcher(this), new UiAction(trigger.ShowUploadSpeed), new object[0]);
                        }
                    }

                    // conditionStr now takes the operator from the second value, because the first
                    // value here names the direction.
                    conditionStr = (string)GetTaskSecondValue(tasks[schedCtrl.currentTask[0]]);
                    if (conditionStr != null)
                    {
                        if (AreStringsEqual(conditionStr, "Above"))
                        {
                            // The threshold is parsed as double and cast to decimal so both sides
                            // compare as decimal. The hold period works as in the other modules.
                            if (IsDecimalGreater(trigger.value, CastDoubleToDecimal(ParseDouble(GetTaskThirdValue(tasks[schedCtrl.currentTask[0]])))))
                            {
                                if (schedCtrl.tickTimer > 0)
                                {
                                    InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowNetworkUsageStatus), new object[0]);
                                    schedCtrl.tickTimer--;
                                }
                                else if (schedCtrl.currentTask[0] + 1 >= schedCtrl.numberOfTasks)
                                {
                                    AddDoWorkHandler(TimerWorker, new DoWorkEventHandler(NetworkAboveCountdownWork));
                                    if (!IsWorkerBusy(TimerWorker))
                                    {
                                        StartWorker(TimerWorker);
                                    }
                                    return;
                                }
                                else
                                {
                                    schedCtrl.currentTask[0]++;
                                    schedCtrl.tickTimer = GetTaskMinutes(tasks[schedCtrl.currentTask[0]]) * 60;
                                }
                            }
                            else
                            {
                                schedCtrl.tickTimer = GetTaskMinutes(tasks[schedCtrl.currentTask[0]]) * 60;
                                InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowWaitingNetworkAboveStatus), new object[0]);
                            }
                        }
                        else if (AreStringsEqual(conditionStr, "Below"))
                        {
                            if (IsDecimalLess(trigger.value, CastDoubleToDecimal(ParseDouble(GetTaskThirdValue(tasks[schedCtrl.currentTask[0]])))))
                            {
                                if (schedCtrl.tickTimer > 0)
                                {
                                    InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowNetworkUsageCountdown), new object[0]);
                                    schedCtrl.tickTimer--;
                                }
                                else if (schedCtrl.currentTask[0] + 1 >= schedCtrl.numberOfTasks)
                                {
                                    AddDoWorkHandler(TimerWorker, new DoWorkEventHandler(NetworkBelowCountdownWork));
                                    if (!IsWorkerBusy(TimerWorker))
                                    {
                                        StartWorker(TimerWorker);
                                    }
                                    return;
                                }
                                else
                                {
                                    schedCtrl.currentTask[0]++;
                                    schedCtrl.tickTimer = GetTaskMinutes(tasks[schedCtrl.currentTask[0]]) * 60;
                                }
                            }
                            else
                            {
                                schedCtrl.tickTimer = GetTaskMinutes(tasks[schedCtrl.currentTask[0]]) * 60;
                                InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowWaitingNetworkBelowStatus), new object[0]);
                            }
                        }
                    }
                }

                // For Process the first task value names the process and the second is Running or
                // Not Running.
                if (AreStringsEqual(GetTaskModule(tasks[schedCtrl.currentTask[0]]), "Process"))
                {
                    InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowProcessCondition), new object[0]);

                    conditionStr = (string)GetTaskSecondValue(tasks[schedCtrl.currentTask[0]]);
                    if (conditionStr != null)
                    {
                        if (AreStringsEqual(conditionStr, "Running"))
                        {
                            if (IsProcessRunning(GetTaskFirstValue(tasks[schedCtrl.currentTask[0]])))
                            {
                                if (schedCtrl.tickTimer > 0)
                                {
                                    InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowProcessMonitoringStatus), new object[0]);
                                    schedCtrl.tickTimer--;
                                }
                                else if (schedCtrl.currentTask[0] + 1 >= schedCtrl.numberOfTasks)
                                {
                                    AddDoWorkHandler(TimerWorker, new DoWorkEventHandler(ProcessRunningCountdownWork));
                                    if (!IsWorkerBusy(TimerWorker))
                                    {
                                        StartWorker(TimerWorker);
                                    }
                                    return;
                                }
                                else
                                {
                                    schedCtrl.currentTask[0]++;
                                    schedCtrl.tickTimer = GetTaskMinutes(tasks[schedCtrl.currentTask[0]]) * 60;
                                }
                            }
                            else
                            {
                                schedCtrl.tickTimer = GetTaskMinutes(tasks[schedCtrl.currentTask[0]]) * 60;
                                InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowWaitingProcessRunningStatus), new object[0]);
                            }
                        }
                        else if (AreStringsEqual(conditionStr, "Not Running"))
                        {
                            // Not Running inverts the test. A running process reloads the hold
                            // period, and only a process found absent on consecutive passes counts
                            // down.
                            if (IsProcessRunning(GetTaskFirstValue(tasks[schedCtrl.currentTask[0]])))
                            {
                                schedCtrl.tickTimer = GetTaskMinutes(tasks[schedCtrl.currentTask[0]]) * 60;
                                InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowWaitingProcessStoppedStatus), new object[0]);
                            }
                            else if (schedCtrl.tickTimer > 0)
                            {
                                InvokeOnDispatcher(GetDispatcher(this), new UiAction(schedCtrl.ShowProcessMonitoringCountdown), new object[0]);
                                schedCtrl.tickTimer--;
                            }
                            else if (schedCtrl.currentTask[0] + 1 >= schedCtrl.numberOfTasks)
                            {
                                AddDoWorkHandler(TimerWorker, new DoWorkEventHandler(ProcessStoppedCountdownWork));
                                if (!IsWorkerBusy(TimerWorker))
                                {
                                    StartWorker(TimerWorker);
                                }
                                return;
                            }
                            else
                            {
                                schedCtrl.currentTask[0]++;
                                schedCtrl.tickTimer = GetTaskMinutes(tasks[schedCtrl.currentTask[0]]) * 60;
                            }
                        }
                    }
                }

                // Wake Up Timer only builds and shows a description. Nothing in this block
                // advances the task or starts TimerWorker, so while such a task is current, each
                // pass redraws the same text.
                if (AreStringsEqual(GetTaskModule(tasks[schedCtrl.currentTask[0]]), "Wake Up Timer"))
                {
                    WakeUpConditionView entry = new WakeUpConditionView();
                    entry.State = schedCtrl;
                    entry.enteredStr = null;
                    // enteredStr is cleared and then filled by ReadEnteredDate on the UI thread.
                    InvokeOnDispatcher(GetDispatcher(this), new UiAction(entry.ReadEnteredDate), new object[0]);
                    ParseDateExact(entry.enteredStr, "dd/M/yyyy HH:mm", null);
                    entry.taskval = "";
                    entry.selectedProg = null;
                    InvokeOnDispatcher(GetDispatcher(this), new UiAction(entry.ReadSelectedProgram), new object[0]);

                    // With no program selected, the text stops after the wake-up time. Otherwise
                    // it adds the program's file name and its arguments from the second and third
                    // task values.
                    if (AreStringsEqual(entry.selectedProg, string.Empty))
                    {
                        // The task number shown is one-based, so index 0 appears as "1. Wake the
                        // system up at ...".
                        entry.taskval = (string)ConcatThreeObjects(schedCtrl.currentTask[0] + 1, ". Wake the system up at ", GetTaskFirstValue(tasks[schedCtrl.currentTask[0]]));
                    }
                    else
                    {
                        entry.taskval = (string)ConcatObjects(new object[]
                        {
                            schedCtrl.currentTask[0] + 1,
                            ". Wake the system up at ",
                            GetTaskFirstValue(tasks[schedCtrl.currentTask[0]]),
                            " and then Run ",
                            GetFileNameOnly(GetTaskSecondValue(tasks[schedCtrl.currentTask[0]])),
                            " args: ",
                            GetTaskThirdValue(tasks[schedCtrl.currentTask[0]])
                        });
                    }
                    InvokeOnDispatcher(GetDispatcher(this), new UiAction(entry.ShowTaskValue), new object[0]);
                }
            }

            // This is reached only when TaskWorker is cancelled. The branches that return skip
            // it.
            CancelWorker(TaskWorker);
        }
        #endregion
    }
}
