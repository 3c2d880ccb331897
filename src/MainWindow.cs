/*
 * Drives a staged connection test in a WPF window: a pre-test of the machine and network, a speed
 * test against a chosen server, a verification pass, and a completed view, each shown by moving
 * LayoutRoot to a named visual state. Each stage control raises a completion event, and the window
 * answers it by starting the next BackgroundWorker. The error and restart events of the controls
 * all lead back to StartPreTest. The workers share the Result JSON object, which gathers start
 * readings, the chosen host and speeds, and end readings; it is sent only when the verification
 * finds no failed checks. failedChecks holds the messages of the current run and is cleared by
 * StartPreTest and at the start of verification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json.Linq;

namespace Galrotro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Server list returned by ApiHelper.GetServers and parsed as a JSON array; it is cleared
        /// at the start of each pre-test run.
        /// </summary>
        private JArray Servers;
        /// <summary>
        /// Server picked by the pre-test: the lowest-ping entry that passes the bandwidth check,
        /// carrying an added Ping value. The speed test and the verification read its domain,
        /// scheme and folder paths.
        /// </summary>
        private JToken BestServer;
        /// <summary>
        /// Report built up across the pre-test, speed test and verification workers and sent by the
        /// verification when it finds no failures; each pre-test run creates a new object.
        /// </summary>
        private JObject Result;
        /// <summary>
        /// Combo-box index of the saved language: 1 for "el", 0 otherwise. A selection that differs
        /// from it triggers a restart.
        /// </summary>
        private int LangIndex = 0;

        /// <summary>
        /// Each stage runs on its own worker, and all three are set up to report progress and
        /// accept cancellation requests.
        /// </summary>
        private readonly BackgroundWorker bgPreTestWorker = new BackgroundWorker();
        private readonly BackgroundWorker bgInternetSpeedWorker = new BackgroundWorker();
        private readonly BackgroundWorker bgTestVerificationWorker = new BackgroundWorker();
        /// <summary>
        /// Localized failure messages of the current run. Because this is a set, a message added
        /// twice, such as two processes with the same name, appears once.
        /// </summary>
        private HashSet<string> failedChecks = new HashSet<string>();

        public MainWindow()
        {
            // Language and UI culture are set before InitializeComponent, so resources resolved
            // while the XAML loads use the saved language.
            App.Language = Properties.Settings.Default.UserLang;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Properties.Settings.Default.UserLang);

            InitializeComponent();

            // The chain runs start → pre-test → speed gauge → verification → completed, and the
            // restart on the completed view goes back to the pre-test.
            startTestControl.StartTestHandler += StartTestControl_Completed;
            preTestControl.PreTestHandler += PreTestControl_Completed;
            speedMeterControl.SpeedGaugeHandler += SpeedMeterControl_Completed;
            testVerificationControl.TestVerificationHandler += TestVerificationControl_Completed;
            completedControl.RestartTestHandler += CompletedControl_Completed;

            // Both error views lead back to a fresh pre-test.
            preTestControl.PreTestErrorHandler += PreTestControl_ErrorHandlerCompleted;
            testVerificationControl.TestVerificationErrorHandler += TestVerificationControl_ErrorHandlerCompleted;

            Loaded += MainWindow_Loaded;

            LangIndex = Properties.Settings.Default.UserLang == "el" ? 1 : 0;
            // The saved index is set before SelectionChanged is attached, so this first assignment
            // does not run the handler and restart the application.
            cbxLanguge.SelectedIndex = LangIndex;
            cbxLanguge.SelectionChanged += CbxLanguge_SelectionChanged;

            bgPreTestWorker.WorkerReportsProgress = true;
            bgPreTestWorker.WorkerSupportsCancellation = true;
            bgPreTestWorker.DoWork += BgWorker_DoWork;
            bgPreTestWorker.ProgressChanged += BgWorker_ProgressChanged;

            bgInternetSpeedWorker.WorkerReportsProgress = true;
            bgInternetSpeedWorker.WorkerSupportsCancellation = true;
            bgInternetSpeedWorker.DoWork += BgInternetSpeedWorker_DoWork;

            bgTestVerificationWorker.WorkerReportsProgress = true;
            bgTestVerificationWorker.WorkerSupportsCancellation = true;
            bgTestVerificationWorker.DoWork += BgTestVerificationWorker_DoWork;
            bgTestVerificationWorker.ProgressChanged += BgTestVerificationWorker_ProgressChanged;
        }

        private void StartTestControl_Completed(object sender, EventArgs e)
        {
            StartPreTest();
        }

        /// <summary>
        /// Switches to the pre-test view. If no pre-test run is in progress, it resets the app's
        /// ping, download and upload values, the chosen server and the failure list, then starts
        /// the worker. If a run is still busy, only the view changes.
        /// </summary>
        private void StartPreTest() {
            VisualStateManager.GoToElementState(LayoutRoot, "PreTestState", true);

            if (!bgPreTestWorker.IsBusy)
            {
                App.Ping = 0;
                App.Download = 0;
                App.Upload = 0;
                BestServer = null;
                failedChecks.Clear();
                bgPreTestWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// The worker was started from the UI thread, so this runs there and can update the
        /// pre-test control directly.
        /// </summary>
        private void BgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            preTestControl.setProgress(e.ProgressPercentage);
        }

        /// <summary>
        /// Looks up a resource string in the culture of App.Language rather than the calling
        /// thread's culture, so messages built on worker threads match the UI language.
        /// </summary>
        private string GetLocalizedString(string name)
        {
            return Properties.Resources.ResourceManager.GetString(name, new CultureInfo(App.Language));
        }

        /// <summary>
        /// Pre-test run on a worker thread. Two checks stop the run early and show the error list
        /// at once: no active interface, and a failed token lookup. The other checks only add to
        /// failedChecks, and the list is shown at the end if any were added. Any exception adds the
        /// generic error and shows the list.
        /// </summary>
        private void BgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            // UI culture is per thread, so the worker sets its own from App.Language.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(App.Language);

            try
            {
                worker.ReportProgress(0);

                // A missing interface stops the run. A non-Ethernet interface adds either the
                // Wi-Fi message or the general connection message, and the run goes on.
                App.ActiveNetworkInterface = LANHelper.GetActiveNetworkInterface();
                if (App.ActiveNetworkInterface == null)
                {
                    failedChecks.Add(GetLocalizedString("CHECK_ActiveConnection"));
                    preTestControl.GenerateErrorList(GetLocalizedString("PreTestCheckErrorHeader"), failedChecks.ToList());
                    return;
                }
                else
                {
                    if (App.ActiveNetworkInterface.NetworkInterfaceType != NetworkInterfaceType.Ethernet)
                    {
                        if (App.ActiveNetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                        {
                            failedChecks.Add(GetLocalizedString("CHECK_ActiveConnectionWifi"));
                        }
                        else
                        {
                            failedChecks.Add(GetLocalizedString("CHECK_ActiveConnection"));
                        }
                    }
                }

                worker.ReportProgress(14);

                // Blocks, polling every 100 ms, until each of the four sample lists in App holds
                // at least five values. This ensures the averages below are taken over filled
                // lists.
                while (App.lastCPU.Count < 5
                    || App.lastRAM.Count < 5
                    || App.lastDownloads.Count < 5
                    || App.lastUploads.Count < 5)
                {
                    Thread.Sleep(100);
                }

                worker.ReportProgress(28);

                if (Servers != null)
                {
                    Servers.Clear();
                }

                if (Result != null)
                {
                    Result = null;
                }
                BestServer = null;

                //Results
                Result = new JObject();
                // The time is taken in UTC, which the trailing Z marks.
                Result.Add("Timestamp", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));
                Result.Add("Token", App.Token);

                //Check Token
                HttpStatusCode statusCode;
                // The run ends here on a non-OK status, a null body, or a body missing either
                // flag. A 404 maps to the token-not-found message; any other failure maps to the
                // generic error.
                JObject Root = ApiHelper.CheckUserTokenIsExpired(App.Token, out statusCode);
                if (statusCode != HttpStatusCode.OK || Root == null || !Root.ContainsKey("isExpired") || !Root.ContainsKey("isActive"))
                {
                    if (statusCode == HttpStatusCode.NotFound)
                    {
                        failedChecks.Add(GetLocalizedString("CHECK_TokenNotFound"));
                    } else
                    {
                        failedChecks.Add(GetLocalizedString("CHECK_Error"));
                    }

                    preTestControl.GenerateErrorList(GetLocalizedString("PreTestCheckErrorHeader"), failedChecks.ToList());
                    return;
                }

                // An expired or inactive token is recorded as a failure, but the remaining checks
                // still run, so all problems are listed together.
                bool isExpired = (bool)Root["isExpired"];
                bool isActive = (bool)Root["isActive"];
                if (isExpired || !isActive)
                {
                    failedChecks.Add(GetLocalizedString("CHECK_TokenExpired"));
                }
                worker.ReportProgress(35);

                //LAN Info
                Result.Add("ActiveConnection", App.ActiveNetworkInterface.NetworkInterfaceType.ToString());
                // NetworkInterface.Speed is in bits per second. Dividing twice by 1000 with
                // integer division gives whole megabits; for example, 1,000,000,000 becomes 1000.
                Result.Add("LinkSpeed", App.ActiveNetworkInterface.Speed / 1000 / 1000);

                //Check background processess
                Process[] processes = Process.GetProcesses();
                // Any process whose lowercased name contains "torrent" or "vpn" adds a message
                // with that name appended after a colon.
                foreach (Process process in processes)
                {
                    string name = process.ProcessName.ToLowerInvariant();
                    if (name.Contains("torrent") || name.Contains("vpn"))
                    {
                        failedChecks.Add(GetLocalizedString("CHECK_Process") + ":" + name);
                    }
                }
                worker.ReportProgress(42);
                //Check CPU Load
                if (App.lastCPU.Count > 0 && App.lastCPU.Average() > 80)
                {
                    failedChecks.Add(GetLocalizedString("CHECK_CPU"));
                }
                Result.Add("StartCPULoad", Math.Round(App.lastCPU.Average(), 0));

                //Available RAM
                if (App.lastRAM.Count > 0 && App.lastRAM.Average() < 300)
                {
                    failedChecks.Add(GetLocalizedString("CHECK_RAM"));
                }
                Result.Add("StartRAMAvailable", Math.Round(App.lastRAM.Average(), 0));
                worker.ReportProgress(57);

                //Check Download Load
                if (App.lastDownloads.Count > 0 && App.lastDownloads.Average() > 3)
                {
                    failedChecks.Add(GetLocalizedString("CHECK_Download"));
                }
                Result.Add("StartDownloadUtilization", Math.Round(App.lastDownloads.Average(), 3));

                //Check Upload Load
                if (App.lastUploads.Count > 0 && App.lastUploads.Average() > 0.3)
                {
                    failedChecks.Add(GetLocalizedString("CHECK_Upload"));
                }
                Result.Add("StartUploadUtilization", Math.Round(App.lastUploads.Average(), 3));
                worker.ReportProgress(71);

                //Servers
                string resultString = ApiHelper.GetServers();

                // An empty response adds the server message. A response that fails to parse is
                // logged and adds the same message, which the set keeps only once.
                if (String.IsNullOrEmpty(resultString))
                {
                    failedChecks.Add(GetLocalizedString("CHECK_Server"));
                }

                try
                {
                    Servers = JArray.Parse(resultString);
                }
                catch (Exception ex)
                {
                    LogHelper.LogError(ex);
                    failedChecks.Add(GetLocalizedString("CHECK_Server"));
                }


                //Check Ping
                List<JToken> sortedPings = new List<JToken>();
                // Pings each server by its domain and skips any that return -1. Each remaining
                // server is copied with an added Ping value and inserted into sortedPings in
                // ascending order. For pings 20, 10 and 15 the list grows as [20], [10, 20], [10,
                // 15, 20]. The strict comparison places a new equal ping after those already
                // present.
                for (int i = 0; i < Servers.Count; i++)
                {
                    double ping = InternetSpeedtest.GetPing((string)Servers[i]["domain"],
                        5,
                        1000,
                        100);

                    if (ping != -1)
                    {
                        // A copy is made so the Ping property can be added without changing the
                        // entry in Servers.
                        var newServer = new JObject((JObject)Servers[i]);
                        newServer.Add("Ping", ping);
                        int insertIndex = 0;
                        for (insertIndex = 0; insertIndex < sortedPings.Count; insertIndex++)
                        {
                            if (ping < (double)sortedPings[insertIndex]["Ping"])
                            {
                                break;
                            }
                        }

                        sortedPings.Insert(insertIndex, newServer);
                    }
                }
                worker.ReportProgress(85);
                //Best Server
                for (int i = 0; i < sortedPings.Count; i--, i++)
                {
                    // The counter is decremented and incremented on each pass, so it stays at 0
                    // and the loop runs while sortedPings is non-empty. The head is taken when
                    // ApiHelper reports bandwidth capacity; otherwise it is removed and the
                    // next-lowest ping is tried. If none pass, BestServer stays null.
                    if (ApiHelper.CheckServerHasBandwidthCapacity(sortedPings[0]))
                    {
                        BestServer = sortedPings[0];
                        break;
                    }
                    else
                    {
                        sortedPings.RemoveAt(0);
                    }
                }
                if (BestServer == null)
                {
                    failedChecks.Add(GetLocalizedString("CHECK_ServerOverloaded"));
                }

                // With failures, the error list is shown and the worker returns without ever
                // reporting 100.
                if (failedChecks.Count > 0)
                {
                    preTestControl.GenerateErrorList(GetLocalizedString("PreTestCheckErrorHeader"), failedChecks.ToList());
                } else
                {
                    worker.ReportProgress(100);
                    Thread.Sleep(100);
                }
            } catch (Exception ex)
            {
                LogHelper.LogError(ex);
                failedChecks.Add(GetLocalizedString("CHECK_Error"));
                preTestControl.GenerateErrorList(GetLocalizedString("PreTestCheckErrorHeader"), failedChecks.ToList());
            }
        }

        /// <summary>
        /// Raised by the pre-test control's error view. It requests cancellation of a running
        /// pre-test and then calls StartPreTest, which launches the worker only if it is no longer
        /// busy.
        /// </summary>
        private void PreTestControl_ErrorHandlerCompleted(object sender, EventArgs e)
        {
            if (bgPreTestWorker.IsBusy)
            {
                bgPreTestWorker.CancelAsync();
            }
            StartPreTest();
        }

        /// <summary>
        /// Runs when the pre-test control reports completion: it shows the speed-test view and
        /// starts the speed worker.
        /// </summary>
        private void PreTestControl_Completed(object sender, EventArgs e)
        {
            VisualStateManager.GoToElementState(LayoutRoot, "InternetTestState", true);
            bgInternetSpeedWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Speed test on a worker thread. It resets the shared Helper readings and the gauge,
        /// builds the download and upload URLs from BestServer, and runs InternetSpeedtest against
        /// that server. A false return becomes an exception, so the catch below handles it like any
        /// other failure. On success, the ping is stored as a rounded integer and the speeds are
        /// rounded to three decimals.
        /// </summary>
        private void BgInternetSpeedWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(App.Language);
            try
            {
                Helper.TestStarted = true;
                speedMeterControl.RestartValues();

                Helper.Ping = 0;
                Helper.DownloadSpeed = 0;
                Helper.UploadSpeed = 0;

                Helper.DownloadTestProgress = 0;
                Helper.UploadTestProgress = 0;
                Helper.SpeedTestStatus = SpeedTestStage.NOT_STARTED;

                // Hostname is written before the test runs, so it is in Result even if the test
                // fails.
                Result.Add("Hostname", (string)BestServer["domain"]);

                string downloadTestFileUrl = (string)BestServer["scheme"]
                    + "://"
                    + (String)BestServer["domain"]
                    + (string)BestServer["downloadFolderPath"]
                    + "image31" + "?type=PC";
                string uploadTestFileUrl = (string)BestServer["scheme"]
                    + "://"
                    + (string)BestServer["domain"]
                    + (string)BestServer["uploadFolderPath"]
                    + "upload.php?type=PC";

                InternetSpeedtest internetSpeedtest = new InternetSpeedtest();
                if (!internetSpeedtest.RunSpeedTest(speedMeterControl,
                    (string)BestServer["domain"],
                    10,
                    downloadTestFileUrl,
                    uploadTestFileUrl,
                    3,
                    10,
                    10))
                {
                    throw new Exception("The speed test did not complete.");
                }
                Result.Add("Ping", (int)Math.Round(internetSpeedtest.PingResult));
                Result.Add("DownloadSpeed", Math.Round(internetSpeedtest.DownloadResult, 3));
                Result.Add("UploadSpeed", Math.Round(internetSpeedtest.UploadResult, 3));

            } catch(Exception ex)
            {
                // A failed test never brings the gauge to COMPLETED, so the verification does not
                // start and no results are sent. Its error list is shown here instead, and its
                // restart button starts the pre-test again.
                LogHelper.LogError(ex);
                // The state change goes through the Dispatcher because this code runs on the
                // worker thread and LayoutRoot belongs to the UI thread.
                Dispatcher.BeginInvoke(new Action(() => VisualStateManager.GoToElementState(LayoutRoot, "TestVerificationState", true)));
                failedChecks.Add(GetLocalizedString("CHECK_Error"));
                testVerificationControl.GenerateErrorList(GetLocalizedString("TestVerificationErrorHeader"), failedChecks.ToList());
            }
        }

        /// <summary>
        /// Runs when the gauge reports completion. It shows the verification view, requests
        /// cancellation of the speed worker if that worker has not returned yet, and starts the
        /// verification worker.
        /// </summary>
        private void SpeedMeterControl_Completed(object sender, EventArgs e)
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(App.Language);
            VisualStateManager.GoToElementState(LayoutRoot, "TestVerificationState", true);
            if (bgInternetSpeedWorker.IsBusy)
            {
                bgInternetSpeedWorker.CancelAsync();
            }
            bgTestVerificationWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Verification after the speed test. It repeats the connection, server capacity, process
        /// and load checks with the same thresholds as the pre-test and adds the End readings to
        /// Result. Unlike the pre-test, a missing interface does not stop the run. Result is sent
        /// through ApiHelper.SendScanResults only if failedChecks stays empty; otherwise the error
        /// list is shown and nothing is sent.
        /// </summary>
        private void BgTestVerificationWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(App.Language);

            try
            {
                // Clears the pre-test messages so that only problems found now are listed.
                failedChecks.Clear();
                worker.ReportProgress(0);
                App.ActiveNetworkInterface = LANHelper.GetActiveNetworkInterface();

                if (App.ActiveNetworkInterface == null)
                {
                    failedChecks.Add(GetLocalizedString("CHECK_ActiveConnection"));
                }
                else if (App.ActiveNetworkInterface.NetworkInterfaceType != NetworkInterfaceType.Ethernet)
                {
                    if (App.ActiveNetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    {
                        failedChecks.Add(GetLocalizedString("CHECK_ActiveConnectionWifi"));
                    }
                    else
                    {
                        failedChecks.Add(GetLocalizedString("CHECK_ActiveConnection"));
                    }
                }

                worker.ReportProgress(5);
                Thread.Sleep(50);

                //Check Server bandwidth
                if (!ApiHelper.CheckServerHasBandwidthCapacity(BestServer))
                {
                    failedChecks.Add(GetLocalizedString("CHECK_ServerOverloaded"));
                }
                worker.ReportProgress(10);
                Thread.Sleep(50);

                //Check background processess
                Process[] processes = Process.GetProcesses();
                foreach (Process process in processes)
                {
                    string name = process.ProcessName.ToLowerInvariant();
                    if (name.Contains("torrent") || name.Contains("vpn"))
                    {
                        failedChecks.Add(GetLocalizedString("CHECK_Process") + ":" + name);
                    }
                }
                worker.ReportProgress(16);

                // Ten steps of 200 ms move the bar, with integer division, from (100+0)/6 = 16 to
                // (100+270)/6 = 61. About two seconds pass before the load averages are read.
                for (int i = 0; i < 10; i++)
                {
                    Thread.Sleep(200);
                    worker.ReportProgress((100 + i * 30) / 6);
                }
                Thread.Sleep(100);
                //Check CPU Load
                if (App.lastCPU.Count > 0 && App.lastCPU.Average() > 80)
                {
                    failedChecks.Add(GetLocalizedString("CHECK_CPU"));
                }
                Result.Add("EndCPULoad", Math.Round(App.lastCPU.Average(), 0));

                //Available RAM
                if (App.lastRAM.Count > 0 && App.lastRAM.Average() < 300)
                {
                    failedChecks.Add(GetLocalizedString("CHECK_RAM"));
                }
                Result.Add("EndRAMAvailable", Math.Round(App.lastRAM.Average(), 0));
                worker.ReportProgress(88);

                //Check Download Load
                if (App.lastDownloads.Count > 0 && App.lastDownloads.Average() > 3)
                {
                    failedChecks.Add(GetLocalizedString("CHECK_Download"));
                }
                Result.Add("EndDownloadUtilization", Math.Round(App.lastDownloads.Average(), 3));

                //Check Upload Load
                if (App.lastUploads.Count > 0 && App.lastUploads.Average() > 0.3)
                {
                    failedChecks.Add(GetLocalizedString("CHECK_Upload"));
                }
                Result.Add("EndUploadUtilization", Math.Round(App.lastUploads.Average(), 3));
                worker.ReportProgress(93);

                if (failedChecks.Count > 0)
                {
                    testVerificationControl.GenerateErrorList(GetLocalizedString("TestVerificationErrorHeader"), failedChecks.ToList());
                } else
                {
                    worker.ReportProgress(100);
                    ApiHelper.SendScanResults(Result);
                    Thread.Sleep(100);
                }
            } catch (Exception ex)
            {
                LogHelper.LogError(ex);
                failedChecks.Add(GetLocalizedString("CHECK_Error"));
                testVerificationControl.GenerateErrorList(GetLocalizedString("TestVerificationErrorHeader"), failedChecks.ToList());
            }
        }

        /// <summary>
        /// Forwards verification progress to its control on the UI thread.
        /// </summary>
        private void BgTestVerificationWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            testVerificationControl.setProgress(e.ProgressPercentage);
        }

        /// <summary>
        /// Raised by the verification control's error view, which also shows a failed speed test.
        /// It requests cancellation of a running verification and goes back to the pre-test.
        /// </summary>
        private void TestVerificationControl_ErrorHandlerCompleted(object sender, EventArgs e)
        {
            if (bgTestVerificationWorker.IsBusy)
            {
                bgTestVerificationWorker.CancelAsync();
            }
            StartPreTest();
        }

        /// <summary>
        /// The completed view's data is refreshed before the view is shown.
        /// </summary>
        private void TestVerificationControl_Completed(object sender, EventArgs e)
        {
            completedControl.RefreshData();
            VisualStateManager.GoToElementState(LayoutRoot, "CompletedState", true);
        }

        /// <summary>
        /// The restart on the completed view begins a new run at the pre-test.
        /// </summary>
        private void CompletedControl_Completed(object sender, EventArgs e)
        {
            StartPreTest();
        }

        /// <summary>
        /// Shows the start view once the window has loaded.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToElementState(LayoutRoot, "StartTestState", true);
        }

        /// <summary>
        /// When the selection differs from the saved index, this saves the new language ("el" for
        /// index 1, "en" for any other). It then starts a new instance of the application with the
        /// same command-line arguments and shuts this one down, so the constructor applies the new
        /// language.
        /// </summary>
        private void CbxLanguge_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (sender as ComboBox);
            if (cb.SelectedIndex != LangIndex)
            {
                if (cb.SelectedIndex == 1)
                {
                    Properties.Settings.Default.UserLang = "el";
                }
                else
                {
                    Properties.Settings.Default.UserLang = "en";
                }
                App.Language = Properties.Settings.Default.UserLang;

                Properties.Settings.Default.Save();

                Process.Start(Application.ResourceAssembly.Location, App.CommandLineArguments);
                Application.Current.Shutdown();
            }
        }

        private void TbLanguge_Click(object sender, RoutedEventArgs e)
        {

        }

        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            // App.StopTest is set first, and the thread then waits 200 ms before shutdown begins.
            App.StopTest = true;
            Thread.Sleep(200);
            Application.Current.Shutdown();
        }

        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the window be dragged by this rectangle while the left button is held.
            Window.GetWindow((sender as System.Windows.Shapes.Rectangle)).DragMove();
        }

        private void BtnPreviousResults_Click(object sender, RoutedEventArgs e)
        {
            // Opens a fixed account web page through the shell's default handler.
            Process.Start("https://www.telco.example/my-hub/my-account/");
        }

        private void BtnAbout_Click(object sender, RoutedEventArgs e)
        {
            // Shows the about panel; its close button collapses it again, so it takes no layout
            // space.
            grdAboutTab.Visibility = System.Windows.Visibility.Visible;
        }

        private void BtnExitABoutTab_Click(object sender, RoutedEventArgs e)
        {
            grdAboutTab.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Opens the hyperlink's absolute address through the shell.
            Process.Start(e.Uri.AbsoluteUri);
        }
    }
}
