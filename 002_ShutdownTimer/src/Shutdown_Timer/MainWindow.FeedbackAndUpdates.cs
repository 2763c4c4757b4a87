/*
 * Fills the process picker, checks a server file for a newer version on a background worker, sends
 * user feedback by mail, and pushes readings passed in as strings onto the UI. CheckForUpdates
 * runs as the worker body and reports each stage through Dispatcher.Invoke, and
 * OnUpdateWorkerCompleted then restores the window title. SendFeedback validates the form and
 * starts an asynchronous send. OnFeedbackSent handles the outcome of that send, disposes the
 * client and message, and clears the form on success. The Change methods store parsed readings in
 * fields that GetCpuUsage and GetAvailableRam return, then hand display to the UI thread through
 * small state objects.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Shutdown_Timer.Actions;

namespace Shutdown_Timer
{
    public partial class MainWindow : Window, IDataReceiver
    {
        /// <summary>
        /// Builds a sorted list of distinct process names under a localized prompt entry, then
        /// clears the selection so nothing starts chosen.
        /// </summary>
        private void PopulateProcessList()
        {
            ArrayList arrayList = new ArrayList();
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();
            foreach (System.Diagnostics.Process process in processes)
            {
                // Several running processes can share one name, so this check keeps each name once
                // at the cost of a linear scan per process.
                if (!arrayList.Contains(process.ProcessName))
                {
                    arrayList.Add(process.ProcessName);
                }
            }
            arrayList.Sort();
            comboProcess.Items.Clear();
            // The prompt sits at index 0, so process names start at index 1.
            comboProcess.Items.Add(GetResourceString(GetLangResourceManager(), "codeProcessCombo1"));
            foreach (object obj in arrayList)
            {
                comboProcess.Items.Add(obj);
            }
            comboProcess.SelectedIndex = -1;
        }
        /// <summary>
        /// Runs after the worker body returns. It clears the manual-check flag and replaces
        /// whatever status the check left in the title with the title and version.
        /// </summary>
        private void OnUpdateWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (isManualUpdateCheck)
            {
                isManualUpdateCheck = false;
            }
            if (UpdateWorker.IsBusy)
            {
                UpdateWorker.CancelAsync();
            }
            Dispatcher.Invoke(new UiAction(ShowAppTitleWithVersion), new object[0]);
        }
        /// <summary>
        /// Runs off the UI thread, so every status change goes through Dispatcher.Invoke, which
        /// blocks until the UI action has run.
        /// </summary>
        private void CheckForUpdates(object sender, DoWorkEventArgs e)
        {
            string downloadString;
            try
            {
                Dispatcher.Invoke(new UiAction(ShowCheckingUpdatesStatus), new object[0]);
                string address = "";
                // The config address depends on the process word size, 32 or 64 bits.
                if (architectureBits == 32)
                {
                    address = "http://updates.example/30Updater/config.txt";
                }
                else if (architectureBits == 64)
                {
                    address = "http://updates.example/30Updater64/config.txt";
                }
                downloadString = new WebClient().DownloadString(address);
                // Only the first line is used, as a version string compared field by field with
                // the running file version, so 1.10 ranks above 1.9.
                string[] lines = Regex.Split(downloadString, "\n");
                Version serverVersion = new Version(lines[0]);
                Version appVersion = new Version(appVersionInfo.FileVersion);
                // An equal or older server version counts as up to date.
                if (serverVersion > appVersion)
                {
                    Dispatcher.Invoke(new UiAction(ShowNewUpdateState), new object[0]);
                    return;
                }
                Dispatcher.Invoke(new UiAction(ShowUpToDateStatus), new object[0]);
            }
            catch (Exception)
            {
                // Any failure, whether network, a missing line or an unparsable version, shows
                // this status. The sleep holds the worker two seconds before the completion
                // handler replaces it.
                Dispatcher.Invoke(new UiAction(ShowUpdateTimeoutStatus), new object[0]);
                Thread.Sleep(2000);
            }
        }
        private float GetCpuUsage()
        {
            // Last value stored by ChangeCpuUsage.
            return cpuLoadPercent;
        }
        public float GetAvailableRam()
        {
            // Last value stored by ChangeMemUsage.
            return availableRam;
        }
        private void OnItemSettingsMouseEnter(object sender, MouseEventArgs e)
        {
            // Hover shows a localized hint in the bottom label, and leaving clears it.
            labelBottomIconStatus.Content = GetResourceString(GetLangResourceManager(), "itemSettings");
        }
        private void OnItemSettingsMouseLeave(object sender, MouseEventArgs e)
        {
            labelBottomIconStatus.Content = "";
        }
        private void OnItemFeedbackMouseEnter(object sender, MouseEventArgs e)
        {
            labelBottomIconStatus.Content = GetResourceString(GetLangResourceManager(), "itemFeedback");
        }
        private void OnItemFeedbackMouseLeave(object sender, MouseEventArgs e)
        {
            labelBottomIconStatus.Content = "";
        }
        private void ShowSettingsDialog()
        {
            // Settings are reapplied to the dialog each time before it opens modally, and
            // ShowDialog blocks until it closes.
            InitializeAppSettings(appSettings);
            if (!settingsShown)
            {
                settingsShown = true;
            }
            appSettings.ShowDialog();
        }
        private void OnItemSettingsMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the dialog on its first tab.
            appSettings.settingsTabControl.SelectedIndex = 0;
            ShowSettingsDialog();
        }
        private void SendFeedback(object sender, RoutedEventArgs e)
        {
            // The warning appears when there is neither a name nor an email, or fewer than 5
            // characters of feedback.
            if ((string.IsNullOrEmpty(textFeedbackName.Text) && string.IsNullOrEmpty(textFeedbackEmail.Text)) || textFeedbackFeedback.Text.Length < 5)
            {
                MessageBox.Show(GetResourceString(GetLangResourceManager(), "codeFeedbackDetail1"), "", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The button stays disabled while a send is pending and is re-enabled on each path
            // that ends the attempt, which blocks duplicate sends.
            btnFeedbackSend.IsEnabled = false;
            MailMessage mailMessage = new MailMessage();
            mailMessage.To.Add("feedback@support.example");
            mailMessage.Subject = "Feedback from Shutdown Timer";
            try
            {
                if (textFeedbackEmail.Text != null)
                {
                    // MailAddress throws on a malformed address, and the catch then puts focus
                    // back on the email box so it can be corrected.
                    mailMessage.From = new MailAddress(textFeedbackEmail.Text);
                }
            }
            catch
            {
                if (textFeedbackEmail.Text != null)
                {
                    textFeedbackEmail.Focus();
                }
                btnFeedbackSend.IsEnabled = true;
                return;
            }
            mailMessage.Body = string.Concat(new string[]
            {
                "Name: ",
                textFeedbackName.Text,
                "\n\nEmail: ",
                textFeedbackEmail.Text,
                "\n\nFeedback: ",
                textFeedbackFeedback.Text
            });

            System.Net.NetworkCredential networkCredential = new System.Net.NetworkCredential("SMTP_USERNAME", "SMTP_PASSWORD");
            SmtpClient smtpClient = new SmtpClient("smtp.gmail.com");
            // Subscribed before SendAsync starts, so the completion cannot be missed.
            smtpClient.SendCompleted += OnFeedbackSent;
            smtpClient.UseDefaultCredentials = false;
            // With EnableSsl on port 587, the connection is upgraded with STARTTLS before the
            // credentials go out.
            smtpClient.EnableSsl = true;
            smtpClient.Credentials = networkCredential;
            smtpClient.Port = 587;

            try
            {
                // SendAsync returns at once; the result arrives later in OnFeedbackSent, which
                // disposes the message handed on as the user state.
                smtpClient.SendAsync(mailMessage, mailMessage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                btnFeedbackSend.IsEnabled = true;
            }
        }
        /// <summary>
        /// The sender here is the SmtpClient created in SendFeedback, and UserState is the message
        /// passed to SendAsync.
        /// </summary>
        private void OnFeedbackSent(object sender, AsyncCompletedEventArgs e)
        {
            ((MailMessage)e.UserState).Dispose();
            ((SmtpClient)sender).Dispose();
            // A failed send keeps the form, so the feedback can be sent again.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                btnFeedbackSend.IsEnabled = true;
                return;
            }
            MessageBox.Show(GetResourceString(GetLangResourceManager(), "codeFeedbackDetail2"), "", MessageBoxButton.OK, MessageBoxImage.Information);
            // On success, the layout returns to its home state and the form is emptied.
            VisualStateManager.GoToElementState(LayoutRoot, "BackHome", true);
            btnFeedbackSend.IsEnabled = true;
            ClearFeedbackForm(sender, new RoutedEventArgs());
        }
        private void ClearFeedbackForm(object sender, RoutedEventArgs e)
        {
            // A TextBox shows null text as empty.
            textFeedbackFeedback.Text = null;
            textFeedbackName.Text = null;
            textFeedbackEmail.Text = null;
        }
        /// <summary>
        /// float.Parse uses the current culture, so 12,5 reads as 12.5 under a comma-decimal
        /// culture. Unparsable text throws FormatException to the caller before anything is
        /// displayed.
        /// </summary>
        public void ChangeCpuUsage(string data)
        {
            CpuUsageState state = new CpuUsageState();
            state.data = data;
            state.Owner = this;
            cpuLoadPercent = float.Parse(state.data);
            Dispatcher.Invoke(new UiAction(state.ShowUsage), new object[0]);
        }

        public void ChangeMemUsage(string data)
        {
            MemUsageState state = new MemUsageState();
            state.data = data;
            state.Owner = this;
            availableRam = float.Parse(state.data);
            Dispatcher.Invoke(new UiAction(state.ShowAvailableMemory), new object[0]);
        }

        /// <summary>
        /// tempType goes to the state object along with the value for display.
        /// </summary>
        public void ChangeCput(string data, string tempType)
        {
            CpuTempState state = new CpuTempState();
            state.data = data;
            state.tempType = tempType;
            state.Owner = this;
            cpuTemperature = float.Parse(state.data);
            Dispatcher.Invoke(new UiAction(state.ShowTemperature), new object[0]);
        }

        public void ChangeIdleTime(string data)
        {
            // The idle time is parsed as a whole number, so text such as 3.5 throws
            // FormatException.
            IdleTimeState state = new IdleTimeState();
            state.data = data;
            state.Owner = this;
            Dispatcher.Invoke(new UiAction(state.ShowIdleTime), new object[0]);
            idleTime = int.Parse(state.data);
        }

        private void InitializeShutdownAction()
        {
            // Wraps a new Shutdown action in a state object and runs it on the UI thread, blocking
            // until it returns.
            ShutdownState state = new ShutdownState();
            state.Owner = this;
            state.sht = new Shutdown();
            Dispatcher.Invoke(new UiAction(state.Run), new object[0]);
        }
    }
}
