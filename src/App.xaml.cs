/*
 * Sets up the application at startup: it hooks process-wide and dispatcher exception logging,
 * stores the command-line arguments, takes a token from the first argument's file name, ends other
 * running processes whose name contains galrotrospeedtest, and starts a 0.1-second
 * DispatcherTimer. Each tick samples CPU load, available memory and the active network interface's
 * byte counters, turning byte deltas into megabit-per-second rates. The samples go into public
 * static lists that keep only the newest 20 values. Private fields carry the previous counter
 * readings and timestamp from one tick to the next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Threading;

namespace Galrotro
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// lastTime starts when the object is constructed, but the first rate is skipped anyway
        /// because the byte fields start at zero.
        /// </summary>
        private DateTime lastTime = DateTime.UtcNow;
        private PerformanceCounter pcCPU = null;
        private PerformanceCounter pcRAM = null;
        private long lastDLBytes;
        private long lastULBytes;
        private double lastDLSpeed;
        private double lastULSpeed;

        public static string Token = "";
        /// <summary>
        /// Each of these lists is a rolling window of at most 20 tick samples, which is about two
        /// seconds at the timer interval.
        /// </summary>
        public static List<double> lastCPU = new List<double>();
        public static List<double> lastRAM = new List<double>();
        public static List<double> lastDownloads = new List<double>();
        public static List<double> lastUploads = new List<double>();

        public static DispatcherTimer Timer = null;
        public static NetworkInterface ActiveNetworkInterface = null;

        public static double Ping = 0, Download = 0, Upload = 0;
        public static bool StopTest = false;

        public static string Language = "en";

        public static string CommandLineArguments = "";

        protected override void OnStartup(StartupEventArgs e)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;

            if (e.Args.Length > 0)
            {
                CommandLineArguments = String.Join(" ", e.Args);
            }

            // Forces TLS 1.2 for outgoing connections made through ServicePointManager.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            if (e.Args.Length > 0
                && e.Args[0].Contains("_"))
            {
                try
                {
                    string[] strArr = Path.GetFileName(e.Args[0]).Split('_');
                    // Token is the file name with its last underscore-separated segment dropped:
                    // "abc_def_123.exe" gives "abc_def". If the underscore was only in the
                    // directory part, the split yields one element and Token becomes empty.
                    Token = string.Join("_", strArr, 0, strArr.Length - 1);
                }
                catch (Exception ex)
                {
                    LogHelper.LogError(ex);
                }
            }

            try
            {
                Process current = Process.GetCurrentProcess();
                var processByTime = Process.GetProcesses();
                foreach (var process in processByTime)
                {
                    // The current process is excluded by Id, so the starting instance does not end
                    // itself.
                    if (process.ProcessName.ToLowerInvariant()
                                            .Contains("galrotrospeedtest") && process.Id != current.Id)
                        process.Kill();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }

            try
            {
                // Get Download and Upload Speed
                Timer = new DispatcherTimer();
                // DispatcherTimer ticks run on the UI thread, so the static lists are filled on
                // that thread.
                Timer.Interval = TimeSpan.FromSeconds(0.1);
                Timer.Tick += Timer_Tick;
                Timer.Start();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }

            base.OnStartup(e);
        }

        private void Current_DispatcherUnhandledException(object sender,
            System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                LogHelper.LogError(e.Exception);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                LogHelper.LogError((Exception)e.ExceptionObject);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The counters are created on the first tick and primed with one NextValue call,
                // because a rate counter's first reading has no earlier sample to compare against
                // and returns 0.
                if (pcCPU == null || pcRAM == null)
                {
                    pcCPU = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                    pcRAM = new PerformanceCounter("Memory", "Available MBytes");

                    pcCPU.NextValue();
                    pcRAM.NextValue();
                }

                lastCPU.Add(pcCPU.NextValue());
                if (lastCPU.Count > 20)
                {
                    lastCPU.RemoveAt(0);
                }

                lastRAM.Add(pcRAM.NextValue());
                if (lastRAM.Count > 20)
                {
                    lastRAM.RemoveAt(0);
                }

                // While no active interface is found, the tick returns before touching lastTime
                // and the byte fields, so CPU and RAM keep sampling and network sampling starts
                // once an interface appears.
                if (ActiveNetworkInterface == null)
                {
                    ActiveNetworkInterface = LANHelper.GetActiveNetworkInterface();
                    if (ActiveNetworkInterface == null)
                    {
                        return;
                    }
                }

                DateTime tempNow = DateTime.UtcNow;
                double elapsedSec = (tempNow - lastTime).TotalSeconds;

                IPv4InterfaceStatistics interfaceStats = ActiveNetworkInterface.GetIPv4Statistics();
                long tempDLBytes = interfaceStats.BytesReceived;
                long tempULBytes = interfaceStats.BytesSent;
                // Zero means there is no prior reading, so the first tick with an interface only
                // records the baseline.
                if (lastDLBytes > 0)
                {
                    // Bytes become bits, then megabits, then a per-second rate: 125,000 bytes in
                    // 0.1 s is 1,000,000 bits, 1 megabit, divided by 0.1 gives 10 Mbit/s.
                    lastDLSpeed = ((tempDLBytes - lastDLBytes) * 8.0) / 1000.0 / 1000.0 / elapsedSec;
                    lastDownloads.Add(lastDLSpeed);
                    if (lastDownloads.Count > 20)
                    {
                        lastDownloads.RemoveAt(0);
                    }
                }
                if (lastULBytes > 0)
                {
                    lastULSpeed = ((tempULBytes - lastULBytes) * 8.0) / 1000.0 / 1000.0 / elapsedSec;
                    lastUploads.Add(lastULSpeed);
                    if (lastUploads.Count > 20)
                    {
                        lastUploads.RemoveAt(0);
                    }
                }

                // These are stored only after both rates are computed, so the next tick measures
                // against this reading.
                lastTime = tempNow;
                lastDLBytes = tempDLBytes;
                lastULBytes = tempULBytes;
            }
            catch (Exception ex)
            {
                // A failed sample is logged and the timer keeps ticking.
                LogHelper.LogError(ex);
            }
        }
    }
}
