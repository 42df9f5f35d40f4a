/*
 * Starts the desktop application. Run fills the shared RTContext (UI thread, diagnostic flags, an
 * empty module collection), sets the culture, certificate checking and console logging, then
 * queues the startup tasks and enters the Windows Forms message loop on a FiscaAppContext. Tasks
 * are queued in a fixed order: kernel update, user login, module list and updates (or a fixed list
 * when options/fixmodule.list exists), assembly resolver, embedded browser, module init, built-in
 * permissions, main window. The same context object handed to StartMainWindow is the one
 * Application.Run waits on. The init-message helpers share one static MsgForm, so they do nothing
 * until ShowInitMessageForm has created it.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Net;
using System.Net.Security;

namespace FISCA
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Unwanted warning.")]
    public static class ApplicationStarter
    {
        private static AppInfo Info;
        private static Tasks.FiscaTaskManager TaskManager { get; set; }
        private static Internal.HttpTripWatcher HttpWatcher { get; set; }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Form Application")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "未使用參數")]
        [STAThread]
        public static void Run(AppInfo appInfo)
        {
            Logo = appInfo.LoginFormLogo;
            RTContext.SetUIThread();

            RTContext.IsDiagMode = appInfo.DiagnosticsMode;
            // DiagArgs is created here because the GetBoolean calls below read it.
            RTContext.DiagArgs = new DiagArguments();

            RTContext.Kernel = null;
            RTContext.Modules = new ModuleCollection();

            // The UI thread's culture becomes zh-TW, and the false argument ignores user overrides
            // from the system settings; number and date formatting on this thread follow it.
            Application.CurrentCulture = new System.Globalization.CultureInfo("zh-TW", false);

            // The callback is installed before PerformanceService, the watcher and the queued
            // tasks are set up, so the HTTP traffic they start is checked by it.
            InitSSL();

            // 先增加主控台輸出，再增加檔案輸出
            if (RTContext.IsDiagMode && RTContext.DiagArgs.GetBoolean("ReceiveConsoleOut", false))
                RTOut.ReceiveConsoleOut();
            else
                SetConsoleOutputToFile();

            // Outside diagnostic mode, RTOut.OutputCallerStackFrame is not touched and keeps
            // whatever value it already has.
            if (RTContext.IsDiagMode)
                RTOut.OutputCallerStackFrame = RTContext.DiagArgs.GetBoolean("OutputCallerStackFrame", false);

            // 開啟 SerivceTracer
            if (RTContext.IsDiagMode && RTContext.DiagArgs.GetBoolean("ShowServiceTracer", false))
                SystemForm.PopupServiceTracer();

            // Info is kept in a static field and passed to the queued tasks that need the kernel
            // URL and login data.
            Info = appInfo;

            // Records the DSA trips to log/performance-*.xml and hands them to TripStatistics.Default.
            PerformanceService.RegisterService();
            // The watcher is held in a static property, so it stays reachable for as long as the
            // process runs.
            HttpWatcher = new Internal.HttpTripWatcher(FISCA.DSAClient.Connection.DefaultHttpManager);

            // Limits concurrent HttpWebRequest connections per host to 5 for service points
            // created after this line.
            ServicePointManager.DefaultConnectionLimit = 5;

            FiscaAppContext ctx = new FiscaAppContext();

            TaskManager = new Tasks.FiscaTaskManager();
            TaskManager.QueueTask(new Tasks.UpdateKernel(Info.KernelUrl));
            TaskManager.QueueTask(new Tasks.WaitUserLogin(Info));
            // The mode depends only on whether the marker file exists; it decides which
            // module-list task is queued, and UpdateModules is skipped entirely in fixed mode.
            if (!FixModuleMode())
            {
                TaskManager.QueueTask(new Tasks.ReceiveModuleList());
                TaskManager.QueueTask(new Tasks.UpdateModules(Info));
            }
            else
            {
                TaskManager.QueueTask(new Tasks.ReceiveFixModuleList());
            }

            TaskManager.QueueTask(new Tasks.InitAssemblyResolver());
            TaskManager.QueueTask(new Tasks.InitChromeEmbed());
            TaskManager.QueueTask(new Tasks.InitModules());
            TaskManager.QueueTask(new Tasks.InitBuildInPermission());
            TaskManager.QueueTask(new Tasks.StartMainWindow(Info, ctx));

            // Blocks here running the message loop until ctx exits the thread; Run returns only
            // then.
            Application.Run(ctx);
        }

        /// <summary>
        /// Sends Console output to log/console.out under RTContext.BaseDirectory. An existing file
        /// is first copied to console.out.previous, so the previous run's output is kept. Every
        /// exception is swallowed; if one occurs before SetOut, Console output stays where it was.
        /// </summary>
        private static void SetConsoleOutputToFile()
        {
            try
            {
                string logDirectory = Path.Combine(RTContext.BaseDirectory, "log");
                if (!Directory.Exists(logDirectory)) Directory.CreateDirectory(logDirectory);
                string file = Path.Combine(logDirectory, "console.out");

                if (File.Exists(file))
                    File.Copy(file, string.Format("{0}.previous", file), true);

                // FileMode.Create truncates the old file, which is why the copy above must come
                // first. AutoFlush writes each call straight to the file, so output is not left in
                // a buffer if the process ends abruptly.
                var writer = new StreamWriter(new FileStream(Path.Combine(logDirectory, "console.out"), FileMode.Create), System.Text.Encoding.UTF8);
                writer.AutoFlush = true;
                Console.SetOut(writer);
            }
            catch (Exception)
            {

            }
        }

        public static Image Logo { get; set; }

        /// <summary>
        /// Checked against Application.StartupPath, not RTContext.BaseDirectory; only the file's
        /// existence matters here, and its content is not read.
        /// </summary>
        private static bool FixModuleMode()
        {
            return File.Exists(Path.Combine(Application.StartupPath, "options/fixmodule.list"));
        }

        #region InitMessageForm
        private static Internal.InitMessageForm MsgForm { get; set; }
        /// <summary>
        /// Each call creates a new form and overwrites MsgForm.
        /// </summary>
        internal static void ShowInitMessageForm()
        {
            MsgForm = new Internal.InitMessageForm();
            MsgForm.Show();
        }

        internal static void SetInitStepDescription(string description)
        {
            if (MsgForm != null)
                MsgForm.SetStepDescription(description);
        }

        internal static void SetInitMessage(string message)
        {
            if (MsgForm != null)
                MsgForm.SetMessage(message);
        }

        /// <summary>
        /// Clearing MsgForm after Close turns later SetInit* calls and repeated closes into no-ops.
        /// </summary>
        internal static void CloseInitMessageForm()
        {
            if (MsgForm != null)
            {
                MsgForm.Close();
                MsgForm = null;
            }
        }
        #endregion

        internal static void InitSSL()
        {
            // A server certificate is accepted only when validation reported no policy errors at
            // all; a name mismatch, chain error or missing certificate makes the HTTPS request
            // fail.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
