// Stands in for the DSA application server that the client talks to: see Server.cs.
using System;
using System.IO;
using System.Threading;

namespace DSAServer
{
    static class Program
    {
        /// <summary>DSAServer.exe PORT [data file, default DSAServer.xml beside the exe] [static root, default www beside the exe]</summary>
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono DSAServer.exe PORT [DSAServer.xml] [www]");
                return 1;
            }
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            Server server = new Server(int.Parse(args[0]),
                args.Length > 1 ? args[1] : Path.Combine(baseDir, "DSAServer.xml"),
                args.Length > 2 ? args[2] : Path.Combine(baseDir, "www"));
            server.Log = Console.Out;
            server.Start();
            Console.WriteLine("DSAServer listening on {0}/ (data {1}, static files {2})", server.BaseUrl, server.DataFile, server.StaticRoot);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
