/*
 * Starts the application folder named by the first command-line argument through AppLauncher.Run.
 */
using System;

namespace FISCA.Launcher
{
    /// <summary>
    /// AppLauncher.exe &lt;應用程式資料夾&gt;：從核心資料夾啟動該資料夾的 FApplication。
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            FISCA.AppLauncher.Run(args[0]);
        }
    }
}
