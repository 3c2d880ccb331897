/*
 * Runs InternetSpeedtest's download, upload, ping and current-speed code against SpeedServer on
 * loopback ports. The URL helpers build paths that the server matches by their endings, image31
 * and upload.php. The worker threads loop until StopThreads is set and are joined with a timeout,
 * so a hung thread fails the test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using Stubs;
using Xunit;

namespace Galrotro.Tests
{
    public class SpeedTestTests
    {
        // The URLs as MainWindow builds them from the chosen server.
        private static string DownloadUrl(JObject server)
        {
            return (string)server["scheme"] + "://" + (string)server["domain"] + (string)server["downloadFolderPath"] + "image31" + "?type=PC";
        }

        private static string UploadUrl(JObject server)
        {
            return (string)server["scheme"] + "://" + (string)server["domain"] + (string)server["uploadFolderPath"] + "upload.php?type=PC";
        }

        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 20 ms for at most 20 s and returns quietly either way, so the next
            // Assert reports the failure.
            while (!condition() && watch.Elapsed.TotalSeconds < 20)
            {
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void DownloadCountsTheServedBytesAndItsThreadRunsUntilStopped()
        {
            SpeedServer server = SpeedServer.Start(300000, 3);
            try
            {
                var speedtest = new InternetSpeedtest();
                var parameter = new SpeedtestParameter(DownloadUrl(TestServers.Entry(server)), 3000);
                speedtest.DownloadFile(parameter);
                // A single synchronous call counts exactly the 300000 bytes that the server sends.
                Assert.Equal(300000, speedtest.TotalBytesDownloaded);

                var thread = new Thread(speedtest.DownloadSpeedProc);
                thread.Start(parameter);
                // The counter already holds 300000, so reaching 1200000 needs at least three more
                // full downloads by the thread.
                WaitFor(() => speedtest.TotalBytesDownloaded >= 4 * 300000);
                Assert.True(speedtest.TotalBytesDownloaded >= 4 * 300000);
                // Still alive after several files, so the thread repeats downloads until told to
                // stop.
                Assert.True(thread.IsAlive);

                speedtest.StopThreads = true;
                Assert.True(thread.Join(10000));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void UploadSendsWholeBuffersThatTheServerReceivesAndFreesItsConnections()
        {
            // Three threads with the connection limit raised to match, as RunSpeedTest does. The
            // stand-in takes four transfers, so only a connection still held makes the check fail.
            SpeedServer server = SpeedServer.Start(1000, 4);
            // DefaultConnectionLimit is process-wide, so its old value is restored in finally.
            int connectionLimit = ServicePointManager.DefaultConnectionLimit;
            ServicePointManager.DefaultConnectionLimit = 3;
            try
            {
                var speedtest = new InternetSpeedtest();
                var threads = new List<Thread>();
                for (int i = 0; i < 3; i++)
                {
                    threads.Add(new Thread(speedtest.UploadSpeedProc));
                    threads[i].Start(new SpeedtestParameter(UploadUrl(TestServers.Entry(server)), 3000));
                }
                // About 300 ms of uploading before the threads are told to stop.
                Thread.Sleep(300);
                speedtest.StopThreads = true;
                threads.ForEach(thread => Assert.True(thread.Join(10000)));

                Assert.True(speedtest.TotalBytesUploaded > 0);
                // Only whole 32768-byte buffers are counted; for example, five buffers give
                // 163840, leaving no remainder.
                Assert.Equal(0, speedtest.TotalBytesUploaded % (32 * 1024));
                // The server adds a body's size only after reading it on a pool thread, so its
                // count can lag behind the client's.
                WaitFor(() => server.ReceivedBytes == speedtest.TotalBytesUploaded);
                Assert.Equal(speedtest.TotalBytesUploaded, server.ReceivedBytes);
                // Checked after every thread has joined; true means fewer than four transfers are
                // still counted on the server.
                Assert.True(ApiHelper.CheckServerHasBandwidthCapacity(TestServers.Entry(server)));
            }
            finally
            {
                ServicePointManager.DefaultConnectionLimit = connectionLimit;
                server.Stop();
            }
        }

        [Fact]
        public void PingGivesATimeForThisMachineAndMinusOneForAnUnknownHost()
        {
            // The loopback address is expected to give a time of zero or more.
            Assert.True(InternetSpeedtest.GetPing("127.0.0.1", 1, 1000, 0) >= 0);
            // A label of 64 characters is refused by the resolver itself, so no lookup leaves the machine.
            Assert.Equal(-1, InternetSpeedtest.GetPing(new string('a', 64) + ".invalid", 1, 1000, 0));
        }

        [Fact]
        public void CurrentSpeedSumsTheThreadsFirstAndThenGivesTheRateSinceTheLastEntry()
        {
            var speedtest = new InternetSpeedtest();
            var list = new List<CurrentSpeedData>();
            var data = new Dictionary<int, SpeedtestData>();
            // With no thread data there is nothing to add: false, and the list stays empty.
            Assert.False(speedtest.GetCurrentSpeed(list, data));
            Assert.Empty(list);

            data[1] = new SpeedtestData(100, 1000);
            data[2] = new SpeedtestData(200, 5000);
            // Started before the first entry, so its reading is at least the gap between the two
            // entries.
            var watch = Stopwatch.StartNew();
            Assert.True(speedtest.GetCurrentSpeed(list, data));
            // Each thread adds bytes * 8 divided by its first value: 1000 * 8 / 100 = 80 and 5000
            // * 8 / 200 = 200, so 280.
            Assert.Equal(1000 * 8 / 100.0 + 5000 * 8 / 200.0, list[0].Speed);
            Assert.Equal(6000, list[0].Bytes);

            Thread.Sleep(100);
            data[1] = new SpeedtestData(300, 26000);
            Assert.True(speedtest.GetCurrentSpeed(list, data));
            double elapsed = watch.Elapsed.TotalMilliseconds;
            Assert.Equal(31000, list[1].Bytes);
            // The total moves from 6000 to 31000, a step of 25000 bytes. The gap between entries
            // is at least the 100 ms sleep and at most the elapsed time, so the speed lies between
            // 200000 / elapsed and 2000.
            Assert.InRange(list[1].Speed, 25000 * 8 / elapsed, 25000 * 8 / 100.0);
        }
    }
}
