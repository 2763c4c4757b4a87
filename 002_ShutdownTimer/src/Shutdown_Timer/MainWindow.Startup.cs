/*
 * Runs the program's start-up work on a background thread, marshalling every step that touches the
 * window onto the UI thread with Dispatcher.Invoke, which blocks until that step has finished. It
 * first upgrades the configuration database's version and rows, handles a first run, then loads
 * remembered options, privacy and update settings. After that it lists the network adapters,
 * builds the tray icon and menu, creates the adapter worker and reads processor details. A
 * StartupState object carries values gathered here, such as the lock password and the adapter
 * counter, to the actions that run on the UI thread. Start-up ends early when no adapters are
 * found or the tray icon cannot be loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Resources;
using Configuration;
using LicenseValidation;
using ContextMenu = System.Windows.Forms.ContextMenu;
using MenuItem = System.Windows.Forms.MenuItem;
using MouseEventHandler = System.Windows.Forms.MouseEventHandler;
using NotifyIcon = System.Windows.Forms.NotifyIcon;

namespace Shutdown_Timer
{
    public partial class MainWindow : Window, IDataReceiver
    {
        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        // DELAYED OR BACKGROUND TASKS
        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Startup tasks (background)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeStartup(object sender, DoWorkEventArgs e)
        {
            // Shared between this thread and the UI-thread actions below; Owner gives those
            // actions the window.
            StartupState state = new StartupState();
            state.Owner = this;

            // Timer worker
            TaskWorker = new BackgroundWorker { WorkerSupportsCancellation = true, WorkerReportsProgress = true };
            // Only created and wired here; nothing in this method starts it.
            TaskWorker.DoWork += TaskWorker_DoWork;

            // Because Invoke is synchronous, this UI-thread step has completed before
            // ConfigureDatabase is given ConfigDbPath on the next line.
            Dispatcher.Invoke(new UiAction(SetDatesAndConfigPaths));

            ConfigureDatabase(Database, ConfigDbPath);

            ////////////////////////////////////////////////////////////////////////////////
            // CONFIG VERSION

            string configVersionValue = "0.0";
            // Any exception while reading the stored version is ignored and leaves "0.0", so such
            // a database is treated as the oldest and receives every upgrade below.
            try
            {
                string configVersionQuery = "SELECT value FROM System WHERE key = \"configVersion\"";
                configVersionValue = (string)QueryScalar(Database, configVersionQuery);
            }
            catch
            {
            }

            // Versions compare part by part: a stored "3.1" is below 4.1 and also at most 4.0, so
            // both upgrades run; a stored "4.0" also gets both; "4.1" or higher skips the whole
            // block.
            Version configVersion = new Version(configVersionValue);
            Version currentConfigVersion = new Version("4.1");

            if (configVersion < currentConfigVersion)
            {
                try
                {
                    Dictionary<string, string> opts = new Dictionary<string, string>();
                    opts.Add("key", "configVersion");
                    opts.Add("value", currentConfigVersion.ToString());
                    // The version is written to the System row with id 1, setting both its key and
                    // its value.
                    Database.Update("System", opts, "id = 1");
                }
                catch (System.Exception ex)
                {
                    // The rethrown exception leaves the DoWork handler, so the remaining start-up
                    // is skipped and BackgroundWorker hands the error to its completion event.
                    throw new Exception((string)GetExceptionMessage(ex));
                }

                // Only databases at version 4.0 or earlier get the new Date/Ignore row in Global,
                // with value "0".
                if (configVersion <= new Version("4.0"))
                {
                    try
                    {
                        Dictionary<string, string> opts = new Dictionary<string, string>();
                        opts.Add("module", "Date");
                        opts.Add("key", "Ignore");
                        opts.Add("value", "0");
                        Database.InsertRow("Global", opts);
                    }
                    catch (System.Exception ex)
                    {
                        throw new Exception((string)GetExceptionMessage(ex));
                    }
                }
            }

            ////////////////////////////////////////////////////////////////////////////////
            // FIRST RUN

            string firstRunValue = null;
            // A failed read is shown on the UI thread through RunErrorContext, but start-up
            // continues with firstRunValue still null, so the first-run block is skipped.
            try
            {
                string firstRunQuery = "SELECT value FROM System WHERE key = \"firstRun\"";
                firstRunValue = (string)QueryScalar(Database, firstRunQuery);
            }
            catch (System.Exception ex)
            {
                RunErrorContext errorContext = new RunErrorContext();
                errorContext.State = state;
                errorContext.ex = ex;
                Dispatcher.Invoke(new UiAction(errorContext.ShowError));
            }

            try
            {
                // Only the exact string "1" counts as a first run; any other value, including
                // null, does nothing.
                if (firstRunValue == "1")
                {
                    // Opens the address with the system's default handler, normally the web
                    // browser.
                    System.Diagnostics.Process.Start("http://www.vendor.example/shutdownTimer31FirstRun");

                    // The row's id is read first and then formatted into the WHERE clause, so only
                    // that row's flag is reset to "0" and the page opens on one run only.
                    string updateSystemIdQuery = "SELECT id FROM System WHERE key = \"firstRun\"";
                    string updateSystemIdValue = (string)QueryScalar(Database, updateSystemIdQuery);
                    Dictionary<string, string> opts = new Dictionary<string, string>();
                    opts.Add("key", "firstRun");
                    opts.Add("value", "0");
                    Database.Update("System", opts, String.Format("id = {0}", updateSystemIdValue));
                }
            }
            catch
            {
                // The handler delegate is created on first need and reused afterwards.
                if (ErrorHandler == null)
                {
                    ErrorHandler = new UiAction(ShowConfigUpdateError);
                }

                Dispatcher.Invoke(ErrorHandler);
            }

            // Created here, before the settings and update steps that follow.
            Watcher = new LicenseValidator();

            // A value other than "1", or none, leaves rememberOptions as it was; this code only
            // ever sets it to true.
            string rememberOptionsValue = (string)QueryScalar(Database, "SELECT value FROM General WHERE key = \"rememberOptions\"");

            if (rememberOptionsValue == "1")
            {
                rememberOptions = true;
            }

            // The time box and the process list are filled before the remembered options are
            // applied, so a remembered time and process are what the page shows.
            Dispatcher.Invoke(new UiAction(SetTimeText));
            Dispatcher.Invoke(new UiAction(PopulateProcessList));
            // Runs after the two steps above so stored values can overwrite the defaults they put
            // on the page.
            Dispatcher.Invoke(new UiAction(LoadSettingsFromDatabase));

            ////////////////////////////////////////////////////////////////////////////////
            // PRIVACY

            string privacyQuery = "SELECT value FROM Privacy WHERE key = \"lockPassword\"";
            // Kept in the shared state so ApplyLockPassword can use it on the UI thread.
            state.lockPasswordVal = (string)QueryScalar(Database, privacyQuery);

            privacyQuery = "SELECT value FROM Privacy WHERE key = \"usePassword\"";
            string usePasswordValue = (string)QueryScalar(Database, privacyQuery);

            if (usePasswordValue == "1")
            {
                usePassword = true;
            }

            // Runs after usePassword has been set from the database.
            Dispatcher.Invoke(new UiAction(state.ApplyLockPassword));

            ////////////////////////////////////////////////////////////////////////////////
            // UPDATES

            // appVersionInfo, which CheckForUpdates reads, is set before the worker can start.
            state.updaterVersion = null;
            Dispatcher.Invoke(new UiAction(state.ShowVersions));

            UpdateWorker = new BackgroundWorker();
            UpdateWorker.DoWork += CheckForUpdates;
            // Completion is handled by OnUpdateWorkerCompleted, which runs whether or not a check
            // was started later.
            UpdateWorker.RunWorkerCompleted += OnUpdateWorkerCompleted;
            UpdateWorker.WorkerSupportsCancellation = true;

            // The update check starts only when checkForUpdates is already set. The worker is still
            // created and wired either way.
            if (checkForUpdates)
            {
                UpdateWorker.RunWorkerAsync();
            }

            ////////////////////////////////////////////////////////////////////////////////
            // NETWORK ADAPTERS

            TrafficMonitor = new NetworkTrafficMonitor();
            // ReadMonitors returns an object that is cast to the adapter array used by the loop
            // and the adapter list below.
            NetworkAdapters = (PerformanceCounters.CounterTracker[])ReadMonitors(TrafficMonitor);

            // With no adapters the method returns here. The tray icon, the second timer worker
            // and the processor details are then never set up.
            if (NetworkAdapters.Length == 0)
            {
                Dispatcher.Invoke(new UiAction(DisableAdapterList));
                ShowMessageBox(GetResourceString(GetLangResourceManager(), "codeNoNetworkAdapters"), GetResourceString(GetLangResourceManager(), "detailError"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The counter is a one-element array inside the shared state so the UI-thread action
            // can advance it. The loop ends only once state.adapterIndex[0] reaches the adapter
            // count, so each invocation has to move it forward.
            state.adapterIndex = new int[1];
            // One delegate is built and invoked once per pass of the loop.
            UiAction adapterAction = new UiAction(state.AddNextAdapter);

            while (state.adapterIndex[0] < NetworkAdapters.Length)
            {
                Dispatcher.Invoke(adapterAction);
            }

            // Contextmenu
            ContextMenu iconContextMenu = new ContextMenu();
            // Restore is given index 0 and Exit index 1, which fixes their order in the tray menu.
            MenuItem iconContextMenuItem0 = new MenuItem();
            MenuItem iconContextMenuItem1 = new MenuItem();
            iconContextMenu.MenuItems.AddRange(new MenuItem[] { iconContextMenuItem0, iconContextMenuItem1 });

            iconContextMenuItem0.Index = 0;
            iconContextMenuItem0.Text = GetResourceString(GetLangResourceManager(), "codeRestore");
            iconContextMenuItem1.Index = 1;
            iconContextMenuItem1.Text = GetResourceString(GetLangResourceManager(), "codeExit");

            iconContextMenuItem0.Click += OnTrayRestoreClick;
            iconContextMenuItem1.Click += OnTrayExitClick;

            // Status icon
            trayIcon = new NotifyIcon { Text = "Shutdown Timer" };

            try
            {
                // The icon is read from the application's embedded resources by a path relative to
                // the application.
                StreamResourceInfo iconResource = Application.GetResourceStream(new Uri("Resources\\White\\Power.ico", UriKind.Relative));

                if (iconResource != null)
                {
                    // If the resource is not found the icon is simply left unset. Only an
                    // exception reports an error, requests application shutdown on the UI thread
                    // and ends the start-up.
                    trayIcon.Icon = new System.Drawing.Icon(iconResource.Stream);
                }
            }
            catch (Exception)
            {
                ShowMessageBox(GetResourceString(GetLangResourceManager(), "codeAppIconError"), GetResourceString(GetLangResourceManager(), "detailError"), MessageBoxButton.OK, MessageBoxImage.Error);
                // Shutdown is requested through the UI thread's dispatcher, and this method then
                // returns, skipping the steps below.
                Dispatcher.Invoke(new UiAction(Application.Current.Shutdown));
                return;
            }

            // The tray icon starts hidden.
            trayIcon.Visible = false;
            trayIcon.ContextMenu = iconContextMenu;

            // The click handler is attached through a helper instead of directly on the icon.
            AddNotifyIconDoubleClickHandler(trayIcon, new MouseEventHandler(OnTrayIconMouseClick));

            // Timer worker
            AdapterWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            // Like TaskWorker, only created and wired here.
            AdapterWorker.DoWork += OnAdapterDoWork;

            // This step runs only when autoActivate is set and autoProfile holds a value.
            if (autoActivate && !String.IsNullOrEmpty(autoProfile))
            {
                // Runs the saved profile's task on the UI thread once start-up has loaded
                // everything it needs.
                Dispatcher.Invoke(new UiAction(LoadAndRunTask));
            }

            ////////////////////////////////////////////////////////////////////////////////
            // PROCESSOR

            try
            {
                // An exception in any of these reads is swallowed and leaves the later fields
                // unset, yet ShowCpuInfo below still runs with whatever was read.
                CpuName = (string)ReadCpuName();
                CpuSpeedMhz = ReadCpuClockSpeed();
                CpuArchBits = ReadCpuDataWidth();
                CpuLogicalProcessorCount = ReadLogicalProcessorCount();
                CpuCoreCount = ReadCpuCoreCount();
            }
            catch (Exception)
            {
            }

            Dispatcher.Invoke(new UiAction(ShowCpuInfo));
        }
    }
}
