/*
 * Runs ApiHelper against SpeedServer instances on loopback ports, covering the bandwidth-capacity
 * check, the GET and POST helpers and the posting of scan results. Each test starts its own
 * servers and stops them in a finally block, so no listener outlives its test. The scan-result
 * test also changes the process's current directory and default proxy and restores both before it
 * deletes its folder.
 */
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;
using Stubs;
using Xunit;

namespace Galrotro.Tests
{
    public class ApiHelperTests
    {
        [Fact]
        public void ServerChoiceTakesOnlyAServerWithSpareCapacity()
        {
            // Before any transfer the server's count is 0: 0 >= 1 is false, so free replies
            // overloaded 0, while 0 >= 0 is true, so full replies overloaded 1.
            SpeedServer free = SpeedServer.Start(1000, 1);
            SpeedServer full = SpeedServer.Start(1000, 0);
            try
            {
                Assert.True(ApiHelper.CheckServerHasBandwidthCapacity(TestServers.Entry(free)));
                Assert.False(ApiHelper.CheckServerHasBandwidthCapacity(TestServers.Entry(full)));
                // A fresh entry is built so that removing "domain" leaves the entries used above
                // unchanged; without a domain the check is expected to report no capacity.
                JObject noDomain = TestServers.Entry(free);
                noDomain.Remove("domain");
                Assert.False(ApiHelper.CheckServerHasBandwidthCapacity(noDomain));
            }
            finally
            {
                free.Stop();
                full.Stop();
            }
        }

        [Fact]
        public void RequestsGiveTheBodyForOkAndNotFoundAndNothingWithoutAReply()
        {
            SpeedServer server = SpeedServer.Start(1000, 1);
            string root = "http://127.0.0.1:" + server.Port;
            try
            {
                HttpStatusCode statusCode;
                Assert.Equal("{\"overloaded\":0}", ApiHelper.SendHttpGetRequest(root + "/has-bandwidth-capacity.php", out statusCode));
                Assert.Equal(HttpStatusCode.OK, statusCode);
                // The server replies with the absolute path only, so the query string is dropped
                // and the expected body is "Not found: /missing"; the 404 body is still expected
                // back, together with its status.
                Assert.Equal("Not found: /missing", ApiHelper.SendHttpGetRequest(root + "/missing?token=x", out statusCode));
                Assert.Equal(HttpStatusCode.NotFound, statusCode);
                // Nothing listens on this port, so no reply arrives: the result is expected to be
                // null and the status left at 0.
                Assert.Null(ApiHelper.SendHttpGetRequest("http://127.0.0.1:" + TestServers.ClosedPort() + "/", out statusCode));
                Assert.Equal((HttpStatusCode)0, statusCode);

                // upload.php answers with the number of bytes it read: "é" takes two.
                Assert.Equal("10", ApiHelper.SendHttpPostRequest(root + "/upload.php", "{\"a\":\"é\"}"));
                // Unlike the GET above, a POST that gets a 404 is expected to give an empty string
                // rather than the reply's body.
                Assert.Equal("", ApiHelper.SendHttpPostRequest(root + "/missing", "{}"));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void SendScanResultsKeepsTheInstallIdInDataTxtAndAddsTheDeviceFields()
        {
            // A fresh folder ensures that data.txt is absent when SendScanResults first runs.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string oldFolder = Environment.CurrentDirectory;
            IWebProxy oldProxy = WebRequest.DefaultWebProxy;
            try
            {
                Environment.CurrentDirectory = folder;
                // The results go to a fixed host; a proxy on a closed local port keeps them here.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + TestServers.ClosedPort());

                var result = new JObject { { "Token", "abc" } };
                // The proxy port refuses every connection, so no reply comes back and the result
                // is expected to be empty.
                Assert.Equal("", ApiHelper.SendScanResults(result));
                // The first call creates data.txt in the current directory and puts the same text
                // into UniqueID.
                Assert.Equal(File.ReadAllText("data.txt"), (string)result["UniqueID"]);
                foreach (string key in new[] { "Version", "Platform", "OsVersion", "OS", "PackageName" })
                {
                    Assert.True(result.ContainsKey(key), key);
                }

                // Overwriting the file shows that the ID is read back from data.txt on each call
                // rather than made anew.
                File.WriteAllText("data.txt", "install-1");
                var second = new JObject();
                ApiHelper.SendScanResults(second);
                Assert.Equal("install-1", (string)second["UniqueID"]);
            }
            finally
            {
                WebRequest.DefaultWebProxy = oldProxy;
                // The old directory is restored before the delete, because on Windows a process's
                // current directory cannot be removed.
                Environment.CurrentDirectory = oldFolder;
                Directory.Delete(folder, true);
            }
        }
    }
}
