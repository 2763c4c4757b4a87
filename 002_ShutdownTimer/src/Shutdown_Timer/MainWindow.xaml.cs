using Interop;

namespace Shutdown_Timer
{
    using System;
    using System.Management;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Threading;
    using System.Text;
    using Microsoft.Win32;
    using Microsoft.Windows.Controls;
    using System.IO;
    using System.ComponentModel;
    using System.Windows.Shapes;
    using System.Collections.ObjectModel;
    using System.Windows.Controls.Primitives;

    using LicenseValidation;
    using Shutdown_Timer.Modules;

    using System.Data;
    using System.Data.SQLite;
    using Configuration;

    /// <summary>
    /// Contains all windows logics and complete shutdown logic (all interface included)
    /// </summary>

    public partial class MainWindow : System.Windows.Window, IDataReceiver
    {
        #region Properties and builder

        /// <summary>
        ///  With tasks collection all added tasks will be placed here, but everytime user opens application, the list is empty.
        /// </summary>

        public ObservableCollection<Task> TasksCollection
        {
            get { return tasks; }
        }

        /// <summary>
        /// Class modules for idle, cpu, memory and temperature monitoring.
        /// </summary>

        private CPUUsage cpuUsageMonitor;
        private MemUsage memUsageMonitor;
        private CPUTemp cpuTempMonitor;
        private Idle idleMonitor;

        /// <summary>
        /// The collection is created empty on every start and is exposed read-only through
        /// TasksCollection, so the same instance stays bound for the window's lifetime.
        /// </summary>
        private readonly ObservableCollection<Task> tasks = new ObservableCollection<Task>();

        /// <summary>
        /// Main builder and current shutdown timer variables.
        /// </summary>

        private float cpuLoadPercent;
        private float availableRam;
        private int idleTime;
        private bool settingsShown;
        private bool isTaskBoxOpen;

        private System.Windows.Forms.NotifyIcon trayIcon;

        internal bool forceClose = true;
        internal bool rememberOptions;
        internal bool minimiseToTray;
        internal bool minimiseEnableAct;
        internal bool alertWhenTimeNear;
        internal bool checkForUpdates = true;
        private bool isManualUpdateCheck;
        internal bool usePassword;
        internal bool autoActivate;
        internal bool minimiseOnClose;

        internal string colourScheme;
        internal string CurrentTheme;
        internal string autoProfile;

        private Style currentStyle;

        private string CpuName;
        private int CpuSpeedMhz;
        private int CpuArchBits;
        private int CpuLogicalProcessorCount;
        private int CpuCoreCount;
        private double downloadSpeed;
        private double uploadSpeed;
        /// <summary>
        /// 32 in a 32-bit process and 64 in a 64-bit one, since IntPtr.Size is 4 or 8. This
        /// reflects the process, not the operating system.
        /// </summary>
        private readonly int architectureBits = IntPtr.Size * 8;
        private string currentFileName = "";

        internal SqliteDatabase Database;
        private BackgroundWorker TimerWorker;
        /// <summary>
        /// Installed-mode location of the configuration database, under the roaming ApplicationData
        /// folder.
        /// </summary>
        internal string ConfigDbPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Galnelia Systems\\Shutdown Timer\\config.db";
        /// <summary>
        /// The license file sits in the same folder as the configuration database.
        /// </summary>
        public string LicensePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Galnelia Systems\\Shutdown Timer\\ShutdownTimer.license";
        internal LicenseValidator Watcher;
        private FileVersionInfo appVersionInfo;
        private string updaterVersionText;
        private readonly BackgroundWorker initWorker;
        private BackgroundWorker AdapterWorker;
        private BackgroundWorker UpdateWorker;
        private BackgroundWorker TaskWorker;
        private PerformanceCounters.CounterTracker[] NetworkAdapters;
        private NetworkTrafficMonitor TrafficMonitor;
        private readonly Settings appSettings;
        private readonly License license;
        private float cpuTemperature;

        #endregion
        #region Subject: App closing, startup & Database

        #region App closing & startup

        public MainWindow()
        {
            // Setup runs unless a file named "portable" sits next to the executable; the later
            // portable check looks in the same folder.
            if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\portable"))
            {
                ExecuteInternalSetup();
            }

            try
            {
                // A failure here is shown to the user and the app quits. Every named element used
                // below (TabCPU and the rest) depends on this call having loaded them.
                InitializeComponent();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Information);
                System.Windows.Application.Current.Shutdown(Environment.ExitCode);
                return;
            }

