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
        private bool isShuttingDown;
        private bool isTaskAdded;

        private System.Windows.Forms.NotifyIcon trayIcon;

        internal bool isStartupComplete = true;
        internal bool IsRefreshing;
        internal bool isAutoStart;
        internal bool isPortableMode;
        internal bool isFeedbackOpen;
        internal bool IsUpdating = true;
        private bool isTaskRunning;
        internal bool IsInitialized;
        internal bool IsPasswordRequired;
        internal bool isUpdateChecking;

        internal string updateVersion;
        internal string CurrentTheme;
        internal string OptionsText;

        private Style currentStyle;

        private string CpuHeaderText;
        private int CpuSpeedMhz;
        private int CpuArchBits;
        private int DelaySeconds;
        private int DelayMode;
        private double cpuTempThreshold;
        private double tempValue;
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
        private LicenseValidator Watcher;
        private FileVersionInfo appVersionInfo;
        private string updaterVersionText;
        private readonly BackgroundWorker initWorker;
        private BackgroundWorker TimerWorker2;
        private BackgroundWorker UpdateWorker;
        private BackgroundWorker FirstRunWorker;
        private PerformanceCounters.CounterTracker[] NetworkAdapters;
        private NetworkTrafficMonitor AdapterSearcher;
        private readonly Settings appSettings;
        private readonly License license;
        private float cpuTemperature;

        #endregion
        #region Layout elements

        internal MainWindow Window;
        internal Grid LayoutRoot;
        internal GradientStop GradientStart;
        internal GradientStop GradientEnd;
        internal VisualStateGroup Home_Transitions;
        internal VisualState Time1;
        internal VisualState Basic_State;
        internal VisualState Network1;
        internal VisualState Process1;
        internal VisualState CPU1;
        internal VisualState System1;
        internal VisualState WakeUp1;
        internal VisualStateGroup Update_States;
        internal VisualState NewUpdate;
        internal VisualState Close_Update1;
        internal VisualStateGroup Page_States;
        internal VisualState TimeInMove;
        internal VisualState BackHome;
        internal VisualState CPUInMove;
        internal VisualState NetworkMoveIn;
        internal VisualState ProcessMoveIn;
        internal VisualState FeedbackMoveIn;
        internal VisualState TimerMoveIn;
        internal VisualState TimerMoveOut;
        internal VisualState PartnersMoveIn;
        internal VisualState AboutMoveIn;
        internal VisualState WebPageMoveIn;
        internal VisualState OpenFileMoveIn;
        internal VisualState IdleMoveIn;
        internal VisualState WakeUpMoveIn;
        internal VisualStateGroup Time_Options_States;
        internal VisualState TimeNow;
        internal VisualState Blank;
        internal VisualState DateNow;
        internal VisualStateGroup TaskGroup;
        internal VisualState TaskBoxOpen;
        internal VisualState TaskBoxClose;
        internal VisualStateGroup ButtonColorStates;
        internal VisualState CPUInfoButtonNormal;
        internal VisualState CPUInfoButtonHover;
        internal VisualState CPUUsageButtonNormal;
        internal VisualState CPUUsageButtonHover;
        internal VisualState CPUTButtonNormal;
        internal VisualState CPUTButtonHover;
        internal VisualState MemButtonNormal;
        internal VisualState MemButtonHover;
        internal Grid Top_Header;
        internal Rectangle colorDefault;
        internal Rectangle colorAlternate;
        internal Menu menu;
        internal MenuItem menuExitApp;
        internal MenuItem menuHelpTopics;
        internal MenuItem menuCheckForUpdates;
        internal MenuItem menuLicenseManager;
        internal MenuItem menuItemExtra;
        internal Grid Options;
        internal Grid Time;
        internal Grid Network;
        internal Grid Process;
        internal Grid CPU;
        internal Grid SystemIdle;
        internal Grid WakeUpTimer;
        internal Grid Update1;
        internal Grid Update;
        internal Grid Close_Update;
        internal Image NotificationIcon;
        internal Grid UpdateInf;
        internal Rectangle rectangle;
        internal Grid UpdateInst;
        internal Rectangle rectangle1;
        internal Label labelFooterStatus;
        internal Image itemSettings;
        internal Image iconFeedback;
        internal Label labelBottomIconStatus;
        internal Grid TasksButton;
        internal Rectangle rectangle3;
        internal Rectangle rectangle2;
        internal Grid CPUGrid;
        internal Grid ButtonCPUInfo;
        internal Rectangle rectangle4;
        internal Grid ButtonCPUU;
        internal Rectangle CPUURec;
        internal Grid ButtonCPUT;
        internal Rectangle CPUTRec;
        internal Grid ButtonMem;
        internal Rectangle MemRec;
        internal TabControl TabCPU;
        internal Label labelCPUHeaderInfo;
        internal Label lblCPUArch;
        internal Label lblCPUSpeed;
        internal Label lblCPUCores;
        internal Grid ButtonCPUInfoRefresh;
        internal Rectangle rectangle5;
        internal Label labelRefreshCaption;
        internal Grid RefreshSymbol;
        internal Label labelCPUU;
        internal ComboBox comboCPUUCondition;
        internal TextBox textCPUUValue;
        internal Button btnCPUUsageAddTask;
        internal TextBox textCPUUMinutes;
        internal Label labelCPUT;
        internal ComboBox comboCPUTCondition;
        internal Button btnCPUTempAddTask;
        internal TextBox txtCPUTMinutes;
        internal ComboBox textCPUTValue;
        internal TextBox txtCPUTempValue;
        internal TextBlock labelTempType;
        internal Label lblWhatIsTJMax;
        internal Label labelMem;
        internal ComboBox comboMemCondition;
        internal TextBox textMemValue;
        internal TextBox textMemMinutes;
        internal Button btnMemAddTask;
        internal Grid NetworkGrid;
        internal ComboBox comboNetworkCondition;
        internal TextBox textNetworkValue;
        internal ComboBox comboNetworkChoice;
        internal Label labelUploadSpeed;
        internal Label labelDownloadSpeed;
        internal ComboBox comboAdapters;
        internal Button btnNetworkAddTask;
        internal TextBox textNetworkMinutes;
        internal Grid ProcessGrid;
        internal ComboBox comboProcessCondition;
        internal Label labelRefreshProcess;
        internal ComboBox comboProcess;
        internal Button btnProcessAddTask;
        internal Label lblOtherProcess;
        internal TextBox textProcessMinutes;
        internal Grid FeedbackGrid;
        internal TextBox textFeedbackName;
        internal TextBox textFeedbackEmail;
        internal Button btnFeedbackSend;
        internal Button btnFeedbackReset;
        internal Grid closeFeedbackWin;
        internal TextBox textFeedbackFeedback;
        internal Grid ActivationBlock;
        internal ComboBox comboAction;
        internal Button btnActivate;
        internal Grid TimerGrid;
        internal Label labelCounterAction;
        internal Label lblTimerCondition;
        internal Label lblTimerConditionValue;
        internal Label lblTimerStatus;
        internal Button btnCancelTimer;
        internal Label labelIdle1;
        internal Label labelIdleCntr;
        internal Label lblTimerTask;
        internal Grid TaskLoader;
        internal Label lblTimerCounter;
        internal CheckBox checkCloseTimer;
        internal Grid Partners;
        internal Label labelGuru3D;
        internal Label labelPacificHost;
        internal Grid AboutWin;
        internal Grid closeFeedbackWin1;
        internal Label labelAboutWebsite;
        internal Label labelAppVersion;
        internal Label labelUpdaterVersion;
        internal Label tokenIconC;
        internal Grid OpenWebPageGrid;
        internal Grid closeFeedbackWin3;
        internal TextBox textWebPageData;
        internal Button btnSaveWebPage;
        internal Grid IdleGrid;
        internal TextBox textIdleTime;
        internal Label lblIdleCounter;
        internal Button btnIdleAddTask;
        internal Grid WakeUpGrid;
        internal Button btnWakeUpTimerWiki;
        internal Microsoft.Windows.Controls.DatePicker pickerWakeupDate;
        internal TextBox textWakeupTime;
        internal TextBox textWakeupProgramSelect;
        internal TextBox textWakeupProgramArgs;
        internal Button btnWakeupBrowse;
        internal CheckBox checkWakeupArgsEnable;
        internal Button btnWakeSleepActivate;
        internal Grid TimeGrid;
        internal TextBox textTimeTime;
        internal Label labelNow;
        internal Button btnTimeAddTask;
        internal TextBox textDate;
        internal Microsoft.Windows.Controls.Calendar calDate;
        internal CheckBox checkIgnoreDate;
        internal Grid TasksGrid;
        internal ListView listTasks;
        internal Button btnRemoveTask;
        internal Grid closeTasksWin;
        internal Button btnTaskUp;
        internal Button btnTaskDown;
        internal TextBox textGlobalMinutes;
        internal Expander expanderProfiles;
        internal ComboBox comboProfileList;
        internal Button btnLoadTask;
        internal Button btnSaveTask;
        internal Grid OpenFileGrid;
        internal Grid closeFeedbackWin2;
        internal Button btnSaveFile;
        internal TextBox textOpenFilePath;
        internal Button btnOpenFileBrowse;
        internal TextBox textOpenFileArgs;

        #endregion
        #region Subject: App closing, startup & Database

        #region App closing & startup

        public MainWindow()
        {
            // Setup runs unless a file named "portable" sits next to the executable. The later
            // portable check instead resolves "portable" against the current working directory, so
            // the two tests can disagree when the app is started from another folder.
            if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\portable"))
            {
                ExecuteInternalSetup();
            }

            try
            {
                // A failure here is shown to the user and construction continues. Every named
                // element used below (TabCPU and the rest) depends on this call having loaded
                // them.
                InitializeComponent();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            // Portable mode keeps config.ini and config.db beside the working directory. Installed
            // mode keeps them under the roaming ApplicationData folder. In both cases, finding
            // config.ini without config.db means the old configuration format, and the app points
            // the user to the download page and asks to quit.
            if (File.Exists("portable"))
            {
                if (File.Exists("config.ini") && !File.Exists("config.db"))
                {
                    System.Windows.MessageBox.Show("The main Shutdown Timer system has been changed, please reinstall Shutdown Timer to get the updated version.", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                    System.Diagnostics.Process.Start("http://www.vendor.example/software/shutdown-timer");
                    // Application.Shutdown only queues the shutdown. The rest of this constructor
                    // still runs after it, including creating the database and starting the init
                    // worker.
                    System.Windows.Application.Current.Shutdown(Environment.ExitCode);
                }
            }
            else if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Galnelia Systems\\Shutdown Timer\\config.ini")
                && !File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Galnelia Systems\\Shutdown Timer\\config.db"))
            {
                System.Windows.MessageBox.Show("The main Shutdown Timer system has been changed, please reinstall Shutdown Timer to get the updated version.", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                System.Diagnostics.Process.Start("http://www.vendor.example/software/shutdown-timer");
                System.Windows.Application.Current.Shutdown(Environment.ExitCode);
            }

            // The window starts hidden. It is not shown anywhere in this constructor.
            Hide();

            // License and Settings are readonly, so they can only be assigned here. If either
            // constructor throws, the message is shown and the field stays null for the rest of
            // the window's life.
            try
            {
                license = new License { MainWindow = this };
                appSettings = new Settings { MainWindow = this };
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
            initWorker.RunWorkerCompleted += OnWorkerCompleted;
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
                        // The relative name is resolved against the working directory, so the
                        // restart only finds the executable when the app was started from its own
                        // folder.
                        System.Diagnostics.Process.Start("Shutdown Timer.exe");
                        System.Windows.Application.Current.Shutdown();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// This runs on the UI thread once InitializeStartup returns or throws. The worker is not
        /// reused after this.
        /// </summary>
        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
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
