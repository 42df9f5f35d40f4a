/*
 * Wraps one startup method found by reflection. The constructor reads the method's
 * MainMethodAttribute for name and priority, and its DependencyAttribute names. Start then invokes
 * the static, parameterless method once and times it. A successful start takes the next number
 * from a counter shared by all points, so StartupOrder follows finishing order. A failure is
 * stored in Error and written out instead of thrown.
 */
namespace FISCA
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// 啟動點。
    /// </summary>
    public class StartupPoint
    {
        /// <summary>
        /// Hands out consecutive startup orders starting at zero: the first routine to finish gets
        /// 0, the next 1, and so on. Static, so it locks the type and guards the one static counter
        /// for every point.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static int GetStartupCountNext()
        {
            int value = StartupCount;
            StartupCount = value + 1;
            return value;
        }

        /// <summary>
        /// Read and written only by GetStartupCountNext, so it also equals how many points have
        /// started without error so far.
        /// </summary>
        private static int StartupCount { get; set; }

        internal StartupPoint(MethodInfo method)
        {
            this.Method = method;
            this.Dependencies = new List<string>();

            this.IsInitialized = false;
            this.Name = string.Empty;
            this.StartupElapsed = TimeSpan.Zero;
            this.Priority = StartupPriority.MiddleSynchronized;

            // Only the first MainMethodAttribute is used. Without one, the point keeps an empty
            // name, MiddleSynchronized priority, no dependencies and IsFirstRequired false.
            var mainMethod = this.Method.GetCustomAttributes(typeof(MainMethodAttribute), false);
            var depedencies = this.Method.GetCustomAttributes(typeof(DependencyAttribute), false);

            if (mainMethod.Length > 0)
            {
                var attr = mainMethod[0] as MainMethodAttribute;
                this.Name = attr.Name;
                this.Priority = attr.Priority;
                // True only when the attribute found is an ApplicationMainAttribute.
                this.IsFirstRequired = attr is ApplicationMainAttribute;

                foreach (DependencyAttribute dependency in depedencies)
                {
                    this.Dependencies.Add(dependency.MainName);
                }
            }
        }

        /// <summary>
        /// 取得是否需先初始化。
        /// </summary>
        public bool IsFirstRequired { get; private set; }

        /// <summary>
        /// 取得啟動點名稱。
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 取得相依的啟動點名稱清單。
        /// </summary>
        public IList<string> Dependencies { get; private set; }

        /// <summary>
        /// 取得啟動點 C# 副程式。
        /// </summary>
        public MethodInfo Method { get; private set; }

        /// <summary>
        /// 取得啟動點 C# 副程式所在組件。
        /// </summary>
        public Assembly Assembly
        {
            get
            {
                return this.Method.ReflectedType.Assembly;
            }
        }

        /// <summary>
        /// 取得啟動時間輪廓。
        /// </summary>
        public TimeSpan StartupElapsed { get; private set; }

        /// <summary>
        /// 取得啟動順序。
        /// </summary>
        public int StartupOrder { get; private set; }

        /// <summary>
        /// 初始化執行中是否拋出例外狀況。
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        /// 取得啟動優先等級。
        /// </summary>
        public StartupPriority Priority { get; private set; }

        internal void Start()
        {
            if (IsInitialized)
            {
                return;
            }

            try
            {
                if (RTContext.IsDiagMode)
                {
                    Console.WriteLine("啟動：{0} ({1})", this.ToString(), this.TrimBaseDirectory());
                }

                // Set before the call, so a method that throws is still marked and a second Start
                // does not run it again.
                this.IsInitialized = true;

                /*啟動程序*/
                Stopwatch sw = Stopwatch.StartNew();
                // Invoked with a null target and no arguments, so the method must be static and
                // parameterless. An exception it throws arrives wrapped in a
                // TargetInvocationException, and that wrapper is what Error keeps.
                this.Method.Invoke(null, null);
                sw.Stop();

                this.StartupElapsed = sw.Elapsed;
                this.Error = null;
                // Reached only when the call returns, so a failed point leaves StartupOrder at its
                // default and uses up no number.
                this.StartupOrder = GetStartupCountNext();
            }
            catch (Exception ex)
            {
                this.Error = ex;
                RTOut.WriteError(ex);
            }
        }

        /// <summary>
        /// Removes every occurrence of the base directory plus a backslash from the assembly path;
        /// for an assembly at BaseDirectory\Modules\A.dll it returns Modules\A.dll.
        /// </summary>
        private string TrimBaseDirectory()
        {
            string location = this.Assembly.Location;
            string baseDir = RTContext.BaseDirectory + "\\";
            return location.Replace(baseDir, string.Empty);
        }

        private bool IsInitialized { get; set; }

        /// <summary>
        /// 取得此物件的簡易字串表示法。
        /// </summary>
        /// <returns>簡易字串。</returns>
        public override string ToString()
        {
            string[] infos = this.Assembly.GetName().FullName.Split(',');

            if (string.IsNullOrWhiteSpace(this.Name))
            {
                return string.Format("{0}, {1}", infos[0], infos[1]);
            }
            else
            {
                return string.Format("{0}, {1} <{2}>", infos[0], infos[1], this.Name);
            }
        }
    }
}
