using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace Galrotro
{
    /// <summary>
    /// This class is the core of this project
    /// It calculates the current internet speed by starting x threads which are
    /// downloading from the given download url / uploading to the given upload url as fast 
    /// as possible. To improve the results, the samples which are taken within the first
    /// two seconds are not counted in this calculation
    /// </summary>
    public class InternetSpeedtest
    {
        public bool StopThreads = false;
        public object oLock = new object();
        public long TotalBytesDownloaded = 0;
        public long TotalBytesUploaded = 0;
        // Wait 2 seconds to skip warming up the network
        public const double SkipSeconds = 2;

        public DateTime StartTime = DateTime.UtcNow;

        public double PingResult = -1;
        public double DownloadResult = -1;
        public double UploadResult = -1;
        
        /// <summary>
        /// This function is executing the ping using the .NET ping class and calculates the average time value
        /// </summary>
        /// <param name="host">The host name / ip address which will be pinged</param>
        /// <param name="count">The number of pings to send, default is 3</param>
        /// <param name="timeout">The timeout for the ping, default is 5000ms</param>
        /// <param name="sleep">Sleep time after each ping, default is 1000ms</param>
        /// <returns>The average ping time or -1 if something failed</returns>
        public static double GetPing(string host, int count = 3, int timeout = 5000, int sleep = 1000)
        {
            List<long> Times = new List<long>();
            try
            {
                using (var pingSender = new System.Net.NetworkInformation.Ping())
                {
                    for (int i = 0; i < count; i++)
                    {
                        var result = pingSender.Send(host, timeout);
                        if (result.Status == System.Net.NetworkInformation.IPStatus.Success)
                        {
                            Times.Add(result.RoundtripTime);
                        }
                        // No sleep after the last ping, so count pings take (count-1)*sleep plus the
                        // round trips.
                        if (i < count - 1)
                        {
                            System.Threading.Thread.Sleep(sleep);
                        }
                    }
                }
                if (Times.Count > 0)
                {
                    // Averages only the successful replies. If every ping fails, -1 is returned.
                    return Times.Average();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
            return -1;
        }

        /// <summary>
        /// This function starts one download, reads the data into a buffer and adds the read size to the global
        /// counter variable. If the StopThreads variable is set to true, it will
        /// stop downloading. 
        /// </summary>
        /// <param name="downloadData">The download parameter which is used for the request</param>
        public void DownloadFile(SpeedtestParameter downloadData)
        {
            LogHelper.LogMessage("Download started: " + Thread.CurrentThread.ManagedThreadId);
            try
            {
                // Create a new request and disable caching
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(downloadData.Url + "&ticks=" + Thread.CurrentThread.ManagedThreadId + "T" + DateTime.UtcNow.Ticks);
                request.Method = "GET";
                request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                request.KeepAlive = false;
                request.Timeout = downloadData.Timeout + 2000;
                request.ReadWriteTimeout = downloadData.Timeout + 2000;

                using (var response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    int read = 0;
                    byte[] buffer = new byte[4096 * 8];
                    do
                    {
                        // Read returns 0 at the end of the stream. Adding that 0 is harmless, and
                        // the loop then exits so the caller can start a new request.
                        read = stream.Read(buffer, 0, buffer.Length);
                        lock (oLock)
                        {
                            TotalBytesDownloaded += read;
                        }
                    } while (read != 0 && StopThreads == false);
                }
            }
            catch (Exception ex)
            {
                // An error reply comes with the exception; closing it frees its connection.
                (ex as WebException)?.Response?.Close();
                LogHelper.LogError(ex);
            }
            LogHelper.LogMessage("Download finished: " + Thread.CurrentThread.ManagedThreadId);
        }

        /// <summary>
        /// This function initialises a download. It is called threaded and connects to the current download url until the StopThreads variable
        /// is set to true
        /// </summary>
        /// <param name="parameter">Threading parameter, the SpeedtestParameter used for the download</param>
        public void DownloadSpeedProc(object parameter)
        {
            LogHelper.LogMessage("Thread started: " + Thread.CurrentThread.ManagedThreadId);
            try
            {
                if (parameter == null) return;
                // Get the speedtest parameter
                var pData = (SpeedtestParameter)parameter;

                // Each finished or failed download starts a new one right away, so every thread
                // keeps a connection busy until stopped.
                while (StopThreads == false)
                {
                    // As long as the stop threads variable is false, download
                    DownloadFile(pData);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
            LogHelper.LogMessage("Thread finished: " + Thread.CurrentThread.ManagedThreadId);
        }

        /// <summary>
        /// This function starts one upload and writes the given size to the http stream buffer. After
        /// each buffer the bytes written are added to the global counter variable
        /// </summary>
        /// <param name="uploadData">The upload parameter which is used for the request</param>
        public void UploadFile(SpeedtestParameter uploadData)
        {
            LogHelper.LogMessage("Upload started: " + Thread.CurrentThread.ManagedThreadId);
            try
            {
                // Upload size is 100MB by default, for faster internet connections
                // you should even increase this size
                long UploadSize = 100L * 1024L * 1024L;

                // Create a new request and disable caching
                byte[] buffer = Enumerable.Repeat((byte)88, 4096 * 8).ToArray();
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uploadData.Url + "&ticks=" + Thread.CurrentThread.ManagedThreadId + "T" + DateTime.UtcNow.Ticks);
                request.KeepAlive = false;
                request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                request.ContentType = "text/plain;charset=UTF-8";
                request.Method = "POST";
                // Chunked sending without write buffering puts each buffer on the wire at once, so
                // the counter follows what was actually sent rather than what sits in memory.
                request.SendChunked = true;
                request.AllowWriteStreamBuffering = false;
                request.Timeout = uploadData.Timeout + 2000;
                request.ReadWriteTimeout = uploadData.Timeout + 2000;
                using (Stream stream = request.GetRequestStream())
                {
                    long written = 0;
                    while (written < UploadSize && StopThreads == false)
                    {
                        stream.Write(buffer, 0, buffer.Length);
                        stream.Flush();
                        written += buffer.Length;
                        lock (oLock)
                        {
                            // The full buffer length is counted after Write returns, so the count
                            // steps up in 32 KB units.
                            TotalBytesUploaded += buffer.Length;
                        }
                    }
                }
                request.GetResponse().Close();
            }
            catch (WebException weex)
            {
                weex.Response?.Close();
                LogHelper.LogMessage("INFO: Caught WebException: " + weex.Message);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
            LogHelper.LogMessage("Upload finished: " + Thread.CurrentThread.ManagedThreadId);
        }

        /// <summary>
        /// This function initialises an upload. It is called threaded and connects to the current upload url until the StopThreads variable
        /// is set to true
        /// </summary>
        /// <param name="parameter">Threading parameter, the SpeedtestParameter used for the upload</param>
        public void UploadSpeedProc(object parameter)
        {
            LogHelper.LogMessage("Thread started: " + Thread.CurrentThread.ManagedThreadId);
            try
            {
                if (parameter == null) return;
                // Get the speedtest parameter
                var pData = (SpeedtestParameter)parameter;

                while (StopThreads == false)
                {
                    // As long as the stop threads variable is false, upload
                    UploadFile(pData);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
            LogHelper.LogMessage("Thread finished: " + Thread.CurrentThread.ManagedThreadId);
        }

        /// <summary>
        /// While the speedtest is running, call this function continously to get the data for your
        /// current speed. It calculates the current timespan since the last call of the function and
        /// the current bytes written compared to the bytes of the last entry in the list
        /// </summary>
        /// <param name="list">A list of speed datas which gets filled</param>
        /// <param name="data">Speedtest data filled by the download or upload threads</param>
        /// <returns></returns>
        public bool GetCurrentSpeed(List<CurrentSpeedData> list, Dictionary<int, SpeedtestData> data)
        {
            Dictionary<int, SpeedtestData> copyOfData = new Dictionary<int, SpeedtestData>();
            lock (oLock)
            {
                // The snapshot is taken under oLock, so the loop below never enumerates the
                // dictionary while other threads write to it. This only holds if the writers also
                // lock oLock.
                copyOfData = new Dictionary<int, SpeedtestData>(data);
            }

            // Calculate current values by summarizing all thread values
            long currentbytes = 0;
            double currentspeed = 0;

            foreach (KeyValuePair<int, SpeedtestData> pair in copyOfData)
            {
                if (pair.Value != null && pair.Value.Bytes > 0 && pair.Value.Miliseconds > 0)
                {
                    currentbytes += pair.Value.Bytes;
                    // Bytes * 8 is integer arithmetic and is only widened to double by the
                    // division, so a sum above about 268 million bytes would overflow here.
                    // Entries with zero bytes or zero milliseconds are skipped, which prevents
                    // division by zero.
                    currentspeed += (pair.Value.Bytes * 8) / pair.Value.Miliseconds;
                }
            }

            // If the list is empty, we are in the first run and simply add the summarized result
            if (currentbytes != 0)
            {
                if (list.Count > 0)
                {
                    DateTime currenttime = DateTime.UtcNow;
                    // Replaces the per-thread sum with the rate since the previous entry, in bits
                    // per millisecond (kbit/s). For example, 250000 new bytes over 200 ms gives
                    // 250000*8/200 = 10000.
                    currentspeed = ((currentbytes - list.Last().Bytes) * 8) / (currenttime - list.Last().DateTime).TotalMilliseconds;
                    list.Add(new CurrentSpeedData(DateTime.UtcNow, currentspeed, currentbytes));
                }
                else
                {
                    list.Add(new CurrentSpeedData(DateTime.UtcNow, currentspeed, currentbytes));
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// This function starts a complete speedtest including ping, download and upload. After each run, you can
        /// read the result properties to get your current ping, download and upload speeds.
        /// </summary>
        /// <param name="speedMeterControl">instance of speedmeter control</param>
        /// <param name="pingHost">IP / hostname to ping (optional)</param>
        /// <param name="pingCount">number of pings (optional)</param>
        /// <param name="downloadUrl">download url to be used</param>
        /// <param name="uploadUrl">upload url to be used</param>
        /// <param name="threads">number of threads</param>
        /// <param name="testTime">test time / length in seconds</param>
        /// <param name="samplesPerSecond">number of samples to take per second</param>
        /// <returns></returns>
        public bool RunSpeedTest(SpeedGauge speedMeterControl, string pingHost, int pingCount, string downloadUrl, string uploadUrl, int threads, int testTime, int samplesPerSecond = 10)
        {
            try
            {
                // HttpWebRequest limits parallel connections per host to DefaultConnectionLimit.
                // Raising it to the thread count keeps the threads from queueing behind each
                // other.
                if (threads > System.Net.ServicePointManager.DefaultConnectionLimit)
                {
                    System.Net.ServicePointManager.DefaultConnectionLimit = threads;
                }

                PingResult = -1;
                if (!string.IsNullOrWhiteSpace(pingHost))
                {
                    LogHelper.LogMessage("Starting ping...");
                    Helper.SpeedTestStatus = SpeedTestStage.PING;
                    // The ping uses a 1000 ms timeout and sleeps 100 ms between pings, not the
                    // GetPing defaults.
                    PingResult = InternetSpeedtest.GetPing(pingHost, pingCount, 1000, 100);
                    LogHelper.LogMessage("PingTime: " + PingResult.ToString("f1"));
                }
                // A failed or skipped ping leaves -1, which is shown as -1.
                App.Ping = Math.Round(PingResult);
                Helper.Ping = (int)App.Ping;
                speedMeterControl.UpdateSpeedMeterUI();
                Thread.Sleep(100);

                Helper.DownloadTestProgress = 0;
                DownloadResult = -1;
                if (!string.IsNullOrWhiteSpace(downloadUrl))
                {
                    LogHelper.LogMessage("Starting parallel download...");
                    Helper.SpeedTestStatus = SpeedTestStage.DOWNLOAD;
                    speedMeterControl.UpdateSpeedMeterUI();
                    this.StopThreads = false;
                    this.TotalBytesDownloaded = 0;
                    List<Thread> threadList = new List<Thread>(threads);

                    for (int i = 0; i < threads; i++)
                    {
                        Thread thread = new Thread(DownloadSpeedProc);
                        threadList.Add(thread);
                        // The request timeout covers the whole test plus warm-up. DownloadFile
                        // adds another 2000 ms on top of it.
                        thread.Start(new SpeedtestParameter(downloadUrl, (int)((testTime + InternetSpeedtest.SkipSeconds) * 1000.0)));
                    }

                    // Integer division: samplesPerSecond must be 1 to 1000. Zero throws, and
                    // values above 1000 make the sleep 0 ms.
                    int SamplesMSec = 1000 / samplesPerSecond;
                    List<DateTime> Samples = new List<DateTime>();
                    List<double> dataPoints = new List<double>();

                    var startTime = DateTime.UtcNow;
                    var prevTotalBytes = this.TotalBytesDownloaded;
                    var currentTime = startTime;

                    // Runs testTime plus SkipSeconds in total, so that after the warm-up there are
                    // still testTime seconds of samples. Setting App.StopTest ends it early.
                    while ((DateTime.UtcNow - startTime).TotalSeconds < testTime + InternetSpeedtest.SkipSeconds && !App.StopTest)
                    {
                        Thread.Sleep(SamplesMSec);

                        var currentTimeNow = DateTime.UtcNow;
                        var currentDownloadedBytes = this.TotalBytesDownloaded - prevTotalBytes;
                        var currentTimeSpan = currentTimeNow - currentTime;

                        // prevTotalBytes moves forward by exactly the delta read from the shared
                        // counter, so bytes that arrive between two reads are counted in the next
                        // sample and never lost.
                        prevTotalBytes += currentDownloadedBytes;
                        currentTime = currentTimeNow;

                        // This is the speed over the last sample interval in Mbit/s: bytes*8 per
                        // millisecond gives kbit/s, and dividing by 1000 gives Mbit/s. For
                        // example, 1250000 bytes in 100 ms gives 1250000*8/100/1000 = 100.
                        var currentSpeedMbs = (currentDownloadedBytes) * 8 / currentTimeSpan.TotalMilliseconds / 1000.0;
                        var totalSpeedMbs = (prevTotalBytes) * 8 / (currentTimeNow - startTime).TotalMilliseconds / 1000.0;

                        // We skip the first few seconds, beause internet connection isn't warmed up (no fast speed results)
                        if ((currentTimeNow - startTime).TotalSeconds <= InternetSpeedtest.SkipSeconds)
                        {
                            LogHelper.LogMessage("ct:" + currentTimeSpan + " cb:" + currentDownloadedBytes + " cs:" + currentSpeedMbs, false);
                            continue;
                        }

                        Samples.Add(currentTimeNow);
                        dataPoints.Add(currentSpeedMbs);

                        // The gauge shows whichever is larger, the running total average (warm-up
                        // included) or the mean of the stored samples.
                        if (totalSpeedMbs > dataPoints.Average())
                        {
                            App.Download = Math.Round(totalSpeedMbs, 3);
                        }
                        else
                        {
                            App.Download = Math.Round(dataPoints.Average(), 3);
                        }
                        Helper.DownloadSpeed = App.Download;
                        Helper.DownloadTestProgress = (int)((DateTime.UtcNow - startTime).TotalSeconds * 100 / (testTime + InternetSpeedtest.SkipSeconds));
                        speedMeterControl.UpdateSpeedMeterUI();

                        LogHelper.LogMessage("current speed: " + currentSpeedMbs + " average speed: " + dataPoints.Average() + " count: " + dataPoints.Count + " ct:" + currentTimeSpan + " cb:" + currentDownloadedBytes + " cs:" + currentSpeedMbs, false);
                    }

                    // Total average since startTime, warm-up included. dataPoints.Average() throws
                    // on an empty list, for example when StopTest is set during warm-up, and the
                    // outer catch then returns false.
                    double totalAverage = (this.TotalBytesDownloaded * 8) / ((DateTime.UtcNow - startTime).TotalMilliseconds) / 1000.0;
                    LogHelper.LogMessage("Total average speed: " + totalAverage + " Samples average speed: " + dataPoints.Average());

                    if (totalAverage > dataPoints.Average())
                    {
                        this.DownloadResult = totalAverage;
                    }
                    else
                    {
                        this.DownloadResult = dataPoints.Average();
                    }
                    App.Download = Math.Round(DownloadResult, 3);
                    Helper.DownloadSpeed = App.Download;
                    Helper.DownloadTestProgress = 100;
                    // Setting StopThreads lets every download loop end after its current Read.
                    // Join then waits for all of them, so TotalBytesDownloaded is stable before
                    // the upload resets the flag.
                    this.StopThreads = true;
                    for (int i = 0; i < threadList.Count; i++)
                    {
                        threadList[i].Join();
                    }
                    Helper.SpeedTestStatus = SpeedTestStage.DOWNLOAD_COMPLETED;
                    LogHelper.LogMessage("Finished download.");
                }

                if (App.StopTest)
                {
                    return false;
                }
                Helper.UploadTestProgress = 0;
                UploadResult = -1;
                if (!string.IsNullOrWhiteSpace(uploadUrl))
                {
                    LogHelper.LogMessage("Starting parallel upload...");
                    Helper.SpeedTestStatus = SpeedTestStage.UPLOAD;
                    speedMeterControl.UpdateSpeedMeterUI();
                    this.StopThreads = false;
                    this.TotalBytesUploaded = 0;
                    List<Thread> threadList = new List<Thread>(threads);

                    for (int i = 0; i < threads; i++)
                    {
                        Thread thread = new Thread(UploadSpeedProc);
                        threadList.Add(thread);
                        thread.Start(new SpeedtestParameter(uploadUrl, (int)((testTime + InternetSpeedtest.SkipSeconds) * 1000.0)));
                    }

                    int SamplesMSec = 1000 / samplesPerSecond;
                    List<double> dataPoints = new List<double>();
                    List<DateTime> Samples = new List<DateTime>();

                    var startTime = DateTime.UtcNow;
                    var prevTotalBytes = this.TotalBytesUploaded;
                    var currentTime = startTime;

                    while ((System.DateTime.UtcNow - startTime).TotalSeconds < testTime + InternetSpeedtest.SkipSeconds && !App.StopTest)
                    {
                        Thread.Sleep(SamplesMSec);

                        var currentTimeNow = DateTime.UtcNow;
                        // This holds the bytes uploaded since the last sample, even though the
                        // name refers to downloads.
                        var currentDownloadedBytes = this.TotalBytesUploaded - prevTotalBytes;
                        var currentTimeSpan = currentTimeNow - currentTime;

                        prevTotalBytes += currentDownloadedBytes;
                        currentTime = currentTimeNow;

                        var currentSpeedMbs = (currentDownloadedBytes) * 8 / currentTimeSpan.TotalMilliseconds / 1000.0;
                        var totalSpeedMbs = (prevTotalBytes) * 8 / (currentTimeNow - startTime).TotalMilliseconds / 1000.0;

                        // We skip the first few seconds, beause internet connection isn't warmed up (no fast speed results)
                        if ((currentTimeNow - startTime).TotalSeconds <= InternetSpeedtest.SkipSeconds)
                        {
                            LogHelper.LogMessage("ct:" + currentTimeSpan + " cb:" + currentDownloadedBytes + " cs:" + currentSpeedMbs, false);
                            continue;
                        }

                        Samples.Add(currentTimeNow);
                        dataPoints.Add(currentSpeedMbs);

                        if (totalSpeedMbs > dataPoints.Average())
                        {
                            App.Upload = Math.Round(totalSpeedMbs, 3);
                        }
                        else
                        {
                            App.Upload = Math.Round(dataPoints.Average(), 3);
                        }
                        Helper.UploadSpeed = App.Upload;
                        Helper.UploadTestProgress = (int)((System.DateTime.UtcNow - startTime).TotalSeconds * 100 / (testTime + InternetSpeedtest.SkipSeconds));
                        speedMeterControl.UpdateSpeedMeterUI();

                        LogHelper.LogMessage("current speed: " + currentSpeedMbs + " average speed: " + dataPoints.Average() + " count: " + dataPoints.Count + " ct:" + currentTimeSpan + " cb:" + currentDownloadedBytes + " cs:" + currentSpeedMbs, false);
                    }

                    // Measures the upload the same way as the download. An empty dataPoints list
                    // throws here as well.
                    double totalAverage = (this.TotalBytesUploaded * 8) / ((DateTime.UtcNow - startTime).TotalMilliseconds) / 1000.0;
                    LogHelper.LogMessage("Total average speed: " + totalAverage + " Samples average speed: " + dataPoints.Average());

                    if (totalAverage > dataPoints.Average())
                    {
                        this.UploadResult = totalAverage;
                    }
                    else
                    {
                        this.UploadResult = dataPoints.Average();
                    }

                    App.Upload = Math.Round(UploadResult, 3);
                    Helper.UploadSpeed = App.Upload;
                    Helper.UploadTestProgress = 100;
                    this.StopThreads = true;
                    for (int i = 0; i < threadList.Count; i++)
                    {
                        threadList[i].Join();
                    }
                    Helper.SpeedTestStatus = SpeedTestStage.COMPLETED;
                    LogHelper.LogMessage("Finished upload.");
                    speedMeterControl.UpdateSpeedMeterUI();
                }

                if (App.StopTest)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
            finally
            {
                // Stop all threads
                this.StopThreads = true;
            }
            return false;
        }
    }
}
