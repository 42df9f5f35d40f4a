using System;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace drarelixdiag
{
    /// <summary>
    /// Starts the same client as drarelix.exe, in diagnostics mode (options/diagarguments.xml).
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // As drarelix: EnableProxy.txt beside the exe sends the four DSA HTTP clients through
            // the system proxy.
            if (File.Exists(Path.Combine(Application.StartupPath, "EnableProxy.txt")))
            {
                FISCA.DSAClient.Connection.DefaultHttpManager.HttpSetup.WebProxy = WebRequest.DefaultWebProxy;
                FISCA.DSA.Connection.DefaultHttpClient.HttpSetup.WebProxy = WebRequest.DefaultWebProxy;
                FISCA.DSAClient.NameResolver.DefaultHttpManager.HttpSetup.WebProxy = WebRequest.DefaultWebProxy;
                FISCA.DSA.NameResolver.DefaultHttpClient.HttpSetup.WebProxy = WebRequest.DefaultWebProxy;
            }

            drarelix.Program.DiagnosticsMode = true;
            drarelix.Program.StartSystem();
        }
    }
}
