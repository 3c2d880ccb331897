// Stand-in for the speed-test server that the program picks from its server list. No such server
// can be had here, so this small HttpListener server on 127.0.0.1 answers the three calls the
// program makes: has-bandwidth-capacity.php, the download file image31 and upload.php.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class SpeedServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly long downloadSize;
        private readonly int capacity;
        private int transfers;
        private long receivedBytes;

        public int Port { get; private set; }

        /// <summary>
        /// Bytes read from the bodies of all upload.php requests so far.
        /// </summary>
        public long ReceivedBytes
        {
            get { return Interlocked.Read(ref receivedBytes); }
        }

        /// <summary>
        /// Starts on a free port. downloadSize is the size of image31; capacity is how many
        /// transfers (downloads and uploads) it takes at once before it reports itself overloaded.
        /// </summary>
        public static SpeedServer Start(long downloadSize, int capacity)
        {
            var server = new SpeedServer(downloadSize, capacity);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            server.Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server.listener.Prefixes.Add("http://127.0.0.1:" + server.Port + "/");
            server.listener.Start();
            new Thread(server.Accept) { IsBackground = true }.Start();
            return server;
        }

        private SpeedServer(long downloadSize, int capacity)
        {
            this.downloadSize = downloadSize;
            this.capacity = capacity;
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }
            catch (Exception)
            {
                // The listener was closed.
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            HttpListenerResponse response = context.Response;
            try
            {
                if (path.EndsWith("/has-bandwidth-capacity.php"))
                {
                    int overloaded = Volatile.Read(ref transfers) >= capacity ? 1 : 0;
                    Reply(response, 200, "{\"overloaded\":" + overloaded + "}");
                }
                else if (path.EndsWith("image31"))
                {
                    Transfer(() => SendDownload(response));
                }
                else if (path.EndsWith("upload.php"))
                {
                    Transfer(() =>
                    {
                        long read = ReadBody(context.Request.InputStream);
                        Interlocked.Add(ref receivedBytes, read);
                        Reply(response, 200, read.ToString());
                    });
                }
                else
                {
                    Reply(response, 404, "Not found: " + path);
                }
            }
            catch (Exception)
            {
                // The client went away in the middle of a transfer.
                response.Abort();
            }
        }

        /// <summary>
        /// Counts the download or upload in the transfers in progress while it runs.
        /// </summary>
        private void Transfer(Action work)
        {
            Interlocked.Increment(ref transfers);
            try
            {
                work();
            }
            finally
            {
                Interlocked.Decrement(ref transfers);
            }
        }

        private void SendDownload(HttpListenerResponse response)
        {
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = downloadSize;
            byte[] buffer = new byte[32 * 1024];
            long left = downloadSize;
            using (Stream output = response.OutputStream)
            {
                while (left > 0)
                {
                    int count = (int)Math.Min(buffer.Length, left);
                    output.Write(buffer, 0, count);
                    left -= count;
                }
            }
        }

        private static long ReadBody(Stream input)
        {
            byte[] buffer = new byte[32 * 1024];
            long total = 0;
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                total += read;
            }
            return total;
        }

        private static void Reply(HttpListenerResponse response, int status, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = "text/plain; charset=utf-8";
            response.ContentLength64 = body.Length;
            using (Stream output = response.OutputStream)
            {
                output.Write(body, 0, body.Length);
            }
        }
    }
}
