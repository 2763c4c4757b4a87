/*
 * Backs a settings window that copies the main window's in-memory options into its controls,
 * writes edited options back through the SqliteDatabase wrapper and onto the main window, and
 * manages a few Windows registry entries. The owner sets RefToMain and then calls
 * InitializeSettings, which dereferences it and caches the database handle the save handler later
 * uses, so the other order throws on a null reference. Saving walks the key/value rows of four
 * tables, General, Appearence, Notifications and Privacy, updating each recognised key by its row
 * id from the matching control and mirroring the value onto the main window. Closing is
 * intercepted so the window is only hidden and the same instance can be shown again. Passwords are
 * stored as hyphenated MD5 hex, either in the Privacy table or in a standalone file.
 */
using Interop;
using Microsoft.Win32;
using Shutdown_Timer.LocalResources;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Shutdown_Timer
{
    /// <summary>
    /// Settings Window for Shutdown Timer
    /// </summary>
    public partial class Settings : Window
    {
        #region Variables

        // Try to keep things in order to help avoid duplicating functions!
        // Last Updated for Version 3.3.4

        /// <summary>
        /// Required for Startup Shortcut
        /// </summary>
        RegistryKey rk;

        /// <summary>
        /// DataAccess as a variable so we can access the database
        /// </summary>
        SqliteDatabase dbAccess;

        /// <summary>
        /// Reference to MainWindow Class.
        /// </summary>
        public MainWindow RefToMain { private get; set; }

        #endregion

        /// <summary>
        /// Construct the main settings of the window.
        /// </summary>
        public Settings() {

            // InitializeComponent builds the controls declared in the XAML, so it has to run
            // before anything touches checkRemember, btnRunStartup or the other named fields. The
            // Run key under HKEY_CURRENT_USER is then opened writable and kept in rk for the
            // window's lifetime; InitializeSettings reads it and btnRunStartup_Click both reads
            // and writes it.
            InitializeComponent();

            // Insert code required on object creation below this point.

            rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run",
                true);
        }

        /// <summary>
        /// Set the default values in the container
        /// </summary>
        public void InitializeSettings() {
            // The handle is cached here because btnSave_Click uses dbAccess and never
            // RefToMain.Database, so a save before this method has run would dereference a null
            // field.
            dbAccess = RefToMain.Database;

            // User Settings - Section 1
            checkRemember.IsChecked = RefToMain.rememberOptions;
            checkForce.IsChecked = RefToMain.forceClose;

            //User Settings - Section 2
            if (!string.IsNullOrEmpty(RefToMain.autoProfile)) {
                // An empty or null autoProfile leaves the combo box showing whatever it already
                // held instead of clearing it.
                comboProfileSelect.Text = RefToMain.autoProfile;
            }

            // Application Settings - Section 1
            checkMinimiseOnClose.IsChecked = RefToMain.minimiseOnClose;
            checkAutoActivate.IsChecked = RefToMain.autoActivate;
            checkCheckUpdates.IsChecked = RefToMain.checkForUpdates;

            // A file named portable next to the executable marks a portable install; the startup
            // tab is hidden there, and btnWritePass_Click uses the same marker to keep the
            // password file beside the executable.
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\portable")) {
                tabStartup.Visibility = Visibility.Collapsed;
            }

            //Application Settings - Section 2
            if (rk.GetValue("Shutdown Timer") == null) {
                checkForce.IsChecked = RefToMain.forceClose;
            }
            else {
                checkForce.IsChecked = RefToMain.forceClose;
                // With a Shutdown Timer value already in the Run key the button is relabelled to
                // offer removal; without one it keeps its XAML label.
                btnRunStartup.Content = LangResources.ResourceManager.GetString("removeFromWindowsStartup");
            }

            // Appearence Settings
            if (RefToMain.CurrentTheme == "Windows Native") {
                // Only the non-default choices are selected explicitly; any other theme or scheme
                // string leaves the combo at the index it already had.
                comboControlTheme.SelectedIndex = 1;
            }

            if (RefToMain.colourScheme == "Silver") {
                comboColourScheme.SelectedIndex = 1;
            }

            // Notification Settings
            checkMinimiseTray.IsChecked = RefToMain.minimiseToTray;
            // The checkbox names differ from the fields they mirror: checkMinimiseActivate holds
            // minimiseEnableAct and checkMinimiseNotif holds alertWhenTimeNear, matching the save
            // code below.
            checkMinimiseActivate.IsChecked = RefToMain.minimiseEnableAct;
            checkMinimiseNotif.IsChecked = RefToMain.alertWhenTimeNear;

            // Start PW
            checkPasswordProtect.IsChecked = RefToMain.usePassword;
        }

        /// <summary>
        /// Close Function
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {

            // Cancelling the close and hiding instead keeps this instance alive, so every
            // this.Close() in the handlers below only hides the window and its controls keep their
            // last values until they are loaded again.
            e.Cancel = true;
            this.Hide();
        }

        #region GUI Code

        /// <summary>
        /// Run at startup/remove from startup settings
        /// </summary>
        /// <param name="sender">null</param>
        /// <param name="e">null</param>
        private void btnRunStartup_Click(object sender, RoutedEventArgs e) {
            // Disabling the button first blocks a second click while the registry changes; it is
            // re-enabled only once a re-read confirms the change, so if the write does not show up
            // the button stays disabled.
            btnRunStartup.IsEnabled = false;

            if (rk.GetValue("Shutdown Timer") == null) {
                // The value data is the full path of the running executable, which Windows
                // launches at logon from this Run key.
                rk.SetValue("Shutdown Timer", System.Windows.Forms.Application.ExecutablePath);

                // The half-second sleep runs on the UI thread, freezing the window briefly before
                // the value is read back.
                System.Threading.Thread.Sleep(500);

                if (rk.GetValue("Shutdown Timer") != null) {
                    btnRunStartup.Content = LangResources.ResourceManager.GetString("codeSettingsRemoveStartup");
                    btnRunStartup.IsEnabled = true;
                }
            }
            else {
                // Passing false makes DeleteValue return quietly if the value has already vanished
                // instead of throwing.
                rk.DeleteValue("Shutdown Timer", false);

                System.Threading.Thread.Sleep(500);

                // Same confirmation as above: the label flips back to the run option only once the
                // value is really gone.
                if (rk.GetValue("Shutdown Timer") == null) {
                    btnRunStartup.Content = LangResources.ResourceManager.GetString("codeSettingsRunStartup");
                    btnRunStartup.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Insert Values to Database and Update things
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSave_Click(object sender, RoutedEventArgs e) {

            // Both password boxes must agree before anything is written, even when password
            // protection is off; with both left empty they match and the save goes ahead.
            if (textPassword.Password.Equals(textPasswordConfirm.Password)) {

                // One dictionary is reused for every row and cleared at the top of each iteration,
                // so each Update call receives just the value and key for that row.
                Dictionary<string, string> Values = new Dictionary<string, string>();

                try {
                    string sql = "SELECT * FROM General";
                    DataTable table = dbAccess.ExecuteQuery(sql);

                    // Each row is read for its id and key columns; the key picks which control
                    // supplies the new value, and rows whose key matches no branch are left
                    // untouched.
                    foreach (DataRow dr in table.Rows) {

                        Values.Clear();

                        // The row id goes straight into the WHERE clause, e.g. an id of 3 gives
                        // the condition id = 3, so only that row is updated.
                        var idValue = dr["id"];

                        string key = dr["key"] as string;

                        // Force Close
                        if (key == "forceClose") {
                            // IsChecked is a nullable bool, so comparing with true sends an
                            // indeterminate (null) state down the unchecked branch and stores 0.
                            // Toggles are kept as the strings 1 and 0, and the main window's field
                            // is set alongside the database so the change takes effect without
                            // reloading.
                            if (checkForce.IsChecked == true) {
                                Values.Add("value", "1");
                                Values.Add("key", key);

                                dbAccess.Update("General", Values, string.Format("id = {0}", idValue));

                                RefToMain.forceClose = true;
                            }
                            else {
                                Values.Add("value", "0");
                                Values.Add("key", key);

                                dbAccess.Update("General", Values, string.Format("id = {0}", idValue));

                                RefToMain.forceClose = false;
                            }
                        }
                        // rememberSwitch
                        else if (key == "rememberOptions") {
                            if (checkRemember.IsChecked == true) {
                                Values.Add("value", "1");
                                Values.Add("key", key);

                                dbAccess.Update("General", Values, string.Format("id = {0}", idValue));

                                RefToMain.rememberOptions = true;
                            }
                            else {
                                Values.Add("value", "0");
                                Values.Add("key", key);

                                dbAccess.Update("General", Values, string.Format("id = {0}", idValue));

                                RefToMain.rememberOptions = false;
                            }
                        }
                        // Active Profile
                        else if (key == "autoProfile") {
                            // A blank profile box stores a null value rather than an empty string,
                            // while the main window receives the box's text as it is.
                            if (!string.IsNullOrEmpty(comboProfileSelect.Text)) {
                                Values.Add("value", comboProfileSelect.Text);
                                Values.Add("key", key);

                                dbAccess.Update("General", Values, string.Format("id = {0}", idValue));

                                RefToMain.autoProfile = comboProfileSelect.Text;
                            }
                            else {
                                Values.Add("value", null);
                                Values.Add("key", key);

                                dbAccess.Update("General", Values, string.Format("id = {0}", idValue));

                                RefToMain.autoProfile = comboProfileSelect.Text;
                            }
                        }
                        // Check Updates
                        else if (key == "checkForUpdates") {
                            if (checkCheckUpdates.IsChecked == true) {
                                Values.Add("value", "1");
                                Values.Add("key", key);

                                dbAccess.Update("General", Values, string.Format("id = {0}", idValue));

                                RefToMain.checkForUpdates = true;
                            }
                            else {
                                Values.Add("value", "0");
                                Values.Add("key", key);

                                dbAccess.Update("General", Values, string.Format("id = {0}", idValue));

                                RefToMain.checkForUpdates = false;
                            }
                        }
                        // Minimise on Close
                        else if (key == "minimiseOnClose") {
                            if (checkMinimiseOnClose.IsChecked == true) {
                                Values.Add("value", "1");
                                Values.Add("key", key);

                                dbAccess.Update("General", Values, string.Format("id = {0}", idValue));

                                RefToMain.minimiseOnClose = true;
                            }
                            else {
                                Values.Add("value", "0");
                                Values.Add("key", key);

                                dbAccess.Update("General", Values, string.Format("id = {0}", idValue));

                                RefToMain.minimiseOnClose = false;
                            }
                        }
                        // Enable Auto Activate
                        else if (key == "autoActivate") {
                            if (checkAutoActivate.IsChecked == true) {
                                Values.Add("value", "1");
                                Values.Add("key", key);

                                dbAccess.Update("General", Values, string.Format("id = {0}", idValue));

                                RefToMain.autoActivate = true;
                            }
                            else {
                                Values.Add("value", "0");
                                Values.Add("key", key);

                                dbAccess.Update("General", Values, string.Format("id = {0}", idValue));

                                RefToMain.autoActivate = false;
                            }
                        }
                    }

                    // Appearence Settings

                    sql = "SELECT * FROM Appearence";
                    // Appearance rows copy the combo boxes' displayed text unchanged, so the
                    // stored strings are the list entries themselves, such as Windows Native or
                    // Silver, the same strings InitializeSettings compares against.
                    table = dbAccess.ExecuteQuery(sql);

                    foreach (DataRow dr in table.Rows) {

                        Values.Clear();

                        var idValue = dr["id"];

                        string key = dr["key"] as string;

                        //Colour Scheme
                        if (key == "colourScheme") {
                            Values.Add("value", comboColourScheme.Text);
                            Values.Add("key", key);

                            dbAccess.Update("Appearence", Values, string.Format("id = {0}", idValue));

                            RefToMain.colourScheme = comboColourScheme.Text;
                        }
                        //Control Theme
                        else if (key == "controlTheme") {
                            Values.Add("value", comboControlTheme.Text);
                            Values.Add("key", key);

                            dbAccess.Update("Appearence", Values, string.Format("id = {0}", idValue));

                            RefToMain.CurrentTheme = comboControlTheme.Text;
                        }
                    }

                    // Notification Settings

                    sql = "SELECT * FROM Notifications";
                    // Notification rows follow the same 1/0 pattern; the minimiseEnable key maps
                    // to the minimiseToTray field.
                    table = dbAccess.ExecuteQuery(sql);

                    foreach (DataRow dr in table.Rows) {

                        Values.Clear();

                        var idValue = dr["id"];

                        string key = dr["key"] as string;

                        //Minimise to System Tray
                        if (key == "minimiseEnable") {
                            if (checkMinimiseTray.IsChecked == true) {
                                Values.Add("value", "1");
                                Values.Add("key", key);

                                dbAccess.Update("Notifications", Values, string.Format("id = {0}", idValue));

                                RefToMain.minimiseToTray = true;
                            }
                            else {
                                Values.Add("value", "0");
                                Values.Add("key", key);

                                dbAccess.Update("Notifications", Values, string.Format("id = {0}", idValue));

                                RefToMain.minimiseToTray = false;
                            }
                        }
                        //Minimise Enable notifications in Action Centre
                        else if (key == "minimiseEnableAct") {
                            if (checkMinimiseActivate.IsChecked == true) {
                                Values.Add("value", "1");
                                Values.Add("key", key);

                                dbAccess.Update("Notifications", Values, string.Format("id = {0}", idValue));

                                RefToMain.minimiseEnableAct = true;
                            }
                            else {
                                Values.Add("value", "0");
                                Values.Add("key", key);

                                dbAccess.Update("Notifications", Values, string.Format("id = {0}", idValue));

                                RefToMain.minimiseEnableAct = false;
                            }
                        }
                        //Alert when timer is nearly up
                        else if (key == "alertWhenTimeNear") {
                            if (checkMinimiseNotif.IsChecked == true) {
                                Values.Add("value", "1");
                                Values.Add("key", key);

                                dbAccess.Update("Notifications", Values, string.Format("id = {0}", idValue));

                                RefToMain.alertWhenTimeNear = true;
                            }
                            else {
                                Values.Add("value", "0");
                                Values.Add("key", key);

                                dbAccess.Update("Notifications", Values, string.Format("id = {0}", idValue));

                                RefToMain.alertWhenTimeNear = false;
                            }
                        }
                    }


                    sql = "SELECT * FROM Privacy";
                    table = dbAccess.ExecuteQuery(sql);

                    foreach (DataRow dr in table.Rows) {

                        Values.Clear();

                        var idValue = dr["id"];

                        string key = dr["key"] as string;

                        // Password Protection
                        if (key == "usePassword") {
                            // Password protection is saved as 1/0 like the other toggles; the
                            // password itself lives in the separate lockPassword row handled next.
                            if (checkPasswordProtect.IsChecked == true) {

                                RefToMain.usePassword = true;

                                Values.Add("value", "1");
                                Values.Add("key", key);

                                dbAccess.Update("Privacy", Values, string.Format("id = {0}", idValue));
                            }
                            else {
                                Values.Add("value", "0");
                                Values.Add("key", key);

                                dbAccess.Update("Privacy", Values, string.Format("id = {0}", idValue));

                                RefToMain.usePassword = false;
                            }
                        }
                        // The stored password changes only when one was typed.
                        else if (key == "lockPassword" && textPassword.Password.Length > 0) {
                            // The value stored is the hyphenated MD5 hex from EncryptText, never
                            // the typed text itself.
                            Values.Add("value", EncryptText(textPassword.Password));
                            Values.Add("key", key);

                            dbAccess.Update("Privacy", Values, string.Format("id = {0}", idValue));
                        }
                    }

                    MessageBox.Show("Settings Saved!", "", MessageBoxButton.OK, MessageBoxImage.Information);

                    // Close is routed through Window_Closing, so the window is hidden, not
                    // destroyed, once all four tables have been processed.
                    this.Close();
                }
                catch (Exception excp) {
                    // Any exception from a query or an update ends up here; the remaining rows are
                    // skipped, no success message appears, and the window stays open with only the
                    // stack trace shown.
                    MessageBox.Show(excp.StackTrace);
                }
            }
            else {
                MessageBox.Show("The entered passwords do not match.", "", MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                settingsTabControl.SelectedIndex = 3;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            // Nothing is written on cancel; because the window is only hidden, the controls still
            // hold the unsaved values when it is shown again unless they are reloaded.
            this.Close();
        }

        private void btnChooseLanguage_Click(object sender, RoutedEventArgs e) {
        }

        #region Password Protection Code

        // Settings - SHOW Password Box if CheckBox is Checked
        private void checkPasswordProtect_Checked(object sender, RoutedEventArgs e) {

            // Reveals the first password box and its label and moves keyboard focus into it; the
            // confirm box's visibility is not touched here.
            textPassword.Visibility = Visibility.Visible;
            labelEnterPassword.Visibility = Visibility.Visible;

            textPassword.Focus();
        }

        /// <summary>
        /// Password Written to File - Portable Version Only
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnWritePass_Click(object sender, RoutedEventArgs e) {
            string savePath;

            // The portable marker picks the location: beside the executable for a portable copy,
            // otherwise a fixed subfolder of the user's roaming application data folder.
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\portable")) {
                savePath = AppDomain.CurrentDomain.BaseDirectory + "\\stimer.pwd";
            }
            else {
                savePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                    "\\Galnelia Systems\\Shutdown Timer\\stimer.pwd";
            }

            if (textPassword.Password.Equals(textPasswordConfirm.Password)) {
                try {
                    // OpenOrCreate does not truncate an existing file; since every MD5 hex string
                    // from EncryptText is 47 characters long, each write covers the whole of a
                    // file written earlier by this method.
                    var fs = new FileStream(savePath, FileMode.OpenOrCreate, FileAccess.Write);
                    var writer = new StreamWriter(fs);

                    writer.Write(EncryptText(textPassword.Password));

                    // Closing the writer flushes its buffer into the stream before the stream
                    // itself is closed; reversing these two calls would make the writer flush into
                    // an already closed stream.
                    writer.Close();
                    fs.Close();

                    MessageBox.Show(LangResources.ResourceManager.GetString("detailSaved"), "", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex) {
                    // A missing folder, a denied access or any other I/O error surfaces here as a
                    // message box with the exception text; nothing is retried.
                    MessageBox.Show(ex.Message, LangResources.ResourceManager.GetString("detailError"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else {
                // Mismatched entries stop here before any file is opened.
                MessageBox.Show(LangResources.ResourceManager.GetString("codeSettingsValidationPasswords"), LangResources.ResourceManager.GetString("detailError"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }

        /// <summary>
        /// Hash using MD5
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        internal static string EncryptText(string text) {
            // Hashes rather than encrypts: the text becomes bytes in the platform's default
            // encoding, MD5 turns them into 16 bytes, and BitConverter.ToString writes two
            // uppercase hex digits per byte joined by hyphens, so the result is always 16 × 2 + 15
            // = 47 characters. Because the default encoding can vary between machines, text with
            // non-ASCII characters may hash differently elsewhere. Both the Privacy table and the
            // password file receive this same format.
            byte[] byteText;
            byte[] byteHashText;

            byteText = Encoding.Default.GetBytes(text);

            MD5 md5 = new MD5CryptoServiceProvider();

            byteHashText = md5.ComputeHash(byteText);

            // Return the hashed text
            return BitConverter.ToString(byteHashText);
        }

        #endregion

        #region User Exp

        private void btnPinFix_Click(object sender, RoutedEventArgs e) {

            try {
                // Opens the per-application registration under HKEY_CLASSES_ROOT for writing; the
                // key is null when the program has no such entry, and then no message is shown at
                // all.
                RegistryKey rgKey = Registry.ClassesRoot.OpenSubKey(@"Applications\Shutdown Timer.exe", true);

                if (rgKey != null) {
                    // Removing the IsHostApp value is the whole change made here; when it is
                    // already absent the user is told the fix is applied and nothing is written.
                    if (rgKey.GetValue("IsHostApp") != null) {
                        try {
                            rgKey.DeleteValue("IsHostApp");

                            MessageBox.Show(LangResources.ResourceManager.GetString("codeSettingsPinFix"), "", MessageBoxButton.OK,
                                MessageBoxImage.Information);
                        }
                        catch {
                            MessageBox.Show(LangResources.ResourceManager.GetString("codeSettingsPinFixError"), "", MessageBoxButton.OK,
                                MessageBoxImage.Error);
                        }
                    }
                    else {
                        MessageBox.Show(LangResources.ResourceManager.GetString("codeSettingsPinFixApplied"), "", MessageBoxButton.OK,
                            MessageBoxImage.Information);
                    }
                }
            }
            catch {
                // Failure to open the key, for instance without write access to HKEY_CLASSES_ROOT,
                // lands here and shows the same applied message as the already-fixed case, with an
                // error icon.
                MessageBox.Show(LangResources.ResourceManager.GetString("codeSettingsPinFixApplied"), "", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void lblHelpPinFix_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // Shows the localised explanation of the pin fix when its help label is clicked.
            MessageBox.Show(LangResources.ResourceManager.GetString("codeSettingsPinFixInfo"), "", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        #endregion

        #endregion

        #region Language Selection

        /// <summary>
        /// Addition colour scheme options when Windows Native is selected.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboControlTheme_DropDownClosed(object sender, EventArgs e) {
            // The theme is applied to the main window as soon as the list closes, not on save; any
            // other text changes nothing except the scheme refresh below.
            if (comboControlTheme.Text == "Default") {
                RefToMain.ChangeControlTheme("Default");

                comboControlTheme.SelectedIndex = 0;
            }
            else if (comboControlTheme.Text == "Windows Native") {
                RefToMain.ChangeControlTheme("Windows Native");

                comboControlTheme.SelectedIndex = 1;
            }

            // Re-reads the scheme from the main window after the theme change so the scheme box
            // shows whichever scheme is now current there.
            comboColourScheme.Text = RefToMain.colourScheme;
        }

        /// <summary>
        /// Set the Colour Scheme to what the user selected on their next release of the software.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboColourScheme_DropDownClosed(object sender, EventArgs e) {

            // The scheme is pushed to the main window's field and applied immediately; the
            // database row is only written by btnSave_Click, so cancelling keeps the change in
            // memory without storing it.
            RefToMain.colourScheme = comboColourScheme.Text;

            RefToMain.ChangeScheme(comboColourScheme.Text);
        }

        #endregion

        #region User Settings 2 - Auto Profile(s)

        /// <summary>
        /// Show how many tasks in the profile
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboProfileSelect_SelectionChanged(object sender, SelectionChangedEventArgs e) {

            // The profile id is taken as the last character of the selected item's string form;
            // for a ComboBoxItem that string is the type name followed by its content, so an item
            // whose content is Profile 2 yields 2.
            string profileRaw = comboProfileSelect.SelectedItem.ToString().Substring(
                comboProfileSelect.SelectedItem.ToString().Length - 1, 1);

            // Doubling any double quote keeps the id inside the quoted literal; with id 2 the
            // query becomes SELECT COUNT(*) FROM Profiles WHERE profile = "2".
            string sqlCount = "SELECT COUNT(*) FROM Profiles WHERE profile = \"" +
                profileRaw.Replace("\"", "\"\"") + "\" ";

            // Reads through RefToMain.Database rather than dbAccess, so the count works even if
            // the selection changes before InitializeSettings has cached the handle, as long as
            // RefToMain is set.
            string count = RefToMain.Database.QueryScalar(sqlCount);

            lblProfilesAmntTasks.Content = count + " tasks in Profile " + profileRaw;

            // A count of 0 shows the warning that auto activation may not work; a count of 1 or
            // more clears it.
            if (Convert.ToInt32(count) >= 1) {
                lblProfilesAlert.Content = "";
            }
            else
                lblProfilesAlert.Content = "Please make sure you have at least one task in the profile.\nIf you do not then auto activation may not work.";
        }

        #endregion
    }
}
