/*
 * Reads four settings tables from the shared Database through ExecuteQuery and copies each
 * key/value row into fields of the partial MainWindow or into its input controls. General and
 * Notifications only set flags and a profile name. Appearence accepts a fixed set of names and
 * applies each one at once through ChangeScheme and ChangeControlTheme. Global fills the
 * per-condition inputs, grouped by a module column. This method reads rememberOptions but never
 * sets it, so that field must already hold its value when the method runs.
 */
using System;
using System.Data;
using System.Windows;

namespace Shutdown_Timer
{
    public partial class MainWindow : IDataReceiver
    {
        /// <summary>
        /// Applies saved settings to the window in a fixed order: General, Appearence and
        /// Notifications always, then Global only when rememberOptions is set. If a key appears more
        /// than once, the last row read wins.
        /// </summary>
        private void LoadSettingsFromDatabase()
        {
            try
            {
                // General settings
                const string queryGeneral = "SELECT * FROM General";

                // The direct cast throws InvalidCastException into the catch if ExecuteQuery
                // returns another type. A null result passes the cast but fails on Rows. The same
                // holds for each table read below.
                var generalData = (DataTable)ExecuteQuery(Database, queryGeneral);
                foreach (DataRow row in generalData.Rows)
                {
                    // "as string" yields null for DBNull or any non-string cell, and a null key
                    // matches no branch, so that row is skipped. A table without a "key" or
                    // "value" column makes the indexer throw and ends the load.
                    string key = row["key"] as string;
                    string value = row["value"] as string;

                    if (key == "checkForUpdates")
                    {
                        // Only the exact text "1" gives true. "0", "01", "true" or a null value
                        // all give false, so any row with this key overwrites the field either
                        // way.
                        checkForUpdates = value == "1";
                    }

                    else if (key == "forceClose")
                    {
                        forceClose = value == "1";
                    }

                    else if (key == "minimiseOnClose")
                    {
                        minimiseOnClose = value == "1";
                    }

                    else if (key == "autoActivate")
                    {
                        autoActivate = value == "1";
                    }

                    else if (key == "autoProfile")
                    {
                        // An empty string and a DBNull cell (read as null) both end up as null, so
                        // callers see one form for "no profile".
                        autoProfile = string.IsNullOrEmpty(value) ? null : value;
                    }
                }

                // Appearance settings
                const string queryAppearence = "SELECT * FROM Appearence";
                var appearanceData = (DataTable)ExecuteQuery(Database, queryAppearence);
                foreach (DataRow row in appearanceData.Rows)
                {
                    string key = row["key"] as string;
                    string value = row["value"] as string;

                    if (key == "colourScheme")
                    {
                        // Any other value is ignored, and colourScheme keeps what it held. With
                        // two valid rows ChangeScheme runs twice, and the later row is the one
                        // left applied.
                        if (value == "Blue" || value == "Silver")
                        {
                            colourScheme = value;
                            ChangeScheme(colourScheme);
                        }
                    }

                    else if (key == "controlTheme")
                    {
                        // The same whitelist pattern as colourScheme. CurrentTheme and
                        // ChangeControlTheme both take the stored text unchanged, so it must match
                        // one of these two strings exactly, including case and the space.
                        if (value == "Default" || value == "Windows Native")
                        {
                            CurrentTheme = value;
                            ChangeControlTheme(value);
                        }
                    }
                }

                // Notification settings
                const string queryNotification = "SELECT * FROM Notifications";
                var notificationData = (DataTable)ExecuteQuery(Database, queryNotification);
                foreach (DataRow row in notificationData.Rows)
                {
                    string key = row["key"] as string;
                    string value = row["value"] as string;

                    // A null key falls through the switch and the row is ignored. The stored key
                    // "minimiseEnable" feeds the minimiseToTray field, so the two names do not
                    // match when searching.
                    switch (key)
                    {
                        case "minimiseEnable":
                            minimiseToTray = value == "1";
                            break;

                        case "minimiseEnableAct":
                            minimiseEnableAct = value == "1";
                            break;

                        case "alertWhenTimeNear":
                            alertWhenTimeNear = value == "1";
                            break;
                    }
                }

                // Per-condition values from Global are applied only when rememberOptions is true. The
                // three earlier tables are applied either way.
                if (!rememberOptions)
                {
                    // Returning inside the try skips the Global table without reaching the catch.
                    // Controls then keep whatever values they had before the load.
                    return;
                }

                const string queryGlobal = "SELECT * FROM Global";
                var globalData = (DataTable)ExecuteQuery(Database, queryGlobal);
                foreach (DataRow row in globalData.Rows)
                {
                    // Only Global has a module column. The three earlier tables are read by key
                    // and value alone.
                    string module = row["module"] as string;
                    string key = row["key"] as string;
                    string value = row["value"] as string;

                    // An unknown module, or an unknown key within a known module, falls through
                    // every case and leaves the controls unchanged.
                    switch (module)
                    {
                        #region SYSTEM

                        case "System":
                            switch (key)
                            {
                                case "Action":
                                    // An empty value leaves the control as it was, unlike
                                    // GlobalMinutes below, which falls back to a default.
                                    if (!string.IsNullOrEmpty(value))
                                        comboAction.Text = value;
                                    break;

                                case "Webpage":
                                    if (!string.IsNullOrEmpty(value))
                                        textWebPageData.Text = value;
                                    break;

                                case "OpenFileLoc":
                                    if (!string.IsNullOrEmpty(value))
                                        textOpenFilePath.Text = value;
                                    break;

                                case "OpenFileArgs":
                                    if (!string.IsNullOrEmpty(value))
                                        textOpenFileArgs.Text = value;
                                    break;

                                case "GlobalMinutes":
                                    // Empty or null gives "5". Any non-empty text is copied
                                    // unchecked, so "abc" would land in the box as is.
                                    textGlobalMinutes.Text = string.IsNullOrEmpty(value) ? "5" : value;
                                    break;
                            }

                            break;

                        #endregion

                        #region DATE

                        case "Date":
                            switch (key)
                            {
                                case "Date":
                                    if (string.IsNullOrEmpty(value))
                                        break;

                                    if (IsValidDate(value))
                                    {
                                        // DateTime.Now includes the time of day, while a stored
                                        // date with no time parses to midnight. So a saved date
                                        // equal to today already counts as past. Example: stored
                                        // "today" at 14:00 takes the first branch and is rewritten
                                        // as today's short date. calDate.DisplayDate is moved only
                                        // in the future branch.
                                        if (Convert.ToDateTime(value) < DateTime.Now)
                                        {
                                            textDate.Text = DateTime.Now.ToShortDateString();
                                        }
                                        else
                                        {
                                            textDate.Text = value;
                                            calDate.DisplayDate = Convert.ToDateTime(value);
                                        }
                                    }
                                    else
                                    {
                                        // Text that fails IsValidDate is replaced by today's date
                                        // instead of being kept.
                                        textDate.Text = DateTime.Now.ToShortDateString();
                                    }

                                    break;

                                case "Ignore":
                                    // Null, empty and "0" uncheck the box, and "1" checks it. Any
                                    // other text, for example "2", leaves the checkbox in its
                                    // current state.
                                    if (string.IsNullOrEmpty(value) || value == "0")
                                    {
                                        checkIgnoreDate.IsChecked = false;
                                    }
                                    else if (value == "1")
                                    {
                                        checkIgnoreDate.IsChecked = true;
                                    }

                                    break;

                                case "Time":
                                    if (string.IsNullOrEmpty(value))
                                        break;

                                    // An invalid stored time is swapped for the current time,
                                    // formatted by ToShortTimeString in the current culture. An
                                    // empty value left the box untouched above.
                                    textTimeTime.Text = IsValidTimeFormat(value)
                                        ? value
                                        : DateTime.Now.ToShortTimeString();
                                    break;
                            }

                            break;

                        #endregion

                        #region CPU

                        case "CPU Usage":
                            switch (key)
                            {
                                case "Condition":
                                    switch (value)
                                    {
                                        case "Above":
                                            // The index mapping assumes the combo lists Above
                                            // first and Below second. Any other value, including
                                            // null, leaves the selection unchanged. The later
                                            // Condition switches follow the same pattern.
                                            comboCPUUCondition.SelectedIndex = 0;
                                            break;

                                        case "Below":
                                            comboCPUUCondition.SelectedIndex = 1;
                                            break;
                                    }

                                    break;

                                case "Load":
                                    // The bounds are exclusive, so only 1 to 99 is accepted. "0"
                                    // and "100" leave the box unchanged. Non-numeric text such as
                                    // "50%" makes int.Parse throw FormatException, which ends the
                                    // whole load in the catch. The string is parsed twice but
                                    // gives the same number each time.
                                    if (!string.IsNullOrEmpty(value) && int.Parse(value) > 0 && int.Parse(value) < 100)
                                        textCPUUValue.Text = value;
                                    break;

                                case "Duration":
                                    // Zero is allowed here because the check is >= 0. A negative
                                    // duration such as "-5" is ignored. Each Duration case below
                                    // uses the same rule.
                                    if (!string.IsNullOrEmpty(value) && int.Parse(value) >= 0)
                                        textCPUUMinutes.Text = value;
                                    break;
                            }

                            break;

                        // CPU Temperature
                        case "CPU Temp":
                            switch (key)
                            {
                                case "Condition":
                                    switch (value)
                                    {
                                        case "Above":
                                            comboCPUTCondition.SelectedIndex = 0;
                                            break;

                                        case "Below":
                                            comboCPUTCondition.SelectedIndex = 1;
                                            break;
                                    }

                                    break;

                                case "Temp":
                                    // "TJMax" selects the first option and leaves the numeric box
                                    // alone. An empty value changes nothing, as do negative
                                    // numbers; non-numeric text throws into the catch.
                                    if (value == "TJMax")
                                    {
                                        textCPUTValue.SelectedIndex = 0;
                                    }
                                    else if (!string.IsNullOrEmpty(value) && int.Parse(value) >= 0)
                                    {
                                        txtCPUTempValue.Text = value;
                                        textCPUTValue.SelectedIndex = 1;
                                    }

                                    break;

                                case "Duration":
                                    if (!string.IsNullOrEmpty(value) && int.Parse(value) >= 0)
                                        txtCPUTMinutes.Text = value;
                                    break;
                            }

                            break;

                        #endregion

                        #region RAM

                        case "Memory":
                            switch (key)
                            {
                                case "Condition":
                                    switch (value)
                                    {
                                        case "Above":
                                            comboMemCondition.SelectedIndex = 0;
                                            break;

                                        case "Below":
                                            comboMemCondition.SelectedIndex = 1;
                                            break;
                                    }

                                    break;

                                case "Available":
                                    // This is the only numeric-looking value in Global copied
                                    // without int.Parse. Any non-empty text, for example "2GB", is
                                    // accepted, and this case cannot throw.
                                    if (!string.IsNullOrEmpty(value))
                                        textMemValue.Text = value;
                                    break;

                                case "Duration":
                                    if (!string.IsNullOrEmpty(value) && int.Parse(value) >= 0)
                                        textMemMinutes.Text = value;
                                    break;
                            }

                            break;

                        #endregion

                        #region NETWORK

                        case "Network":
                            switch (key)
                            {
                                case "Adapter":
                                    if (string.IsNullOrEmpty(value))
                                        break;

                                    comboAdapters.Text = value;

                                    // Setting Text selects a matching item, or leaves
                                    // SelectedIndex at -1 when nothing matches. NetworkAdapters
                                    // is read at the same index as the combo, so both lists must
                                    // stay in the same order.
                                    if (comboAdapters.SelectedIndex >= 0)
                                    {
                                        // ClearMonitors runs before AddMonitor on the same
                                        // TrafficMonitor. So a repeated Adapter row repeats both
                                        // calls for the newly matched adapter instead of only
                                        // adding another monitor.
                                        ClearMonitors(TrafficMonitor);
                                        AddMonitor(TrafficMonitor, NetworkAdapters[comboAdapters.SelectedIndex]);

                                        // The busy check keeps StartWorker from being called on a
                                        // worker that is already running. Example: two Adapter
                                        // rows in a row start AdapterWorker once, if it is still
                                        // busy when the second row arrives.
                                        if (!IsWorkerBusy(AdapterWorker))
                                        {
                                            StartWorker(AdapterWorker);
                                        }
                                    }

                                    break;

                                case "Stream":
                                    switch (value)
                                    {
                                        case "Download":
                                            // Download maps to index 0 and Upload to index 1, so
                                            // the combo must keep that order. Any other text
                                            // leaves the selection as it was.
                                            comboNetworkChoice.SelectedIndex = 0;
                                            break;

                                        case "Upload":
                                            comboNetworkChoice.SelectedIndex = 1;
                                            break;
                                    }

                                    break;

                                case "Condition":
                                    switch (value)
                                    {
                                        case "Above":
                                            comboNetworkCondition.SelectedIndex = 0;
                                            break;

                                        case "Below":
                                            comboNetworkCondition.SelectedIndex = 1;
                                            break;
                                    }

                                    break;

                                case "Speed":
                                    // Unlike CPU Load, Speed has no upper bound, so any
                                    // non-negative whole number is accepted. A decimal such as
                                    // "1.5" makes int.Parse throw.
                                    if (!string.IsNullOrEmpty(value) && int.Parse(value) >= 0)
                                        textNetworkValue.Text = value;
                                    break;

                                case "Duration":
                                    if (!string.IsNullOrEmpty(value) && int.Parse(value) >= 0)
                                        textNetworkMinutes.Text = value;
                                    break;
                            }

                            break;

                        #endregion

                        #region PROCESS

                        case "Process":
                            switch (key)
                            {
                                case "Process":
                                    // The text is assigned even when no list entry matches it, so
                                    // the combo may hold a name that is not among its items.
                                    if (!string.IsNullOrEmpty(value))
                                        comboProcess.Text = value;
                                    break;

                                case "Condition":
                                    if (string.IsNullOrEmpty(value))
                                        break;

                                    // Any non-empty value other than the exact text "Running"
                                    // selects index 1. Example: "running" in lower case or
                                    // "Stopped" both pick the second entry. This differs from the
                                    // Above/Below switches, which ignore unknown text.
                                    comboProcessCondition.SelectedIndex = value == "Running" ? 0 : 1;
                                    break;

                                case "Duration":
                                    if (!string.IsNullOrEmpty(value) && int.Parse(value) >= 0)
                                        textProcessMinutes.Text = value;
                                    break;
                            }

                            break;

                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from a lookup, cast or parse ends the whole load here. Rows not
                // yet read keep their current control values, and the user sees the message and
                // the stack trace.
                MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
