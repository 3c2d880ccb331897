using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Stubs;
using Xunit;

// The tests change the process's current directory and default proxy, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galrotro.Tests
{
    static class TestServers
    {
        /// <summary>
        /// A server-list entry for the stand-in, with the keys MainWindow reads.
        /// </summary>
        public static JObject Entry(SpeedServer server)
        {
            return new JObject
            {
                { "scheme", "http" },
                { "domain", "127.0.0.1:" + server.Port },
                { "downloadFolderPath", "/files/" },
                { "uploadFolderPath", "/files/" }
            };
        }

        /// <summary>
        /// A port on 127.0.0.1 that nothing listens on.
        /// </summary>
        public static int ClosedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
