/*
 * Handles the main window's events: hiding to the tray on close or minimize, starting and
 * cancelling background workers, checking text input, and moving between visual states on
 * LayoutRoot. The adapter worker runs on its own thread and reaches the controls only through
 * Dispatcher.Invoke, both to read the selected adapter and to write the speed labels. The flags
 * minimiseOnClose, minimiseToTray and isManualUpdateCheck, the tray icon, and the downloadSpeed
 * and uploadSpeed fields are shared with other parts of MainWindow. Each worker is checked with
 * IsBusy before RunWorkerAsync, because starting a worker that is already running throws.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace Shutdown_Timer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IDataReceiver
    {
        // Closing to tray
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // While minimiseOnClose is set, closing only hides the window to the tray and
            // cancels the close, so the process keeps running.
            if (minimiseOnClose)
            {
                if (!trayIcon.Visible)
                {
                    trayIcon.Visible = true;
                }
                // Without the cancel, WPF would finish closing the window after Hide, and
                // OnWindowClosed would shut the application down.
                e.Cancel = true;
                Hide();
            }
            else
            { 
                // Any exception raised while hiding the icon is discarded, so the close still goes
                // ahead.
                try
                {
                    if (trayIcon.Visible)
                    {
                        trayIcon.Visible = false;
                    }
                }
                catch { }
            }
        }

        private void OnRefreshProcessMouseDown(object sender, MouseButtonEventArgs e)
        {
            PopulateProcessList();
        }

        private void OnUpdaterLinkClick(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("Updater.exe");
        }

        private void RunSelectedAction()
        {
            // With no tasks, it returns before the worker starts or any label changes.
            if (tasks.Count <= 0)
            {
                MessageBox.Show("You have not created any tasks.", null, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (!TaskWorker.IsBusy)
            {
                TaskWorker.RunWorkerAsync();
            }

            // The label text depends on the action. For example, path C:\Tools\run.exe with args
            // -q gives "Running run.exe with args: -q", and empty args drop the "with args" part.
            if (comboAction.Text == "Open Web Page")
            {
                labelCounterAction.Content = "Opening " + textWebPageData.Text;
            }
            else if (comboAction.Text == "Open File/Program")
            {
                if (textOpenFileArgs.Text != "")
                {
                    labelCounterAction.Content = "Running " + Path.GetFileName(textOpenFilePath.Text) + " with args: " + textOpenFileArgs.Text;
                }
                else
                {
                    labelCounterAction.Content = "Running " + Path.GetFileName(textOpenFilePath.Text);
                }
            }
            else
            {
                labelCounterAction.Content = comboAction.Text;
            }

            // The timer panel moves in even when TaskWorker was already busy and was not
            // restarted.
            VisualStateManager.GoToElementState(LayoutRoot, "TimerMoveIn", true);
        }

        private void OnRunActionClick(object sender, RoutedEventArgs e)
        {
            RunSelectedAction();
        }

        #region Network Adapters Timer
        private void OnAdapterDropDownClosed(object sender, EventArgs e)
        {
            // Nothing is started until an adapter is chosen; index 0 is the first adapter.
            if (comboAdapters.SelectedIndex < 0) return;

            // The monitor list is cleared before the one chosen adapter is added, in that order.
            ClearMonitors(TrafficMonitor);
            AddMonitor(TrafficMonitor, NetworkAdapters[comboAdapters.SelectedIndex]);

            if (!AdapterWorker.IsBusy)
            {
                AdapterWorker.RunWorkerAsync();
            }
        }

        private void OnAdapterDoWork(object sender, DoWorkEventArgs e)
        {
            object adapter = null;

            // CancelAsync from the unload handler ends the loop at its next pass.
            while (!AdapterWorker.CancellationPending)
            {
                // The combo box belongs to the UI thread, so its index is read there. It is read
                // again on every pass, so a new selection takes effect on the next pass.
                this.Dispatcher.Invoke(new Action(() => { adapter = NetworkAdapters[comboAdapters.SelectedIndex]; }), new object[0]);

                // These fields are written here on the worker thread and read in the UI lambda
                // that follows.
                downloadSpeed = ReadReceivedKilobytes(adapter);
                uploadSpeed = ReadSentKilobytes(adapter);
                // The page shows both readings in the form the timer page's speed status uses.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    labelDownloadSpeed.Content = "Download Speed: " + RoundDecimal(ConvertDoubleToDecimal(downloadSpeed), 2) + " kbps";
                    labelUploadSpeed.Content = "Upload Speed: " + RoundDecimal(ConvertDoubleToDecimal(uploadSpeed), 2) + " kbps";
                }), new object[0]);
                // With a 500 ms pause, the labels update about twice a second, plus the time the
                // reads take.
                Thread.Sleep(500); // Delay here
            }
        }

        private void OnWindowUnloaded(object sender, EventArgs e)
        {
            if (AdapterWorker.IsBusy)
            {
                // CancelAsync only sets CancellationPending. The loop stops at its next check, up
                // to one sleep later.
                AdapterWorker.CancelAsync();
            }
        }
        #endregion

        #region OpenFile
        private void OnProcessDropDownClosed(object sender, EventArgs e)
        {
            // The file dialog opens only when the chosen entry equals the localized
            // codeProcessCombo1 text.
            if (comboProcess.Text == _LangM.GetString("codeProcessCombo1"))
            {
                Microsoft.Win32.OpenFileDialog openFileDialog1 = new Microsoft.Win32.OpenFileDialog();
                openFileDialog1.CheckFileExists = true;
                openFileDialog1.CheckPathExists = true;
                openFileDialog1.Multiselect = false;

                // Open file with process
                openFileDialog1.Filter = "Executables (.exe)|*.exe";

                bool? result = openFileDialog1.ShowDialog();

                // When the dialog is cancelled, result is false or null and GetValueOrDefault
                // gives false. currentFileName then falls back to the combo text.
                currentFileName = result.GetValueOrDefault() ? openFileDialog1.FileName : comboProcess.Text;

                // For example, C:\Apps\tool.exe shows as "tool".
                lblOtherProcess.Content = Path.GetFileNameWithoutExtension(currentFileName);
            }
        }
        #endregion

        #region TimerTime
        private void OnTimeLabelClick(object sender, MouseButtonEventArgs e)
        {
            // The time format follows the current culture, for example "14:30" or "2:30 PM".
            textTimeTime.Text = DateTime.Now.ToShortTimeString();
        }
        #endregion

        private void OnWindowClosed(object sender, EventArgs e)
        {
            // A close only gets this far when minimiseOnClose is false, because otherwise
            // OnWindowClosing cancels it.
            Application.Current.Shutdown();
        }

        private void OnCancelTimerClick(object sender, RoutedEventArgs e)
        {
            btnActivate.Visibility = Visibility.Visible;
            // Both workers get CancelAsync, which only asks them to stop. Their loops end on their
            // own next check.
            if (TimerWorker.IsBusy == true)
            {
                TimerWorker.CancelAsync();
            }
            if (TaskWorker.IsBusy == true)
            {
                TaskWorker.CancelAsync();
            }

            // The timer panel moves out before the labels are reset and the home state is shown.
            VisualStateManager.GoToElementState(LayoutRoot, "TimerMoveOut", true);

            lblTimerCondition.Content = "..";
            lblTimerConditionValue.Content = "..";
            lblTimerCounter.Content = "..";
            lblTimerStatus.Content = "..";
            lblTimerTask.Content = "..";

            VisualStateManager.GoToElementState(LayoutRoot, "BackHome", true);

            // This re-enables the settings, feedback and menu controls for a new run.
            itemSettings.IsEnabled = true;
            iconFeedback.IsEnabled = true;
            menu.IsEnabled = true;
        }

        private void OnExitClick(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        // Homepage link
        private void OnGuruLinkClick(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.guru3d.com/?ref=http://www.vendor.example");
        }

        // Hosting link
        private void OnHostingLinkClick(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("https://my.hawkhost.com/aff.php?aff=YOUR_AFFILIATE_ID");
        }

        // Vendor link
        private void OnGalneliaLinkClick(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example");
        }

        // Changelog link
        private void OnChangelogLinkClick(object sender, MouseButtonEventArgs e)
        {
            // The running FileVersion is passed in the query string.
            System.Diagnostics.Process.Start("http://www.vendor.example/changelogs/shutdownTimer30/?from=" + appVersionInfo.FileVersion);
        }

        #region Minimize to tray
        private void OnWindowStateChanged(object sender, EventArgs e)
        {
            // Minimizing hides to the tray only when minimiseToTray is set; returning to Normal
            // always removes the tray icon.
            if (Window.WindowState == WindowState.Minimized && minimiseToTray)
            {
                Hide();
                if (!trayIcon.Visible)
                {
                    trayIcon.Visible = true;
                }
            }

            // This check runs after the minimized branch, so restoring to Normal hides the icon
            // whatever minimiseToTray is set to.
            if (Window.WindowState == WindowState.Normal && trayIcon.Visible)
            {
                trayIcon.Visible = false;
            }
        }
        #endregion

        private void PlayActionPanelAnimation(object sender, EventArgs e)
        {  
            // The comparisons use localized strings, so they match the combo text in the current
            // UI language.
            if (comboAction.Text == _LangM.GetString("optionOpenFile"))
            {
                // Faz a entrada da tela
                VisualStateManager.GoToElementState(LayoutRoot, "OpenFileMoveIn", true);
            }

            if (comboAction.Text == _LangM.GetString("optionWebpage"))
            {
                // Faz a entrada da tela
                VisualStateManager.GoToElementState(LayoutRoot, "WebPageMoveIn", true);
            }
        }

        #region Timer settings input
        // Check if the string is a time
        private static bool IsValidTimeFormat(object o)
        {
            // An hour from 0 to 23, minutes of one or two digits, and optional seconds. "9:05" and
            // "23:59:59" pass. "24:00" and "12:60" fail.
            if (Regex.IsMatch((string)o, @"^(([0-1]?[0-9])|([2][0-3])):([0-5]?[0-9])(:([0-5]?[0-9]))?$") == false)
            {
                return false;
            }

            return true;
        }
        #endregion

        // Check if the string is a number
        private static bool IsValidNumber(object o)
        {
            // At least one digit and nothing else is accepted, so an empty box fails. A failure
            // also shows an error box as a side effect.
            if (Regex.IsMatch((string)o, @"^[0-9]+$") == false)
            {
                MessageBox.Show(_LangM.GetString("codeValidationPosNo"), _LangM.GetString("detailError"), MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        #region textBox Events
        private void OnCpuValueKeyUp(object sender, KeyEventArgs e)
        {
            if (IsValidNumber(textCPUUValue.Text) == false)
            {
                textCPUUValue.Clear();
                // An invalid entry resets to 50. SelectAll makes the next keystroke replace it.
                textCPUUValue.Text = "50";
                textCPUUValue.SelectAll();
            }
            else
            {
                // Maximum value is 100 and must be numbers only
                if (Convert.ToInt32(textCPUUValue.Text) > 100)
                {
                    // For example, typing 150 leaves 100.
                    textCPUUValue.Text = "100";
                }
            }
        }

        private void OnNetworkValueKeyUp(object sender, KeyEventArgs e)
        {
            if (IsValidNumber(textNetworkValue.Text) == false)
            {
                textNetworkValue.Clear();
                // Invalid input resets to 100. Unlike the CPU box, this one has no upper limit.
                textNetworkValue.Text = "100";
                textNetworkValue.SelectAll();
            }
        }

        private void OnWebPageValidate(object sender, RoutedEventArgs e)
        {
            if (Regex.IsMatch(textWebPageData.Text, @"^https?\://[a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,}(/\S*)?$"))
            {
                return;
            }

            MessageBox.Show(_LangM.GetString("codeValidationWeb"), _LangM.GetString("detailError"), MessageBoxButton.OK, MessageBoxImage.Error);

            // Put http:// back if the address is not valid
            textWebPageData.Clear();
            textWebPageData.Text = "http://";
            // SelectAll lets the user type over the restored prefix.
            textWebPageData.SelectAll();
        }
        #endregion

        #region Update
        private void OnUpdateCheckClick(object sender, RoutedEventArgs e)
        {
            // The flag is set only when this request starts the worker, so a click during a
            // running check leaves that check's flag as it is.
            if (!UpdateWorker.IsBusy)
            {
                // The flag is set before RunWorkerAsync, so the worker sees it when it starts.
                isManualUpdateCheck = true;
                UpdateWorker.RunWorkerAsync();
            }
            else
            {
                // A busy worker is reported instead of started, because RunWorkerAsync would
                // throw.
                MessageBox.Show(_LangM.GetString("codeUpdateRunning"), "", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        #endregion

        internal void PostStatusMessage(string message)
        {
            // Invoke runs the update on the UI thread and blocks the caller until it is done, so
            // background threads can call this.
            this.Dispatcher.Invoke(new Action(() => { lblTimerStatus.Content = message; }), new object[0]);
        }
    }
}
