/*
 * Starts an HttpListener on a free loopback port and answers requests one by one on a background
 * task until the listener is closed. Requests counts every request. The first FailFirst requests
 * get 500; after that, a path found in Files gets its bytes and any other path gets 404. Tests set
 * FailFirst and call Put before they send requests.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Core.Tests
{
    /// <summary>
    /// A loopback HTTP server for the tests: serves Files by path, answers 404 for others and 500
    /// for the first FailFirst requests.
    /// </summary>
    sealed class TestServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly string Url;
        public int FailFirst;
        public int Requests;

        public TestServer()
        {
            // Port 0 lets the OS choose a free port; the probe is stopped so that the listener can
            // bind the same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            // HttpListener prefixes must end with a slash.
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(() => Serve());
        }

        public void Put(string path, string text) { Files[path] = Encoding.UTF8.GetBytes(text); }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                // GetContext throws once Dispose closes the listener, which ends this loop and its
                // task.
                try { ctx = listener.GetContext(); } catch { return; }
                byte[] data;
                lock (Files)
                {
                    Requests++;
                    // Requests is incremented before the check, so with FailFirst = 2, requests 1
                    // and 2 get 500 and request 3 is served.
                    if (Requests <= FailFirst) ctx.Response.StatusCode = 500;
                    else if (!Files.TryGetValue(ctx.Request.Url.AbsolutePath, out data)) ctx.Response.StatusCode = 404;
                    else ctx.Response.OutputStream.Write(data, 0, data.Length);
                }
                // Closing the response sends the status and any body, including for 500 and 404
                // with no body.
                ctx.Response.Close();
            }
        }

        public void Dispose() { listener.Close(); }
    }
}
