/*
 * Nested helper classes carry state between the background task loop and the UI thread. The worker
 * fills a helper's fields, then sends one of its methods to the dispatcher. That method either
 * writes labels or copies control values into fields, and the worker reads those fields once the
 * dispatch returns. TimerState is the run state shared by every task view. Its currentTask slot 0
 * is the zero-based task index that each view reads through owner.tasks, so that index must be
 * valid before a view runs. Other classes read settings, start the chosen action, or show start-up
 * and live monitor readings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Shutdown_Timer.Actions;

namespace Shutdown_Timer
{
    public partial class MainWindow : Window, IDataReceiver
    {
        /// <summary>
        /// The run state the task runner shares with the status texts it shows on the UI thread.
        /// </summary>
        private sealed partial class TimerState
        {
            /// <summary>
            /// Every method reaches controls and the task list through this reference, so it must
            /// be set before any call.
            /// </summary>
            public MainWindow Owner;
            /// <summary>
            /// Slot 0 is the zero-based index into Owner.tasks. Each view and status method reads
            /// its task from there, so it must stay below the list's count.
            /// </summary>
            public int[] currentTask;
            /// <summary>
            /// Seconds the current condition still has to hold. UpdateTick and ShowMonitoringFor
            /// both show it as minutes and seconds.
            /// </summary>
            public int tickTimer;
            /// <summary>
            /// Compared with currentTask[0] + 1 to tell whether the current task is the last one.
            /// </summary>
            public int numberOfTasks;

            public void InitializeTaskList()
            {
                // The count is taken once, when this runs, so tasks added to the list afterwards
                // are not included.
                numberOfTasks = Owner.tasks.Count;
                // OnCancelTimerClick gives these back when the timer is stopped.
                Owner.btnActivate.Visibility = Visibility.Hidden;
                Owner.itemSettings.IsEnabled = false;
                Owner.iconFeedback.IsEnabled = false;
                Owner.menu.IsEnabled = false;
            }

            public void UpdateTick()
            {
                // Once the final countdown runs, the counter is its own.
                if (!Owner.TimerWorker.IsBusy)
                {
                    // Seconds are not zero-padded. For example, 125 shows as 2:5.
                    Owner.lblTimerCounter.Content = tickTimer / 60 + ":" + tickTimer % 60;
                }
            }

            /// <summary>
            /// Shows the time the condition has still to hold, e.g. 65 seconds as 1:5.
            /// </summary>
            private void ShowMonitoringFor(string what)
            {
                Owner.lblTimerStatus.Content = "Monitoring " + what + " for " + tickTimer / 60 + ":" + tickTimer % 60;
            }

            public void ShowCpuAboveCountdown()
            {
                ShowMonitoringFor("CPU Usage");
            }

            public void ShowWaitingCpuAboveStatus()
            {
                // For CPU tasks, SecondValue is the threshold percentage. FirstValue holds Above
                // or Below.
                Owner.lblTimerStatus.Content = "Waiting for CPU Usage to go above " + Owner.tasks[currentTask[0]].SecondValue + "%";
            }

            public void ShowCpuBelowCountdown()
            {
                ShowMonitoringFor("CPU Usage");
            }

            public void ShowWaitingCpuBelowStatus()
            {
                Owner.lblTimerStatus.Content = "Waiting for CPU Usage to go below " + Owner.tasks[currentTask[0]].SecondValue + "%";
            }

            public void ShowCpuTempStatus()
            {
                // The task number is shown 1-based, and FirstValue is the comparison word.
                Owner.lblTimerTask.Content = currentTask[0] + 1 + ". When the CPU Temperature is " + Owner.tasks[currentTask[0]].FirstValue + " " + Owner.tasks[currentTask[0]].SecondValue;
                Owner.lblTimerCondition.Content = "CPU Temperature:";
                // The unit text comes from labelTempType, which CpuTempState.ShowTemperature sets
                // together with the reading.
                Owner.lblTimerConditionValue.Content = Owner.cpuTemperature + " " + Owner.labelTempType.Text;
            }

            public void ShowCpuTempAboveCountdown()
            {
                ShowMonitoringFor("CPU Temperature");
            }

            public void ShowWaitingCpuTempAboveStatus()
            {
                Owner.lblTimerStatus.Content = "Waiting for CPU Temperature to go above " + Owner.tasks[currentTask[0]].SecondValue;
            }

            public void ShowCpuTempBelowCountdown()
            {
                ShowMonitoringFor("CPU Temperature");
            }

            public void ShowWaitingCpuTempBelowStatus()
            {
                Owner.lblTimerStatus.Content = "Waiting for CPU Temperature to go below " + Owner.tasks[currentTask[0]].SecondValue;
            }

            public void ShowMemoryUsageStatus()
            {
                // Memory tasks compare against a threshold given in MB.
                Owner.lblTimerTask.Content = currentTask[0] + 1 + ". When the Available Memory is " + Owner.tasks[currentTask[0]].FirstValue + " " + Owner.tasks[currentTask[0]].SecondValue + " MB";
                Owner.lblTimerCondition.Content = "Available Memory:";
                Owner.lblTimerConditionValue.Content = Owner.availableRam + " MB";
            }

            public void ShowMemoryAboveCountdown()
            {
                ShowMonitoringFor("Memory Usage");
            }
        }

        /// <summary>
        /// Shows a Time task. A task added with its date ignored holds "ignored" as its date.
        /// </summary>
        private sealed class DateConditionView
        {
            /// <summary>
            /// Read by the worker after UpdateConditionDisplay returns. It decides whether only the
            /// time part of the task is checked.
            /// </summary>
            public TimerState State;
            public bool ignoreDate;
            public string conditionVal;

            public void UpdateConditionDisplay()
            {
                MainWindow owner = State.Owner;
                Task task = owner.tasks[State.currentTask[0]];
                // The task is treated as time-only only when the stored date is exactly "ignored".
                // Any other text is treated as a date.
                ignoreDate = task.FirstValue == "ignored";
                conditionVal = ignoreDate ? "" : task.FirstValue;
                // With the date ignored, conditionVal is empty, so the label shows a leading space
                // before the time.
                owner.lblTimerConditionValue.Content = conditionVal + " " + task.SecondValue;
                if (ignoreDate)
                {
                    // This branch does not set lblTimerCondition, so that label keeps whatever
                    // text it last held, such as the text from UpdateTimeCondition.
                    owner.lblTimerTask.Content = State.currentTask[0] + 1 + ". When the Time is " + task.SecondValue;
                }
                else
                {
                    owner.lblTimerTask.Content = State.currentTask[0] + 1 + ". When the Date is " + task.FirstValue + " and the System Time is " + task.SecondValue;
                    owner.lblTimerCondition.Content = "Date & Time:";
                }
            }
        }

        private sealed class DateWaitView
        {
            public DateConditionView DateCondition;
            public TimerState State;
            /// <summary>
            /// Filled in by the worker before ShowDateWaiting is dispatched. It holds either the
            /// days-left text or the hours-and-minutes text.
            /// </summary>
            public string dateCond;

            public void ShowDateWaiting()
            {
                State.Owner.lblTimerStatus.Content = "Waiting for Date condition to be met, " + dateCond;
            }
        }

        private sealed class TimeConditionView
        {
            public DateConditionView DateView;
            public TimerState State;
            /// <summary>
            /// Minutes until the target time, rounded up. A positive value selects the
            /// remaining-time label.
            /// </summary>
            public double totalMins;
            public string timeCond;

            public void UpdateTimeCondition()
            {
                MainWindow owner = State.Owner;
                // At zero or below, timeCond already holds the full message, so it is shown
                // without the waiting prefix.
                if (totalMins > 0)
                {
                    owner.lblTimerCondition.Content = "Time Remaining:";
                    owner.lblTimerStatus.Content = "Waiting for Time condition to be met, " + timeCond;
                }
                else
                {
                    owner.lblTimerCondition.Content = "Time:";
                    owner.lblTimerStatus.Content = timeCond;
                }
            }
        }

        private sealed class CpuConditionView
        {
            public TimerState State;
            /// <summary>
            /// Floored CPU reading, set by the worker before UpdateCpuCondition is dispatched.
            /// </summary>
            public double currentCpuU;

            public void UpdateCpuCondition()
            {
                MainWindow owner = State.Owner;
                Task task = owner.tasks[State.currentTask[0]];
                owner.lblTimerCondition.Content = "CPU Usage:";
                owner.lblTimerConditionValue.Content = currentCpuU + "%";
                owner.lblTimerTask.Content = State.currentTask[0] + 1 + ". When the CPU Usage is " + task.FirstValue + " " + task.SecondValue + "%";
            }
        }

        /// <summary>
        /// Shows a Network Usage task: direction in the first value, comparison in the second,
        /// speed in the third.
        /// </summary>
        private sealed class NetworkConditionView
        {
            public TimerState State;
            public object adapter;
            /// <summary>
            /// Speed in kbps, rounded to two places. It stays at 1 when the direction is neither
            /// Download nor Upload.
            /// </summary>
            public decimal value;

            public void LoadAdapter()
            {
                MainWindow owner = State.Owner;
                Task task = owner.tasks[State.currentTask[0]];
                // The adapter shown is whatever is selected in the combo box at this moment, not a
                // value stored in the task.
                adapter = owner.comboAdapters.SelectedItem;
                owner.lblTimerTask.Content = State.currentTask[0] + 1 + ". When the network " + task.FirstValue + " Speed of " + adapter + " is " + task.SecondValue + " " + task.ThirdValue + " kbps";
            }

            public void ShowDownloadSpeed()
            {
                State.Owner.lblTimerCondition.Content = "Download Speed:";
                State.Owner.lblTimerConditionValue.Content = value + " kbps";
            }

            public void ShowUploadSpeed()
            {
                State.Owner.lblTimerCondition.Content = "Upload Speed:";
                State.Owner.lblTimerConditionValue.Content = value + " kbps";
            }
        }

        /// <summary>
        /// Shows a Wake Up Timer task with the date and program chosen on the wake-up page.
        /// </summary>
        private sealed class WakeUpConditionView
        {
            public TimerState State;
            public string enteredStr;
            public string taskval;
            public string selectedProg;

            public void ReadEnteredDate()
            {
                MainWindow owner = State.Owner;
                // The day is padded and the month is not, followed by a space and the typed time.
                // The runner parses this with "dd/M/yyyy HH:mm", so the time box must hold 24-hour
                // HH:mm text. The "/" separator comes from the current culture on both sides.
                enteredStr = ConvertToDateTime(owner.pickerWakeupDate.SelectedDate).ToString("dd/M/yyyy") + " " + owner.textWakeupTime.Text;
            }

            public void ReadSelectedProgram()
            {
                // An empty text here makes the runner show the wake-only message.
                selectedProg = State.Owner.textWakeupProgramSelect.Text;
            }

            public void ShowTaskValue()
            {
                State.Owner.lblTimerTask.Content = taskval;
            }
        }

        /// <summary>
        /// Matches a process by its name; a path matches by its file name without extension.
        /// </summary>
        private sealed class ProcessFilter
        {
            public string name;

            public bool Matches(System.Diagnostics.Process process)
            {
                // The name is tried as typed and then with its folder and extension removed,
                // ignoring case both times. For example, C:\Apps\notepad.exe becomes notepad,
                // which matches the process named notepad.
                return string.Equals(process.ProcessName, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(process.ProcessName, Path.GetFileNameWithoutExtension(name), StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Runs the action comboAction names; a power action is forced when the forceClose setting
        /// is on.
        /// </summary>
        private sealed class ShutdownState
        {
            public MainWindow Owner;
            public Shutdown sht;

            public void Run()
            {
                // The action is chosen by the combo box's displayed text. That text must match one
                // of the literals below exactly, and any other text does nothing.
                string action = Owner.comboAction.Text;
                if (action == "Open Web Page")
                {
                    System.Diagnostics.Process.Start(Owner.textWebPageData.Text);
                }
                else if (action == "Open File/Program")
                {
                    // The arguments box is passed separately, so the path box must hold only the
                    // file path.
                    System.Diagnostics.Process.Start(Owner.textOpenFilePath.Text, Owner.textOpenFileArgs.Text);
                }
                else if (action == "Shutdown")
                {
                    // sht must be set before Run, or every power action fails.
                    sht.ShutDown(Owner.forceClose);
                }
                else if (action == "Restart")
                {
                    sht.Restart(Owner.forceClose);
                }
                else if (action == "Log Off")
                {
                    sht.LogOff(Owner.forceClose);
                }
                else if (action == "Sleep")
                {
                    sht.Sleep(Owner.forceClose);
                }
            }
        }

        /// <summary>
        /// Start-up state shared with the UI-thread steps of InitializeStartup.
        /// </summary>
        private sealed class StartupState
        {
            public MainWindow Owner;
            /// <summary>
            /// A single slot holds the next adapter to add. Each AddNextAdapter call adds that
            /// adapter and moves the slot on, so repeated dispatches add adapters in list order.
            /// </summary>
            public int[] adapterIndex;
            /// <summary>
            /// Holds the encrypted password, compared against the encrypted entry. It must
            /// therefore be the output of the same Settings.EncryptText.
            /// </summary>
            public string lockPasswordVal;
            public string updaterVersion;

            /// <summary>
            /// With the password lock on, asks for the password; a wrong one ends the program.
            /// With no lock, or after the right password, shows the window.
            /// </summary>
            public void ApplyLockPassword()
            {
                if (Owner.usePassword)
                {
                    string password = Microsoft.VisualBasic.Interaction.InputBox("Please enter the password.", "Shutdown Timer", "");
                    if (Settings.EncryptText(password) != lockPasswordVal)
                    {
                        MessageBox.Show("The password is incorrect.", "", MessageBoxButton.OK, MessageBoxImage.Error);
                        // The return skips Owner.Show, so the window never appears after a wrong
                        // password.
                        Application.Current.Shutdown();
                        return;
                    }
                }
                Owner.Show();
            }

            public void ShowVersions()
            {
                Owner.appVersionInfo = FileVersionInfo.GetVersionInfo(System.Windows.Forms.Application.ExecutablePath);
                string updaterPath = AppDomain.CurrentDomain.BaseDirectory + "Updater.exe";
                if (File.Exists(updaterPath))
                {
                    // If Updater.exe is missing, updaterVersion keeps the value it had before this
                    // call, and the labels show that value.
                    updaterVersion = FileVersionInfo.GetVersionInfo(updaterPath).FileVersion;
                }
                Owner.updaterVersionText = updaterVersion;
                Owner.labelAppVersion.Content = Owner.appVersionInfo.FileVersion;
                Owner.labelUpdaterVersion.Content = updaterVersion;
            }

            public void AddNextAdapter()
            {
                // Nothing checks the bounds here. The caller must stop dispatching once
                // adapterIndex[0] reaches the adapter count.
                Owner.comboAdapters.Items.Add(Owner.NetworkAdapters[adapterIndex[0]]);
                adapterIndex[0]++;
            }
        }

        private sealed class RunErrorContext
        {
            public StartupState State;
            public Exception ex;

            public void ShowError()
            {
                // The caption comes from the language resources under detailError. Both State and
                // ex must be set before the call.
                MessageBox.Show(State.Owner, ex.Message, GetResourceString(GetLangResourceManager(), "detailError"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Reads the options PushSettingsUpdate saves, on the UI thread.
        /// </summary>
        private sealed class UpdateContext
        {
            public MainWindow Owner;
            /// <summary>
            /// The caller must create this dictionary. Because Add throws when "value" already
            /// exists, ReadAction can run only once per dictionary.
            /// </summary>
            public Dictionary<string, string> data;
            public string webpageData, fileLoc, fileArg, dateData, timeData, ignoreData;
            public string CPUUC, CPUUL, CPUUD, memc, mema, memd, cputC, cputT, cputD;
            public string netC, netChoice, netS, netD, procP, procC, procD, gMin;

            public void ReadAction()
            {
                data.Add("value", Owner.comboAction.Text);
            }

            public void ReadWebPage()
            {
                webpageData = Owner.textWebPageData.Text;
            }

            public void ReadOpenFile()
            {
                fileLoc = Owner.textOpenFilePath.Text;
                fileArg = Owner.textOpenFileArgs.Text;
            }

            public void ReadDate()
            {
                dateData = Owner.textDate.Text;
                timeData = Owner.textTimeTime.Text;
                // IsChecked is nullable, so an indeterminate check box is saved as "0", the same
                // as unchecked.
                ignoreData = Owner.checkIgnoreDate.IsChecked == true ? "1" : "0";
            }

            public void ReadCpuUsage()
            {
                CPUUC = Owner.comboCPUUCondition.Text;
                CPUUL = Owner.textCPUUValue.Text;
                CPUUD = Owner.textCPUUMinutes.Text;
            }

            public void ReadMemory()
            {
                memc = Owner.comboMemCondition.Text;
                mema = Owner.textMemValue.Text;
                memd = Owner.textMemMinutes.Text;
            }

            public void ReadCpuTemp()
            {
                cputC = Owner.comboCPUTCondition.Text;
                // Index 0 is "TJMax"; otherwise the typed temperature is kept.
                cputT = Owner.textCPUTValue.SelectedIndex == 0 ? "TJMax" : Owner.txtCPUTempValue.Text;
                cputD = Owner.txtCPUTMinutes.Text;
            }

            public void ReadNetwork()
            {
                netC = Owner.comboNetworkCondition.Text;
                netChoice = Owner.comboNetworkChoice.Text;
                netS = Owner.textNetworkValue.Text;
                netD = Owner.textNetworkMinutes.Text;
            }

            public void ReadProcess()
            {
                procP = Owner.comboProcess.Text;
                procC = Owner.comboProcessCondition.Text;
                procD = Owner.textProcessMinutes.Text;
            }

            public void ReadGlobalMinutes()
            {
                gMin = Owner.textGlobalMinutes.Text;
            }
        }

        private sealed class CpuUsageState
        {
            public string data;
            public MainWindow Owner;

            public void ShowUsage()
            {
                // The caller must format data before dispatch. Only the percent sign is added
                // here.
                Owner.labelCPUU.Content = data + "%";
            }
        }

        private sealed class MemUsageState
        {
            public string data;
            public MainWindow Owner;

            public void ShowAvailableMemory()
            {
                Owner.labelMem.Content = data + " MB";
            }
        }

        private sealed class CpuTempState
        {
            public string data;
            public string tempType;
            public MainWindow Owner;

            public void ShowTemperature()
            {
                Owner.labelCPUT.Content = data;
                // The reading and its unit are set together, so ShowCpuTempStatus always pairs a
                // value with the unit that came with it.
                Owner.labelTempType.Text = tempType;
            }
        }

        private sealed class IdleTimeState
        {
            public string data;
            public MainWindow Owner;

            public void ShowIdleTime()
            {
                Owner.lblIdleCounter.Content = data + " Seconds";
                // Both idle labels get the same text, so they stay in step.
                Owner.labelIdleCntr.Content = data + " Seconds";
            }
        }

        /// <summary>
        /// The final countdown: the global minutes in seconds, shown as m:s.
        /// </summary>
        private sealed class CountdownState
        {
            public int setTimer;
            public MainWindow Owner;

            public void ReadGlobalMinutes()
            {
                Owner.lblTimerStatus.Content = "Timer Running";
                // Convert.ToInt32 throws on text that is not a whole number. Because this runs
                // inside Dispatcher.Invoke, the exception reaches the countdown worker. For
                // example, "3" gives 180 seconds.
                setTimer = Convert.ToInt32(Owner.textGlobalMinutes.Text) * 60;
            }

            public void ShowCounter()
            {
                // With setTimer at 180, this shows 3:0, and 59 shows 0:59.
                Owner.lblTimerCounter.Content = setTimer / 60 + ":" + setTimer % 60;
            }
        }
    }
}
