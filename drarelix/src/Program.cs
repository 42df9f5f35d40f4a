/*
 * Entry point that prepares Windows Forms, optionally routes FISCA DSA traffic through the system
 * proxy, briefly shows InitStyle and then starts the system. StartSystem counts other running
 * copies of the same executable file and lets the user cancel when more than one is found. In
 * every other case, including any error during that check, it calls FISCAStarter.Start, which
 * reads DiagnosticsMode and KernelPath from this class.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using FISCA;
using System.Net;
using System.Diagnostics;

namespace drarelix
{
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            //DSA 強制設定 Proxy 連接
            string ProxyTextFile = Path.Combine(Application.StartupPath, "EnableProxy.txt");
            // Only the file's presence matters, not its content; when it is present, all four DSA
            // connection and name-resolver HTTP clients use the system default proxy.
            if (File.Exists(ProxyTextFile))
            {
                FISCA.DSAClient.Connection.DefaultHttpManager.HttpSetup.WebProxy = System.Net.WebRequest.DefaultWebProxy;
                FISCA.DSA.Connection.DefaultHttpClient.HttpSetup.WebProxy = System.Net.WebRequest.DefaultWebProxy;
                FISCA.DSAClient.NameResolver.DefaultHttpManager.HttpSetup.WebProxy = System.Net.WebRequest.DefaultWebProxy;
                FISCA.DSA.NameResolver.DefaultHttpClient.HttpSetup.WebProxy = System.Net.WebRequest.DefaultWebProxy;

            }

            // Not kept in a variable: the form closes itself in its Load handler.
            new InitStyle().Show();

            // Must be set before StartSystem, because FISCAStarter copies it into AppInfo.
            DiagnosticsMode = false;
            StartSystem();
        }

        #region public attributes

        internal static bool DiagnosticsMode { get; set; }

        public static string ExecutablePath
        {
            get
            {
                // Returns the folder holding the executable, not the file path itself.
                return new FileInfo(Application.ExecutablePath).DirectoryName;
            }
        }

        public static string KernelPath
        {
            get
            {
                return Path.Combine(ExecutablePath, "kernel");
            }
        }

        #endregion

        #region private members

        internal static void StartSystem()
        {
            // 判斷是否有執行中的 drarelix
            try
            {
                Process current = System.Diagnostics.Process.GetCurrentProcess();

                // 重複啟動 drarelix 的提醒次數
                int count = 0;

                List<Process> rstProcessList = new List<Process>();
                List<Process> rptProcessList = new List<Process>();

                // Only processes named drarelix are counted, so a copy of the executable under
                // another name is missed.
                rstProcessList.AddRange(Process.GetProcessesByName("drarelix"));
                foreach (Process process in rstProcessList)
                {
                    // Skips this process so that only other instances are counted.
                    if (process.Id != Process.GetCurrentProcess().Id)
                    {
                        // Comparing full file names limits the count to instances started from the
                        // same file; reading MainModule can throw for processes that cannot be
                        // inspected, and the catch below absorbs that.
                        if (process.MainModule.FileName == current.MainModule.FileName)
                        {
                            count++;
                            rptProcessList.Add(process);
                        }
                    }
                }

                // 大於 1 支的原因當機時會剩下兩支，目前不知道哪兒設定不對，會剩下兩支
                // 重開機時用 current process id 過濾不會有問題，但是當機時不行
                if (count > 1)
                {
                    // Reached only with at least two other instances from the same file; for
                    // example, one other copy gives count 1 and starts without any prompt.
                    var folderPath = new System.IO.FileInfo(current.MainModule.FileName).DirectoryName;
                    string msg = string.Format("安裝於「{0}」資料夾的 drarelix 已經在執行中，確定要再執行一次？ \n\n(同一資料夾的 drarelix 執行一次以上會造成自動更新機制不正常)", folderPath);

                    #region 先處理重複執行 不處理放棄
                    // Answering No returns without starting; Yes falls through to
                    // FISCAStarter.Start.
                    if (System.Windows.Forms.MessageBox.Show(msg, Application.ProductName, MessageBoxButtons.YesNo) == DialogResult.No)
                        return;

                    #endregion
                }
            }
            catch
            {
                //若有不可預期的錯誤，則直接啟動。不影響正常啟動流程
            }

            // Reached when the duplicate check passes, is accepted, or throws.
            FISCAStarter.Start();
        }
        #endregion
    }
}
