/*
 * Loads the FISCA assembly at run time and hands control to it. If the running runtime is older
 * than 4.0, it instead asks the user to install a newer .NET Framework. The assembly is read from
 * the kernel folder when it exists there, and otherwise from the startup folder. Its AppInfo is
 * built by reflection from an update address, an optional icon and an optional logo, and is given
 * the diagnostics flag from Program. It is then passed to the static ApplicationStarter.Run.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;

namespace drarelix
{
    #region starter

    /// <summary>
    /// 用來啟動 FISCA.ApplicationStarter 的小舖仔
    /// </summary>
    public static class FISCAStarter
    {
        /// <summary>
        /// 開始執行主程式
        /// </summary>
        public static void Start()
        {
            Version fw4 = new Version("4.0");

            Version current = Environment.Version;

            #region 檢查執行環境 .Net Framework

            // Environment.Version is the version of the common language runtime in use, so any 4.x
            // runtime takes this branch and earlier runtimes get the install prompt.
            if (current >= fw4)
            {
                #region fisca.dll

                // 舊版在 ApplicationStarter 底下，新版在kernel裡的fisca.dll 的資料夾裡。
                string fiscaPath = string.Empty;

                // 是不是支援新路徑設定 (即檢查 kernel 資料夾裡是否有 fisca.dll )
                if (File.Exists(Path.Combine(Application.StartupPath, "kernel\\FISCA.dll")))
                    fiscaPath = Path.Combine(Application.StartupPath, "kernel\\FISCA.dll");
                //如果沒有再檢查舊路徑是不是有 fisca.dll, 舊版檢查方式這樣即可，不用再檢查是否存在與否
                //因為 Windows 找不到檔案會報錯
                else
                    fiscaPath = Path.Combine(Application.StartupPath, "FISCA.dll"); 
                #endregion

                // 找執行用的類別
                System.Reflection.Assembly fisca = System.Reflection.Assembly.LoadFrom(fiscaPath);
                string infoName = "FISCA.AppInfo";
                string starterName = "FISCA.ApplicationStarter";

                // Assembly.GetType returns null when no type has this name; the type is needed
                // below to find the DiagnosticsMode property and the Run overload.
                Type appInfo = fisca.GetType(infoName);

                string iconPath = Path.Combine(Program.KernelPath, "drarelix.ico");
                System.Drawing.Icon iconInfo = null;
                // Icon and logo are optional: a missing file leaves null, which is passed to the
                // AppInfo constructor as is.
                if (File.Exists(iconPath))
                    iconInfo = new System.Drawing.Icon(iconPath);

                string logoPath = Path.Combine(Program.KernelPath, "drarelix_logo.png");
                System.Drawing.Bitmap logoBitmap = null;
                if (File.Exists(logoPath))
                    logoBitmap = new System.Drawing.Bitmap(Path.Combine(Program.KernelPath, "drarelix_logo.png"));

                // The argument order must match an AppInfo constructor taking update address, icon
                // and logo; CreateInstance chooses the constructor from these values and matches
                // the type name ignoring case.
                object[] infoParams = new object[] { GetKernelUpdateUrl(), iconInfo, logoBitmap };
                object info = fisca.CreateInstance(
                    infoName, 
                    true,
                    System.Reflection.BindingFlags.CreateInstance, 
                    null, 
                    infoParams,
                    null, 
                    null
                 );

                var diag = appInfo.GetProperty("DiagnosticsMode");
                // Set after construction from Program.DiagnosticsMode, which Main sets before
                // starting the system.
                diag.SetValue(info, Program.DiagnosticsMode, null);

                Type starter = fisca.GetType(starterName);
                MethodInfo method = starter.GetMethod("Run", new Type[] { appInfo });
                // Invoked with a null target, so Run must be static; this call lasts as long as
                // Run does, and exceptions from Run arrive wrapped in TargetInvocationException.
                method.Invoke(null, new object[] { info });
            }
            #endregion

            #region 尚未安裝 .Net Framework 4.0

            else
            {
                string url = "http://www.microsoft.com/downloads/details.aspx?FamilyID=9cfb2d51-5ff4-4491-b0e5-b386f32c0992&displayLang=zh-tw";

                string msg = string.Format("此版本的 drarelix 需要最新版的 .Net Framework，\n按下「是」連線到微軟網站下載安裝。\n\n※ drarelix 不支援精簡版 .Net，請安裝完整版。", url);

                // Only Yes opens the download page in the default handler; No just returns, so the
                // program ends without starting FISCA.
                DialogResult result = System.Windows.Forms.MessageBox.Show(msg, Application.ProductName, MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                    Process.Start(url);
            }
            #endregion
        }

        #region private members

        /// <summary>
        /// Returns the whole text of options/update.source under the startup folder, including any
        /// trailing newline, when that file exists, or a fixed default address otherwise.
        /// </summary>
        private static string GetKernelUpdateUrl()
        {
            string updateSrc = Path.Combine(Application.StartupPath , "options/update.source");

            if (File.Exists(Path.Combine(Application.StartupPath, "options/update.source")))
                return File.ReadAllText(updateSrc);
            else
                return "http://update.example/onlineupdate/FISCAPlatform/FiscaKernelAE/app.xml";
        }
        #endregion
    }
    #endregion
}