            // Portable mode keeps config.ini and config.db beside the executable. Installed mode
            // keeps them under the roaming ApplicationData folder. In both cases, finding
            // config.ini without config.db means the old configuration format, and the app points
            // the user to the download page and quits.
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\portable"))
            {
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\config.ini") && !File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\config.db"))
                {
                    System.Windows.MessageBox.Show("The main Shutdown Timer system has been changed, please reinstall Shutdown Timer to get the updated version.", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                    System.Diagnostics.Process.Start("http://www.vendor.example/software/shutdown-timer");
                    // Application.Shutdown only queues the shutdown, so the constructor returns
                    // before it creates the database or starts the init worker.
                    System.Windows.Application.Current.Shutdown(Environment.ExitCode);
                    return;
                }
            }
            else if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Galnelia Systems\\Shutdown Timer\\config.ini")
                && !File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Galnelia Systems\\Shutdown Timer\\config.db"))
            {
                System.Windows.MessageBox.Show("The main Shutdown Timer system has been changed, please reinstall Shutdown Timer to get the updated version.", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                System.Diagnostics.Process.Start("http://www.vendor.example/software/shutdown-timer");
                System.Windows.Application.Current.Shutdown(Environment.ExitCode);
                return;
            }

            // The window starts hidden. The start-up's lock step (StartupState.ApplyLockPassword)
            // shows it.
            Hide();

            // License and Settings are readonly, so they can only be assigned here. If either
            // constructor throws, the message is shown and the field stays null for the rest of
            // the window's life.
            try
            {
                license = new License { MainWindow = this };
                appSettings = new Settings { RefToMain = this };
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            // The database object is created on every start, whether or not the license or
            // settings creation above succeeded.
            Database = new SqliteDatabase();

            //Hide the tab headers of the CPU page.
            Style tabItemStyle = new Style();
            tabItemStyle.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Collapsed));
            TabCPU.ItemContainerStyle = tabItemStyle;

            // The language resources are registered before the init worker starts, so text lookups
            // made during startup can already resolve.
            RegisterResourceManager("LangResources", GetLangResourceManager(), true);

            // InitializeStartup runs on a thread-pool thread. Any UI access it makes must go
            // through the dispatcher.
            initWorker = new BackgroundWorker();
            initWorker.DoWork += InitializeStartup;
            initWorker.RunWorkerCompleted += OnInitWorkerCompleted;
            initWorker.WorkerSupportsCancellation = true;
            // The worker is started before the four monitors below are created. InitializeStartup
            // can therefore run while cpuTempMonitor, cpuUsageMonitor, idleMonitor and
            // memUsageMonitor are still null.
            initWorker.RunWorkerAsync();

            // Each monitor receives this window so it can report back to it.
            cpuTempMonitor = new CPUTemp(this);
            cpuUsageMonitor = new CPUUsage(this);
            idleMonitor = new Idle(this);
            memUsageMonitor = new MemUsage(this);
        }

        /// <summary>
        /// If the ClassesRoot entry for the executable carries an IsHostApp value, this deletes it,
        /// tells the user, starts a new copy and asks the current one to quit. If there is no key
        /// or no value, nothing happens.
        /// </summary>
        private static void RemoveHostAppKey()
        {
            // Opening the key writable can fail without administrator rights. That call sits
            // outside the try block, so its exception reaches the caller.
            RegistryKey key = Registry.ClassesRoot.OpenSubKey("Applications\\Shutdown Timer.exe", true);

            try
            {
                if (key != null && key.GetValue("IsHostApp") != null)
                {
                    try
                    {
                        key.DeleteValue("IsHostApp");
                    }
                    catch { }

                    finally
                    {
                        System.Windows.MessageBox.Show(GetLangResourceManager().GetString("codePinFixMsgBox"), "", MessageBoxButton.OK, MessageBoxImage.Information);
                        // The restart names the executable's own path, whatever the working directory.
                        System.Diagnostics.Process.Start(System.Windows.Forms.Application.ExecutablePath);
                        System.Windows.Application.Current.Shutdown();
                    }
                }
            }
            catch { }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Installed mode keeps config.db under ApplicationData: makes the folder and copies the
        /// config.db shipped beside the executable into it when either is missing.
        /// </summary>
        private static void ExecuteInternalSetup()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Galnelia Systems\\Shutdown Timer";
            Directory.CreateDirectory(folder);
            if (!File.Exists(folder + "\\config.db"))
            {
                File.Copy(AppDomain.CurrentDomain.BaseDirectory + "config.db", folder + "\\config.db");
            }
        }

        /// <summary>
        /// This runs on the UI thread once InitializeStartup returns or throws. The worker is not
        /// reused after this.
        /// </summary>
        private void OnInitWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //Stop and dispose the startup worker.
            initWorker.CancelAsync();
            // CancelAsync has no effect here, because the work has already finished.
            initWorker.Dispose();
        }

        #endregion
        #endregion
    }
}
