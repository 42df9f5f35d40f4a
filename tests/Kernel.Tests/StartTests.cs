/*
 * Checks the start path in two ways. One test builds an AppInfo by reflection the way the starter
 * does; the other has FiscaTaskManager run queued tasks one after another. The queue test drives
 * the manager through Pump, which processes window messages until a condition holds or time runs
 * out. Each task body records the thread it ran on.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FISCA;
using FISCA.Tasks;
using Xunit;

namespace Kernel.Tests
{
    /// <summary>What drarelix hands the kernel, and the kernel's start queue.</summary>
    public class StartTests
    {
        [Fact]
        public void StarterCreatesAppInfoByReflectionWithoutIconOrLogo()
        {
            // As FISCAStarter.Start does: by name, from runtime-typed arguments, then DiagnosticsMode.
            Assembly fisca = typeof(ApplicationStarter).Assembly;
            // The constructor is chosen from the runtime types of the arguments. The two nulls
            // match any reference-typed parameters and leave icon and logo unset.
            object info = fisca.CreateInstance("FISCA.AppInfo", true, BindingFlags.CreateInstance, null,
                new object[] { "http://update.example/app.xml", null, null }, null, null);
            fisca.GetType("FISCA.AppInfo").GetProperty("DiagnosticsMode").SetValue(info, true, null);

            AppInfo appInfo = (AppInfo)info;
            Assert.Equal("http://update.example/app.xml", appInfo.KernelUrl);
            Assert.True(appInfo.DiagnosticsMode);
            Assert.Null(appInfo.LoginFormLogo);
            // ApplicationStarter must expose a Run overload that takes exactly an AppInfo.
            Assert.NotNull(fisca.GetType("FISCA.ApplicationStarter").GetMethod("Run", new Type[] { appInfo.GetType() }));
        }

        /// <summary>
        /// A task whose body receives the task itself, so the body can keep a reference and change
        /// the task's Success later.
        /// </summary>
        private class Step : FiscaTask
        {
            private readonly Action<Step> Body;
            public Step(Action<Step> body) { Body = body; }
            public override void Execute() { Body(this); }
        }

        [Fact]
        public void TasksRunInOrderOnTheCreatingThreadAndWaitForAnUnfinishedOne()
        {
            int uiThread = Thread.CurrentThread.ManagedThreadId;
            var ran = new List<string>();
            var threads = new List<int>();
            Step waiting = null;
            var manager = new FiscaTaskManager();
            manager.QueueTask(new Step(s => { ran.Add("first"); threads.Add(Thread.CurrentThread.ManagedThreadId); }));
            // Setting Success to false leaves this task unfinished, so the next task must not
            // start.
            manager.QueueTask(new Step(s => { ran.Add("login"); waiting = s; s.Success = false; }));
            manager.QueueTask(new Step(s => { ran.Add("last"); threads.Add(Thread.CurrentThread.ManagedThreadId); }));

            Pump(() => waiting != null);
            // Pumps for the full 300 ms with no exit condition, to show that the third task does
            // not run in the meantime.
            Pump(() => false, 300);
            Assert.Equal(new[] { "first", "login" }, ran);

            // The queue goes on once the step reports success, as WaitUserLogin does after signing in.
            waiting.Success = true;
            Pump(() => ran.Count == 3);
            Assert.Equal(new[] { "first", "login", "last" }, ran);
            // Every recorded body ran on the thread that created the manager.
            Assert.All(threads, id => Assert.Equal(uiThread, id));
        }

        /// <summary>
        /// Gives up silently at the deadline, 5 s by default, so callers assert afterwards. The 10
        /// ms sleep keeps the loop from spinning.
        /// </summary>
        internal static void Pump(Func<bool> done, int milliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
