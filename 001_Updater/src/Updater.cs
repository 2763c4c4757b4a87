/*
 * Walks the user through updating another program in stages: elevation, version check,
 * requirements check, download and finish. The constructor relaunches the updater elevated unless
 * a portable flag file exists, then starts the version check, and each Continue click starts the
 * next stage. Every stage does its network or process work on a BackgroundWorker held in _worker,
 * which each stage replaces, and hands results to the controls through Dispatcher.Invoke. The
 * version check and the download fetch the same list for the process bitness: its first line is a
 * version, its other lines are file names. Any error either stage raises ends the process after a
 * warning.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Resources;
using System.Windows.Shapes;
using Microsoft.Expression.Interactivity.Core;

namespace Updater
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Version info of the program's executable, read from the working directory in the
        /// constructor; its FileVersion is the local side of the version comparison.
        /// </summary>
        private readonly FileVersionInfo _fileVersion;
        /// <summary>
        /// 32 in a 32-bit process (pointer size 4) and 64 in a 64-bit one (size 8); it picks the
        /// server folder that the list and the files come from.
        /// </summary>
        private readonly int _bits = IntPtr.Size * 8;
        private string _data = "";
        private string _fileSize = "";
        /// <summary>
        /// Each stage assigns a fresh worker here, so the field only refers to the latest stage.
        /// </summary>
        private BackgroundWorker _worker;
        /// <summary>
        /// Gives lambdas a concrete delegate type so they can be passed to Dispatcher.Invoke, which
        /// takes a Delegate.
        /// </summary>
        private delegate void UIDelegate();
        /// <summary>
        /// Filled by the download stage: index 0 holds the version and every later entry a file
        /// name relative to the working directory.
        /// </summary>
        private string[] _lines;
        private WebClient _wc;
        private long _result;
        private long _contentLength;
        private int _glb;
        /// <summary>
        /// Name of the file in flight, shown by the progress handler in the progress label.
        /// </summary>
        private string _currentFile;
        private double _progVal;

        public MainWindow()
        {
            InitializeComponent();
            // A file named portable in the working directory skips the administrator check
            // entirely.
            if (!File.Exists("portable"))
            {
                var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                bool isUserAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
                if (!isUserAdmin)
                {
                    // The elevated copy starts from scratch; this instance closes whether or not
                    // the relaunch succeeded, since the return value is ignored.
                    RunElevated(System.Windows.Forms.Application.ExecutablePath);
                    Close();
                    Application.Current.Shutdown(0);
                    // Returning here leaves _fileVersion unset and starts no version check in this
                    // instance.
                    return;
                }
            }
            // The path is relative to the working directory, which the elevated relaunch sets to
            // the updater's folder.
            _fileVersion = FileVersionInfo.GetVersionInfo("Shutdown Timer.exe");
            StartVersionCheck();
        }

        /// <summary>
        /// The runas verb asks Windows to start the executable with administrator rights and shows
        /// the UAC prompt; returns true once the start succeeds and false when it throws
        /// Win32Exception.
        /// </summary>
        private static bool RunElevated(string fileName)
        {
            var processInfo = new ProcessStartInfo();
            processInfo.Verb = "runas";
            processInfo.FileName = fileName;
            // Relative paths (the version file, the portable flag, the downloads) resolve against
            // the updater's own folder in the elevated copy too.
            processInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(fileName);
            try
            {
                Process.Start(processInfo);
                return true;
            }
            catch (Win32Exception)
            {
                //Do nothing. Probably the user canceled the UAC window
            }

            return false;
        }

        private void StartVersionCheck()
        {
            lblVersionCheck.FontWeight = FontWeights.Bold;
            _worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            // Runs off the UI thread: it waits two seconds, fetches the list and compares its
            // first line with the local file version. Both outcomes show the Continue button; only
            // its caption and the status text differ.
            _worker.DoWork += (s, e) =>
                {
                    Thread.Sleep(2000);
                    string url = "";
                    switch (_bits)
                    {
                        case 32:
                            url = @"http://updates.example/30Updater/config.txt";
                            break;
                        case 64:
                            url = @"http://updates.example/30Updater64/config.txt";
                            break;
                    }
                    var wc = new WebClient();
                    string output = wc.DownloadString(url);
                    string[] lines = Regex.Split(output, "\n");
                    var serverVersion = new Version(lines[0]);
                    var clientVersion = new Version(_fileVersion.FileVersion);

                    if (serverVersion > clientVersion)
                        Dispatcher.Invoke(new UIDelegate(() =>
                        {
                            lblVersionCheckStatus.Text = @"Version " + serverVersion + @" is available to update to.";
                            btnVersionContinue.Visibility = Visibility.Visible;
                        }));
                    else
                    {
                        Dispatcher.Invoke(new UIDelegate(() =>
                        {
                            lblVersionCheckStatus.Text = @"You already have the latest version installed.";
                            btnVersionContinue.Content = @"Ignore & Continue";
                            btnVersionContinue.Visibility = Visibility.Visible;
                        }));
                    }
                };
            // An exception in DoWork, such as no connection or an unparsable version, arrives here
            // as e.Error and ends the updater.
            _worker.RunWorkerCompleted += OnWorkerFailed;
            _worker.RunWorkerAsync();
        }

        /// <summary>
        /// Shows the requirements panel and checks two things on a worker. The program must not be
        /// running, and it is killed if the user agrees. The drive holding the updater must have
        /// more than 10 MB free. Only a pass reveals the Continue button.
        /// </summary>
        private void StartRequirementsCheck()
        {
            ExtendedVisualStateManager.GoToElementState(LayoutRoot, "RequirementsShow", true);
            _worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            _worker.DoWork += (s, e) =>
            {
                Thread.Sleep(1000);
                // The first character of the full path, the drive letter, names the drive whose
                // free space is tested.
                DriveInfo info = new DriveInfo(System.IO.Path.GetFullPath("Updater.exe")[0].ToString());

                if (IsProcessOpen("Shutdown Timer"))
                {
                    // The prompt, the kill and the wait for exit all run on the UI thread inside
                    // this call, so the window stays unresponsive until the process has exited.
                    Dispatcher.Invoke(new UIDelegate(() =>
                    {
                        if (MessageBox.Show("Shutdown Timer is running.\nIn order to update Shutdown Timer you will need to close the process.\nWould you like to do this now? If not the Updater will close.", "",
                        MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {

                            if (FindAndKillProcess("Shutdown Timer"))
                            {
                                // Integer division floors to whole megabytes: 10,485,760 bytes
                                // gives exactly 10 and fails, while 11,534,336 gives 11 and
                                // passes.
                                if ((info.AvailableFreeSpace / 1024 / 1024) > 10)
                                {
                                    Dispatcher.Invoke(new UIDelegate(() =>
                                    {
                                        lblRequirementsStatus.Text = "All requirements have been passed.";
                                        btnRequirementsContinue.Visibility = Visibility.Visible;
                                    }));
                                }
                                else
                                {
                                    Dispatcher.Invoke(new UIDelegate(() =>
                                    {
                                        lblRequirementsStatus.Text =
                                            "You do not have the requirements to continue. Please contact Northwind Software";
                                    }));
                                }
                            }
                            else
                            {
                                MessageBox.Show(
                                    "Shutdown Timer could not be closed. There may be a problem closing the process.");
                            }
                        }
                        else
                        {
                            Dispatcher.Invoke(new UIDelegate(() =>
                            {
                                lblRequirementsStatus.Text =
                                    "You do not have the requirements to continue. Please contact Northwind Software";
                            }));
                        }
               
                    }));

                }
                else
                {
                    if ((info.AvailableFreeSpace / 1024 / 1024) > 10)
                    {
                        Dispatcher.Invoke(new UIDelegate(() =>
                        {
                            lblRequirementsStatus.Text = "All requirements have been passed.";
                            btnRequirementsContinue.Visibility = Visibility.Visible;
                        }));
                    }
                    else
                    {
                        Dispatcher.Invoke(new UIDelegate(() =>
                            {
                                lblRequirementsStatus.Text =
                                    "You do not have the requirements to continue. Please contact Northwind Software";
                            }));
                    }
                }
            };
            _worker.RunWorkerAsync();
        }

        /// <summary>
        /// Kills every process whose name begins with the given text and returns true if at least
        /// one matched. With no match nothing is killed and false comes back, which the caller
        /// reports as a failure to close.
        /// </summary>
        public bool FindAndKillProcess(string name)
        {
            bool killed = false;
            foreach (Process clsProcess in Process.GetProcesses())
            {
                if (clsProcess.ProcessName.StartsWith(name))
                {
                    // Each instance is waited for, so its files are free before the download.
                    clsProcess.Kill();
                    clsProcess.WaitForExit();
                    killed = true;
                }
            }
            return killed;
        }

        /// <summary>
        /// True when any running process name contains the text at any position.
        /// </summary>
        private static bool IsProcessOpen(string name)
        {
            return Process.GetProcesses().Any(clsProcess => clsProcess.ProcessName.Contains(name));
        }

        /// <summary>
        /// The first Continue moves the bold highlight to the requirements step and starts it.
        /// </summary>
        private void BtnVersionContinueClick(object sender, RoutedEventArgs e)
        {
            lblVersionCheck.FontWeight = FontWeights.Normal;
            lblRequirements.FontWeight = FontWeights.Bold;
            StartRequirementsCheck();
        }

        /// <summary>
        /// The second Continue highlights the download step and starts it.
        /// </summary>
        private void BtnRequirementsContinueClick(object sender, RoutedEventArgs e)
        {
            lblRequirements.FontWeight = FontWeights.Normal;
            lblDownload.FontWeight = FontWeights.Bold;
            StartDownload();
        }

        /// <summary>
        /// Fetches the list again and checks every file name. It then downloads the files one at a
        /// time into the working directory under their listed names and finally switches to the
        /// finished panel.
        /// </summary>
        private void StartDownload()
        {
            ExtendedVisualStateManager.GoToElementState(LayoutRoot, "DownloadShow", true);
            _worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            _worker.DoWork += (s, e) =>
                {
                    try
                    {
                        string url = "";
                        switch (_bits)
                        {
                            case 32:
                                url = @"http://updates.example/30Updater/config.txt";
                                break;
                            case 64:
                                url = @"http://updates.example/30Updater64/config.txt";
                                break;
                        }
                        var wc = new WebClient();
                        _data = wc.DownloadString(url);
                        // A final line end or CR-LF line ends give no empty or CR-ended names.
                        _lines = Regex.Split(_data.Trim(), "\r?\n");
                    }
                    catch (Exception)
                    {
                        // Environment.Exit ends the process, so a failed list fetch never reaches
                        // the code below.
                        Dispatcher.Invoke(new UIDelegate(ExitOnServerProblem));
                    }
                    // Each listed name is written relative to the update folder, so a name that
                    // leads out of it stops the update before any file is written.
                    string folder = System.IO.Path.GetFullPath(".\\");
                    // Example: with folder C:\App\, the name lib\a.dll resolves to
                    // C:\App\lib\a.dll and passes, while ..\a.dll resolves to C:\a.dll and fails.
                    // The version line is skipped.
                    if (_lines.Skip(1).Any(name => !System.IO.Path.GetFullPath(name).StartsWith(folder, StringComparison.OrdinalIgnoreCase)))
                    {
                        // Thrown on the worker, it reaches OnWorkerFailed as e.Error.
                        throw new IOException("The update list names a file outside the update folder.");
                    }
                    var client = new WebClient();
                    // Starts unsignalled. The completion handler sets it once per file and the
                    // wait below resets it, so each download pairs with exactly one wait.
                    var downloaded = new AutoResetEvent(false);
                    Exception downloadError = null;

                    client.DownloadProgressChanged += ClientDownloadProgressChanged;
                    client.DownloadFileCompleted += (sender, args) =>
                        {
                            // The error is stored before signalling so the worker sees the error
                            // of the file it waited for.
                            downloadError = args.Error;
                            downloaded.Set();
                        };

                    int i = 1;
                    while (i < _lines.Length)
                    {
                        switch (_bits)
                        {
                            case 32:
                                // The previous file has completed before the loop returns here, so
                                // the client is idle; the check keeps a second request off a
                                // client that is still busy.
                                if (!client.IsBusy)
                                {
                                    _currentFile = _lines[i];
                                    // The server address is this bitness's folder plus the listed
                                    // name, and the local target is the same name relative to the
                                    // working directory.
                                    client.DownloadFileAsync(new Uri(@"http://www.updates.example/30Updater/" + _lines[i]),
                                                             _lines[i]);
                                }
                                break;
                            case 64:
                                if (!client.IsBusy)
                                {
                                    _currentFile = _lines[i];
                                    client.DownloadFileAsync(new Uri(@"http://www.updates.example/30Updater64/" + _lines[i]),
                                                             _lines[i]);
                                }
                                break;
                        }
                        // The next file starts once this one has completed: progress reports can come
                        // late, twice at 100, or never reach 100 when the server sends no length.
                        downloaded.WaitOne();
                        if (downloadError != null)
                        {
                            // Rethrowing on the worker hands the error to OnWorkerFailed, which
                            // stops the whole update and leaves the later files unfetched.
                            throw downloadError;
                        }
                        i++;
                        // The bar returns to zero before the next file starts reporting.
                        _progVal = 0;
                        Dispatcher.Invoke(new UIDelegate(() => progressDownload.Value = 0));
                    }
                    client.DownloadProgressChanged -= ClientDownloadProgressChanged;
                    if (Math.Abs(_progVal - 0) < Double.Epsilon)
                    {
                        // Example: a list with a version and three names has length 4; i runs from
                        // 1 to 3 and ends at 4, equal to the length, so the finished panel appears
                        // after a one-second pause.
                        if (_lines.Length == i)
                        {
                            Dispatcher.Invoke(new UIDelegate(() => lblProgressVal.Text = @"Please Wait..."));

                            Thread.Sleep(1000);
                            Dispatcher.Invoke(new UIDelegate(() => 
                                                  {
                                                      lblDownload.FontWeight = FontWeights.Normal;
                                                      lblFinished.FontWeight = FontWeights.Bold;
                                                      ExtendedVisualStateManager.GoToElementState(LayoutRoot, "FinishedShow", true);
                                                  }));
                        }
                    }
                    
            };
            _worker.RunWorkerCompleted += OnWorkerFailed;
            _worker.RunWorkerAsync();
        }

        // A version check or download that fails tells the user, as a failed update list does.
        private void OnWorkerFailed(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ExitOnServerProblem();
            }
        }

        /// <summary>
        /// Shows the warning, then Environment.Exit ends the process at once with code 0, without
        /// the normal WPF shutdown.
        /// </summary>
        private static void ExitOnServerProblem()
        {
            MessageBox.Show(
                @"There seems to be a problem connecting to the update server, please try again later or contact Northwind Software",
                "", MessageBoxButton.OK, MessageBoxImage.Warning);
            Environment.Exit(0);
        }

        /// <summary>
        /// WebClient raises this while each file arrives. The percentage fills the bar, and the
        /// label shows the current name with the received and total sizes.
        /// </summary>
        private void ClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Dispatcher.Invoke(new UIDelegate(() => progressDownload.Value = e.ProgressPercentage));
            Dispatcher.Invoke(new UIDelegate(() => lblProgressVal.Text = _currentFile + @": " + ToFileSize(e.BytesReceived) + @"/" + ToFileSize(e.TotalBytesToReceive)));
        }

        /// <summary>
        /// Picks the largest unit the value reaches and rounds to two decimals: 1536 gives 1.5 KB,
        /// 5,242,880 gives 5 MB and 500 gives 500 Bytes. A negative value, such as the -1 total
        /// WebClient reports when the length is unknown, falls through to Bytes.
        /// </summary>
        public static string ToFileSize(long source)
        {
            double bytes = Convert.ToDouble(source);
            if (bytes >= Math.Pow(1024, 3))
                return Math.Round(bytes / Math.Pow(1024, 3), 2) + @" GB";
            if (bytes >= Math.Pow(1024, 2))
                return Math.Round(bytes / Math.Pow(1024, 2), 2) + @" MB";
            if (bytes >= 1024)
                return Math.Round(bytes / 1024, 2) + @" KB";
            return bytes + @" Bytes";
        }

        /// <summary>
        /// Starts the updated program from the working directory, then closes the updater.
        /// </summary>
        private void btnStartShutdownTimer_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("Shutdown Timer.exe");
            Application.Current.Shutdown(0);
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Closes the updater without starting the program.
            Application.Current.Shutdown(0);
        }
    }

    public partial class App : Application
    {
    }
}
