using System;
using System.IO;
using System.Reflection;

namespace FISCA
{
    /// <summary>
    /// 啟動一個應用程式資料夾：在以該資料夾為 BaseDirectory 的新 AppDomain 內建立 AppActivator，
    /// 取得應用程式物件，交給它 InteropServiceProvider，以核心資料夾(本組件所在資料夾)的解析器
    /// 初始化後執行。
    /// </summary>
    public static class AppLauncher
    {
        static AppLauncher()
        {
            // As AppActivator does for the app's domain: the InteropServiceProvider handed to the
            // app lives here, and must not be released while the app holds it.
            System.Runtime.Remoting.Lifetime.LifetimeServices.LeaseTime = TimeSpan.Zero;
        }

        /// <summary>
        /// 執行應用程式，直到它結束。找到重複載入的組件時(已顯示訊息)不執行並直接返回；
        /// 找不到或無法建立應用程式類別時擲回 ApplicationStartupException。
        /// </summary>
        /// <param name="appFolder">含 app.xml 或應用程式組件的資料夾。</param>
        public static void Run(string appFolder)
        {
            string kernelFile = typeof(AppActivator).Assembly.Location;
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = Path.GetFullPath(appFolder) };
            AppDomain domain = AppDomain.CreateDomain(Path.GetFileName(setup.ApplicationBase.TrimEnd(Path.DirectorySeparatorChar)), null, setup);

            // AppActivator reads the app folder from its own domain's BaseDirectory, so it is
            // created there; its kernel resolver then serves that domain from the kernel folder.
            AppActivator activator = (AppActivator)domain.CreateInstanceFromAndUnwrap(kernelFile, typeof(AppActivator).FullName, false,
                BindingFlags.Public | BindingFlags.Instance, null, new object[] { Path.GetDirectoryName(kernelFile) }, null, null);

            FApplication app = (FApplication)activator.GetAppObject();
            if (app == null) return;
            app.ServiceProvider = new InteropServiceProvider();
            app.Initialize(activator.KernelResolver);
            app.Run();
        }
    }
}
