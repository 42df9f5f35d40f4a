/*
 * Process-wide static state: the UI dispatcher, folder paths under the executable's folder, the
 * module list and kernel module, diagnostics mode with its arguments, and the assembly resolver.
 * SetUIThread must run on the UI thread before IsCurrentOnUIThread, Invoke or InvokeAsync, which
 * all use the captured dispatcher. System constants come from the DiagnosticsConstant element of
 * the diagnostic arguments, so they exist only when those arguments define it. The resolve hook
 * returns null until AssemblyResolver is assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Windows.Threading;
using FISCA.Internal;
using System.Windows.Forms;

namespace FISCA
{
    /// <summary>
    /// 取得程式執行過程中的相關資訊。
    /// </summary>
    public static class RTContext
    {
        /// <summary>
        /// Created on first access to RTOutWriter.
        /// </summary>
        static private FISCA.Internal.RTOutWriter _rtout_writer = null;

        private static Dispatcher MainThread { get; set; }
 
        internal static void SetUIThread()
        { 
            // Captures the dispatcher of the calling thread; every later Invoke and InvokeAsync
            // runs on whichever thread made this call.
            MainThread = Dispatcher.CurrentDispatcher;
        }
        /// <summary>
        /// 取得目前是否執行於 UI 執行緒中。
        /// </summary>
        public static bool IsCurrentOnUIThread
        {
            get
            {
                return (MainThread.Thread == Thread.CurrentThread);
            }
        }

        /// <summary>
        /// 以同步的方式運行 UI 執行緒中的方法。
        /// </summary>
        public static object Invoke(Delegate method, params object[] args)
        {
            // Blocks until the method has run on the UI thread and returns its result.
            return MainThread.Invoke(method, args);
        }

        /// <summary>
        /// 以非同步的方式運行 UI 執行緒中的方法。
        /// </summary>
        public static DispatcherOperation InvokeAsync(Delegate method, params object[] args)
        {
            // Queues the method on the UI thread and returns at once; the returned operation can
            // be used to wait or to read the result.
            return MainThread.BeginInvoke(method, args);
        }

        #region 各種路徑屬性

        /// <summary>
        /// 系統應用程式基礎目錄
        /// </summary>
        public static string BaseDirectory
        {
            get 
            {
                // Every path below is built from the executable's folder; for an executable in
                // folder X, ModulesPath is X\modules and OptionsPath is X\options.
                return new FileInfo(Application.ExecutablePath).DirectoryName;
            }
        }
        /// <summary>
        /// 取得系統核心模組安裝路徑。
        /// </summary>
        public static string KernelPath
        {
            get 
            {
                return Path.Combine(RTContext.BaseDirectory, "kernel");
            }
        }
        /// <summary>
        /// 取得系統主要模組目錄。
        /// </summary>
        public static string ModulesPath
        {
            get 
            {
                return Path.Combine(RTContext.BaseDirectory, "modules");
            }
        }
        /// <summary>
        /// 取得補充使用模組目錄。
        /// </summary>
        public static string AddModulesPath
        {
            get
            {
                return Path.Combine(RTContext.BaseDirectory, "addmodules");
            }
        }
        /// <summary>
        /// 取得系統設定檔案目錄。
        /// </summary>
        public static string OptionsPath
        {
            get 
            {
                return Path.Combine(RTContext.BaseDirectory, "options");
            }
        }
        /// <summary>
        /// 取得系統外掛與第三方工具目錄。
        /// </summary>
        public static string ComponentsPath
        {
            get 
            {
                return Path.Combine(RTContext.BaseDirectory, "components");
            }
        }
        #endregion

        #region 存取系統常數方法

        /// <summary>
        /// 取得系統常數。
        /// </summary>
        public static string GetConstant(string name)
        {
            // Returns the text of the first constant whose Name attribute matches exactly,
            // case-sensitive. An unknown name gives an empty string, the same as a defined but
            // empty constant, so ConstantDefined is needed to tell them apart.
            foreach (XElement each in Constants())
            {
                if (each.AttributeText("Name") == name)
                    return each.Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// 確認系統常數是否已被定義。
        /// </summary>
        public static bool ConstantDefined(string name)
        {
            foreach (XElement each in Constants())
            {
                if (each.AttributeText("Name") == name)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The DiagnosticsConstant entries; none outside diagnostics mode or when the arguments
        /// have no DiagnosticsConstant.
        /// </summary>
        private static IEnumerable<XElement> Constants()
        {
            XElement constants = RTContext.DiagArgs == null ? null : DiagArgs.GetArgument("DiagnosticsConstant");
            return constants == null ? Enumerable.Empty<XElement>() : constants.Elements();
        }
        #endregion

        /// <summary>
        /// 取得生命週期模組資訊。
        /// </summary>
        public static Module Kernel { get; internal set; }

        /// <summary>
        /// 取得模組集合。
        /// </summary>
        public static ModuleCollection Modules { get; internal set; }

        /// <summary>
        /// 取得目前是否為徹底除錯模式。
        /// </summary>
        public static bool IsDiagMode { get; internal set; }

        /// <summary>
        /// 取得診斷參數。
        /// </summary>
        public static DiagArguments DiagArgs { get; internal set; }

        /// <summary>
        /// 用來解析模組 Assembly。
        /// </summary>
        internal static AssemblyResolver AssemblyResolver { get; set; }

        /// <summary>
        /// 當執行緒 Assembly 解析發生問題時。
        /// </summary>
        internal static Assembly AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Null tells the runtime this handler could not supply the assembly, which is all it
            // can answer before a resolver is assigned.
            if (AssemblyResolver == null)
                return null;

            return AssemblyResolver.Get(args.Name);
        }

        internal static FISCA.Internal.RTOutWriter RTOutWriter
        {
            get
            {
                if (_rtout_writer == null)
                    _rtout_writer = new FISCA.Internal.RTOutWriter();

                return _rtout_writer;
            }
        }
    }
}
