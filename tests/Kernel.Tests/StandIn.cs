using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Kernel.Tests
{
    internal static class StandIn
    {
        /// <summary>
        /// Starts the server stand-in in-process on a free loopback port, on a copy of its shipped data.
        /// </summary>
        public static DSAServer.Server Start(string dataFile, string staticRoot)
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DSAServer.xml"), dataFile, true);
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var server = new DSAServer.Server(port, dataFile, staticRoot);
            server.Start();
            return server;
        }
    }
}
