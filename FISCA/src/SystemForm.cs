/*
 * Opens the system's management windows. Most are modal dialogs on the calling thread, and the
 * feature code viewer is modeless. The service tracer and the console each get their own STA
 * thread, except under Mono, where OneUIThread makes them modeless windows on the calling thread.
 * The console form receives text through the WriteLineOut event of RTContext.RTOutWriter and stays
 * subscribed while it is open.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using FISCA.DSAClient;
using FISCA.Internal;

namespace FISCA
{
    /// <summary>
    /// 提供整個系統內共用的管理介面。
    /// </summary>
    public static class SystemForm
    {
        /// <summary>
        /// 顯示系統更新進度。
        /// </summary>
        public static void PopupUpdatingProgress()
        {
            new Internal.UpdatingListForm().ShowDialog();
        }

        /// <summary>
        /// 顯示系統授權碼管理。
        /// </summary>
        public static void PopupLicenseManager()
        {
            new FISCA.Internal.LicenseDeviceManager().ShowDialog();
        }

        /// <summary>
        /// 顯示模組管理員。
        /// </summary>
        public static void PopupModuleManager()
        {
            new Internal.ModuleManager().ShowDialog();
        }

        /// <summary>
        /// 顯示關於。
        /// </summary>
        public static void PopupAbout()
        {
            new Internal.AboutInformation().ShowDialog();
        }

        /// <summary>
        /// 顯示服務追蹤器。
        /// </summary>
        public static void PopupServiceTracer()
        {
            // Captured before any new thread starts, so the tracer receives the thread that called
            // this method.
            var main = System.Threading.Thread.CurrentThread;
            if (OneUIThread)
            {
                new Internal.ServiceTracer(main, Connection.DefaultHttpManager).Show();
                return;
            }

            // Without Mono the tracer runs modally on a new thread, where ShowDialog keeps its own
            // message loop; the thread is set to STA before Start, as Windows Forms requires.
            System.Threading.Thread thread = new Thread((x) =>
            {
                new Internal.ServiceTracer(main, Connection.DefaultHttpManager).ShowDialog();
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void PopupConsole()
        {                        
            if (OneUIThread)
            {
                RTConsoleForm form = new RTConsoleForm(RTContext.RTOutWriter);
                RTContext.RTOutWriter.WriteLineOut += form.Writer_WriteLineOut;
                // Unsubscribes on close so the writer stops calling into a closed form.
                form.FormClosed += delegate { RTContext.RTOutWriter.WriteLineOut -= form.Writer_WriteLineOut; };
                form.Show();
                return;
            }

            var console = new System.Threading.Thread(() =>
                {
                    RTConsoleForm rtConsole = new RTConsoleForm(RTContext.RTOutWriter);
                    
                    RTContext.RTOutWriter.WriteLineOut += rtConsole.Writer_WriteLineOut;
                    
                    try
                    {
                        // Application.Run gives the console its own message loop on this thread;
                        // exceptions from it are swallowed, and the finally block always detaches
                        // the form from the writer.
                        Application.Run(rtConsole);
                    }
                    catch
                    {}
                    finally
                    {
                        RTContext.RTOutWriter.WriteLineOut -= rtConsole.Writer_WriteLineOut;
                    }
                });
            
            console.SetApartmentState(ApartmentState.STA);
            console.Start();

            // Each call adds a handler that aborts the console thread when a thread with a message
            // loop exits while RTContext reports the UI thread as current; any exception from
            // Abort is ignored.
            Application.ThreadExit += delegate(object sender, EventArgs args)
            {
                if (RTContext.IsCurrentOnUIThread)
                {
                    try
                    {
                        console.Abort();
                    }
                    catch
                    {
                    }
                }
            };
        }

        /// <summary>
        /// Under Mono, System.Drawing (libgdiplus, cairo) and the X11 driver are not safe for windows
        /// on several threads: fonts break, a scroll hangs or the process aborts. There the console and
        /// the tracer share the calling (UI) thread instead of running on threads of their own.
        /// </summary>
        private static readonly bool OneUIThread = Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// 顯示功能(流程)代碼之檢視工具。
        /// </summary>
        public static void PopupFeatureCodeViewer()
        {
            new FISCA.Permission.UI.FeatureCodeViewer().Show();
        }

        /// <summary>
        /// 顯示更新紀錄。
        /// </summary>
        public static void PopupUpdateHistory()
        {
            new FISCA.Internal.UpdateHistoryForm().ShowDialog();
        }
    }
}
