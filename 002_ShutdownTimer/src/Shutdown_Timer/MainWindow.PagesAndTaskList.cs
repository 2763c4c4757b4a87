/*
 * Event handlers for the main window: they switch pages by moving LayoutRoot between named visual
 * states, schedule a wake-up program a number of seconds ahead, keep the time-task list (add,
 * remove, reorder), and refresh CPU details on a background worker. The isTaskBoxOpen field
 * records whether the task box was last sent to "TaskBoxOpen" or "TaskBoxClose", and
 * ToggleTaskBox, AddScheduledTask and CloseTaskBox all update it. CpuSpeedMhz is written on the
 * worker thread and then shown through Dispatcher calls, in a fixed order.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Shutdown_Timer
{

	public partial class MainWindow : System.Windows.Window, IDataReceiver
	{
		private void OpenSponsorLink(System.Object a, System.Windows.Input.MouseButtonEventArgs b)
		{
			StartProcess("http://www.partner.example/?ref=timerworks.example");
		}
		private void OnNoOpMouseDown(System.Object a, System.Windows.Input.MouseButtonEventArgs b)
		{
		}
		/// <summary>
		/// Joins the date from pickerWakeupDate with the typed time, works out the whole seconds
		/// until that moment, and hands them to ShutdownScheduler with the chosen program path and
		/// argument text.
		/// </summary>
		private void StartWakeupTimer(System.Object a, System.Windows.RoutedEventArgs b)
		{
			String strAlarmDate = default(String);
			DateTime wakeupDate = default(DateTime), dateAlarm = default(DateTime), dateTimeCurrent = default(DateTime);
			TimeSpan timeTimer = default(TimeSpan);
			Double intSecondsToWait = default(Double);

			//' Obtain the Date of the Alarm
			wakeupDate = ConvertToDateTime(pickerWakeupDate.SelectedDate);

			//' Parse the Time
			// The time is checked as a Time task's is: a 24-hour time, with or without leading
			// zeros and seconds; anything else, such as "7:05 PM", is refused with a message.
			if (IsValidTimeFormat(textWakeupTime.Text) == false)
			{
				ShowMessageBox("You have entered an invalid time, Please enter a time in the format hh:mm.", string.Empty, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
			// A time of "7:05" matches the "H:m" pattern below, and "07:05:30" matches "H:m:s".
			strAlarmDate = wakeupDate.ToString("dd/M/yyyy") + " " + textWakeupTime.Text;
			// The date part is rendered as "dd/M/yyyy" and parsed back with the same pattern. A
			// null provider means the current culture is used, and it must accept "/" as the
			// separator.
			dateAlarm = DateTime.ParseExact(strAlarmDate, new[] { "dd/M/yyyy H:m", "dd/M/yyyy H:m:s" }, null, System.Globalization.DateTimeStyles.None);

			//' Calculate the Seconds to wait until the alarm
			dateTimeCurrent = DateTime.Now;
			// The difference is negative when the chosen moment is already past, and it goes on to
			// the rounding as it is.
			timeTimer = dateAlarm.Subtract(dateTimeCurrent);
			intSecondsToWait = RoundUpToWholeNumber(timeTimer.TotalSeconds);

			// The scheduler gets the whole-second delay, the program path and the argument text;
			// no reference to it is kept here.
			new ShutdownTimer.ShutdownScheduler(RoundDoubleToInt(intSecondsToWait), textWakeupProgramSelect.Text, textWakeupProgramArgs.Text);
		}
		private void OnNoOpRoutedClick(System.Object a, System.Windows.RoutedEventArgs b)
		{
		}
		private void OpenHelpPage(System.Object a, System.Windows.RoutedEventArgs b)
		{
			StartProcess("http://help.timerworks.example/index.php/Category:Shutdown_Timer");
		}
		private void OpenWakeupInstructions(System.Object a, System.Windows.RoutedEventArgs b)
		{
			StartProcess("http://www.timerworks.example/WakeupTimerInstructions");
		}
		private void AnimateCpuMoveIn(System.Object a, System.Windows.Input.MouseButtonEventArgs b)
		{
			GoToVisualState(LayoutRoot, "CPUInMove", true);
		}
		private void StartIdleMonitor(System.Object a, System.Windows.Input.MouseButtonEventArgs b)
		{
			// The page switch happens before the try, so the idle page still appears when starting
			// the work fails and the error message is shown.
			GoToVisualState(LayoutRoot, "IdleMoveIn", true);
			try
			{
				RunIdleWork(idleMonitor);
			}
			catch (Exception)
			{
				ShowMessageBox("The System Inactivity Service could not be started.", string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		private void AnimateNetworkMoveIn(System.Object a, System.Windows.Input.MouseButtonEventArgs b)
		{
			GoToVisualState(LayoutRoot, "NetworkMoveIn", true);
		}
		private void AnimateProcessMoveIn(System.Object a, System.Windows.Input.MouseButtonEventArgs b)
		{
			GoToVisualState(LayoutRoot, "ProcessMoveIn", true);
		}
		private void AnimateWakeUpMoveIn(System.Object a, System.Windows.Input.MouseButtonEventArgs b)
		{
			GoToVisualState(LayoutRoot, "WakeUpMoveIn", true);
		}
		private void OpenLicenseDialog(System.Object a, System.Windows.RoutedEventArgs b)
		{
			license.ShowDialog();
		}
		/// <summary>
		/// Public entry point that passes the received key text on to Watcher through
		/// ApplyTextToHandler.
		/// </summary>
		public void SetSerial(string key)
		{
			ApplyTextToHandler(Watcher, key);
		}
		private void BrowseWakeupProgram(System.Object a, System.Windows.RoutedEventArgs b)
		{
			Microsoft.Win32.OpenFileDialog openFileDialog1 = new Microsoft.Win32.OpenFileDialog();
			openFileDialog1.CheckFileExists = true;
			openFileDialog1.CheckPathExists = true;
			openFileDialog1.Multiselect = false;
			// Three filter pairs; the dialog starts on the first, "All Files".
			openFileDialog1.Filter = "All Files|*.*|Executables (*.exe)|*.exe|MP3 File (*.mp3)|*.mp3";

			var openFileDialogOutput = openFileDialog1.ShowDialog();
			if (openFileDialogOutput == true)
			{
				textWakeupProgramSelect.Text = openFileDialog1.FileName;
			}
			else
			{
				// Cancelling the dialog clears any previously chosen path.
				textWakeupProgramSelect.Text = "";
			}

			// This runs after a cancel as well; FileName is then empty, its extension is not
			// ".exe", and the arguments box is unchecked.
			string filenameTest = (string)GetFileExtension(openFileDialog1.FileName);
			if (filenameTest != ".exe")
			{
				checkWakeupArgsEnable.IsChecked = false;
			}
		}
		/// <summary>
		/// Enables the argument text only when the chosen path ends in exactly ".exe"; otherwise it
		/// explains why, disables the field and unchecks the box again.
		/// </summary>
		private void UpdateWakeupArgumentsState(System.Object a, System.Windows.RoutedEventArgs b)
		{
			string filenameTest = default(string), filename = default(string);
			filename = textWakeupProgramSelect.Text;
			filenameTest = (string)GetFileExtension(filename);


			if (filenameTest == ".exe")
			{
				// Allow the function of the checkbox passing across commands
				textWakeupProgramArgs.IsEnabled = true;
				textWakeupProgramArgs.Focus();
			}
			else
			{
				ShowMessageBox("The selected file is not an executable, arguments cannot be passed.", string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
				textWakeupProgramArgs.IsEnabled = false;
				checkWakeupArgsEnable.IsChecked = false;
				return;
			}
		}
		private void DisableWakeupArguments(System.Object sender, RoutedEventArgs e)
		{
			textWakeupProgramArgs.IsEnabled = false;
		}
		private void OnBlankMouseDown(System.Object a, System.Windows.Input.MouseButtonEventArgs b)
		{
		}
		private void ToggleTaskBox(System.Object a, System.Windows.Input.MouseButtonEventArgs b)
		{
			// Each click flips between the two states, so isTaskBoxOpen must match what is on
			// screen or the first click does nothing visible.
			if (isTaskBoxOpen == true)
			{
				GoToVisualState(LayoutRoot, "TaskBoxClose", true);
				isTaskBoxOpen = false;
			}
			else
			{
				GoToVisualState(LayoutRoot, "TaskBoxOpen", true);
				isTaskBoxOpen = true;
			}
		}
		private void OnCalendarDateChanged(System.Object a, System.Windows.Controls.SelectionChangedEventArgs b)
		{
			// The short date is written in the current culture's format, and AddScheduledTask
			// later checks this text with IsValidDate.
			textDate.Text = ConvertToDateTime(calDate.SelectedDate).ToShortDateString();
		}
		private void AddScheduledTask(System.Object a, System.Windows.RoutedEventArgs b)
		{
			// Time is checked before date, so only the first problem is reported; the date is
			// checked even when checkIgnoreDate is ticked.
			if (IsValidTimeFormat(textTimeTime.Text) == false)
			{
				ShowMessageBox("You have entered an invalid time, Please enter a time in the format hh:mm.", string.Empty, MessageBoxButton.OK, MessageBoxImage.Warning);
				textTimeTime.SelectAll();
				textTimeTime.Focus();
				return;
			}
			else if (IsValidDate(textDate.Text) == false)
			{
				ShowMessageBox("You have entered an invalid date, Please enter a correct date.", string.Empty, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			try
			{
				String taskDate = default(String);
				if (checkIgnoreDate.IsChecked == true)
				{
					taskDate = "ignored";
				}
				else
				{
					taskDate = textDate.Text;
				}

				// We are creating a new task here.
				Task newtask = new Task();
				SetTaskModule(newtask, "Time");
				SetTaskFirstValue(newtask, taskDate);
				SetTaskSecondValue(newtask, textTimeTime.Text);
				SetTaskThirdValue(newtask, null);
				SetTaskMinutes(newtask, 0);
				tasks.Add(newtask);

				// Adding a task always leaves the task box open and keeps isTaskBoxOpen in step with
				// that visual state.
				GoToVisualState(LayoutRoot, "TaskBoxOpen", true);
				isTaskBoxOpen = true;
			}
			catch (Exception ex)
			{
				ShowMessage(GetExceptionMessage(ex));
			}
		}
		private void CloseTaskBox(System.Object a, System.Windows.Input.MouseButtonEventArgs b)
		{
			// The close state is played only when the box is open, but the flag is cleared either
			// way.
			if (isTaskBoxOpen == true)
			{
				GoToVisualState(LayoutRoot, "TaskBoxClose", true);
			}
			isTaskBoxOpen = false;
		}
		private void RemoveSelectedTask(System.Object a, System.Windows.RoutedEventArgs b)
		{
			try
			{
				// With nothing selected SelectedIndex is -1, the removal throws, and the catch
				// reports that no task was selected.
				if (tasks.Count > 0)
				{
					tasks.RemoveAt(listTasks.SelectedIndex);
				}
				else
				{
					ShowMessageBox("There is no task to remove.", string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
				}
			}
			catch (Exception)
			{
				ShowMessageBox("No task has been selected", string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}
		private void MoveTaskDown(System.Object a, System.Windows.RoutedEventArgs b)
		{
			int newTaskIndex = default(int), oldTaskIndex = default(int);
			try
			{
				// With fewer than two tasks nothing is moved and no message is shown.
				if (tasks.Count > 1)
				{
					newTaskIndex = listTasks.SelectedIndex;
					// Moving down past the last row, or with nothing selected, gives an index the
					// collection rejects with ArgumentOutOfRangeException, caught below. Past the
					// last row Move would remove the task before failing, so that move is refused first.
					oldTaskIndex = listTasks.SelectedIndex + 1;
					if (oldTaskIndex >= tasks.Count)
					{
						throw new ArgumentOutOfRangeException("b");
					}

					// Move takes newTaskIndex as the source and oldTaskIndex as the target: with
					// row 1 of 3 selected this is Move(1, 2).
					TasksCollection.Move(newTaskIndex, oldTaskIndex);
				}
			}
			catch (ArgumentOutOfRangeException)
			{
				ShowMessageBox("There are no tasks to move", string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}
		private void MoveTaskUp(System.Object a, System.Windows.RoutedEventArgs b)
		{
			int newTaskIndex = default(int), oldTaskIndex = default(int);
			try
			{
				if (tasks.Count > 1)
				{
					newTaskIndex = listTasks.SelectedIndex;

					// At the top row this becomes -1, which is refused before Move removes the task;
					// the same catch rule applies.
					oldTaskIndex = listTasks.SelectedIndex - 1;
					if (oldTaskIndex < 0)
					{
						throw new ArgumentOutOfRangeException("b");
					}

					// With row 2 selected this is Move(2, 1), which swaps it with the row above.
					TasksCollection.Move(newTaskIndex, oldTaskIndex);

				}
			}
			catch (ArgumentOutOfRangeException)
			{
				ShowMessageBox("There are no tasks to move", string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}
		private void RefreshCpuInfo(System.Object a, System.Windows.Input.MouseButtonEventArgs b)
		{
			try
			{
				BackgroundWorker backgroundWorker;
				// The refresh button is disabled before the worker starts; within this method it
				// is enabled again only when starting the worker throws.
				backgroundWorker = new BackgroundWorker();
				backgroundWorker.WorkerSupportsCancellation = true;
				backgroundWorker.DoWork += new DoWorkEventHandler(ReadCpuInfoWork);
				ButtonCPUInfoRefresh.IsEnabled = false;
				backgroundWorker.RunWorkerAsync();
			}
			catch (Exception)
			{
				ButtonCPUInfoRefresh.IsEnabled = true;
			}
		}
		/// <summary>
		/// Runs on the worker thread. Each Dispatcher.Invoke blocks until the UI delegate has run,
		/// so the refresh symbol is shown before the speed is read and hidden only after
		/// ShowCpuInfo has finished.
		/// </summary>
		private void ReadCpuInfoWork(Object sender, DoWorkEventArgs e)
		{
			Dispatcher.Invoke(new UiAction(ShowRefreshSymbol), new object[0]);
			// The clock speed is read on the worker thread, away from the UI thread.
			CpuSpeedMhz = ReadCpuClockSpeed();
			Dispatcher.Invoke(new UiAction(ShowCpuInfo), new object[0]);
			Dispatcher.Invoke(new UiAction(HideRefreshSymbol), new object[0]);
		}

		/// <summary>
		/// Fills the CPU labels from the stored fields; with 4 physical and 8 logical cores the
		/// cores label reads "Physcial: 4 Logical: 8". Afterwards the first CPU tab is selected.
		/// </summary>
		private void UpdateCpuInfoLabels(System.Object a, System.Windows.Input.MouseButtonEventArgs b)
		{
			labelCPUHeaderInfo.Content = CpuName;
			lblCPUCores.Content = "Physcial: " + CpuCoreCount + " Logical: " + CpuLogicalProcessorCount;
			lblCPUSpeed.Content = CpuSpeedMhz + "Mhz";
			lblCPUArch.Content = CpuArchBits + " Bit";
			TabCPU.SelectedIndex = 0;
		}
		private void AnimateTimeMoveIn(System.Object a, System.Windows.Input.MouseButtonEventArgs b)
		{
			GoToVisualState(LayoutRoot, "TimeInMove", true);
		}
		private void AnimateFeedbackMoveIn(System.Object a, System.Windows.Input.MouseButtonEventArgs b)
		{
			GoToVisualState(LayoutRoot, "FeedbackMoveIn", true);
		}
		private void AnimatePartnersMoveIn(System.Object a, System.Windows.RoutedEventArgs b)
		{
			GoToVisualState(LayoutRoot, "PartnersMoveIn", true);
		}
		private void AnimateAboutMoveIn(System.Object a, System.Windows.RoutedEventArgs b)
		{
			GoToVisualState(LayoutRoot, "AboutMoveIn", true);
		}
		private void AnimateBackHome(System.Object a, System.Windows.RoutedEventArgs b)
		{
			GoToVisualState(LayoutRoot, "BackHome", true);
		}
		private void AnimateCloseUpdate(System.Object a, System.Windows.Input.MouseButtonEventArgs b)
		{
			GoToVisualState(LayoutRoot, "Close_Update1", true);
		}
	}
}
