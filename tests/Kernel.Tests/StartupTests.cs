/*
 * Tests module startup with a temporary module whose Startup.xml names entry points of
 * StartupEntries, which InitModules then runs. Each entry appends its own name to the shared
 * Started list, so the list shows the order in which entries ran. LoadModuleWith must run first in
 * each test, because it installs the module and clears the list.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using FISCA;
using Xunit;

namespace Kernel.Tests
{
    /// <summary>Entry points the module of StartupTests names in its Startup.xml.</summary>
    public static class StartupEntries
    {
        /// <summary>
        /// Shared by every entry and cleared by LoadModuleWith. Because it is static, tests that
        /// use it must not run at the same time.
        /// </summary>
        public static readonly List<string> Started = new List<string>();

        /// <summary>
        /// Carries no attribute; in the first test it runs after every attributed entry.
        /// </summary>
        public static void Plain() { Started.Add("Plain"); }

        [MainMethod(StartupPriority.FirstAsynchronized)]
        public static void First() { Started.Add("First"); }

        [ApplicationMain]
        public static void App() { Started.Add("App"); }

        /// <summary>
        /// Alpha names Zeta as its dependency, so Zeta must run before it.
        /// </summary>
        [MainMethod("Alpha"), Dependency("Zeta")]
        public static void Alpha() { Started.Add("Alpha"); }

        [MainMethod("Zeta")]
        public static void Zeta() { Started.Add("Zeta"); }

        /// <summary>
        /// LoopA and LoopB depend on each other and form a cycle.
        /// </summary>
        [MainMethod("LoopA"), Dependency("LoopB")]
        public static void LoopA() { Started.Add("LoopA"); }

        [MainMethod("LoopB"), Dependency("LoopA")]
        public static void LoopB() { Started.Add("LoopB"); }

        /// <summary>
        /// Chain1 through Chain6 each depend on the next one, so a valid order runs Chain6 first
        /// and Chain1 last.
        /// </summary>
        [MainMethod("Chain1"), Dependency("Chain2")] public static void Chain1() { Started.Add("Chain1"); }
        [MainMethod("Chain2"), Dependency("Chain3")] public static void Chain2() { Started.Add("Chain2"); }
        [MainMethod("Chain3"), Dependency("Chain4")] public static void Chain3() { Started.Add("Chain3"); }
        [MainMethod("Chain4"), Dependency("Chain5")] public static void Chain4() { Started.Add("Chain4"); }
        [MainMethod("Chain5"), Dependency("Chain6")] public static void Chain5() { Started.Add("Chain5"); }
        [MainMethod("Chain6")] public static void Chain6() { Started.Add("Chain6"); }
    }

    /// <summary>Module loading, entry points started by priority and dependency.</summary>
    public class StartupTests
    {
        /// <summary>
        /// Writes a Startup.xml with one Main element per method. Each element names the test
        /// assembly's path, the StartupEntries type and the method, separated by commas. The module
        /// in a fresh temporary folder becomes the only module in RTContext.Modules.
        /// </summary>
        private static void LoadModuleWith(params string[] methods)
        {
            string folder = Path.Combine(Path.GetTempPath(), "kernel-tests-module-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string assembly = typeof(StartupEntries).Assembly.Location;
            var startup = new XElement("Startup");
            foreach (string method in methods)
                startup.Add(new XElement("Main", new XAttribute("Method", assembly + ", " + typeof(StartupEntries).FullName + ", " + method)));
            startup.Save(Path.Combine(folder, "Startup.xml"));

            RTContext.Modules = new ModuleCollection(new List<Module> { new Module { InstallFolder = folder } });
            StartupEntries.Started.Clear();
        }

        [Fact]
        public void EntryPointsStartByPriorityThenDependency()
        {
            LoadModuleWith("Plain", "Alpha", "Zeta", "App", "First");

            new FISCA.Tasks.InitModules().Execute();

            // FirstAsynchronized runs first, then the ApplicationMain entry, then the named
            // entries with dependencies first, then the plain one. Zeta runs before Alpha even
            // though it is listed after it.
            Assert.Equal(new[] { "First", "App", "Zeta", "Alpha", "Plain" }, StartupEntries.Started);
        }

        [Fact]
        public void ManyDependencyVisitsWithoutACycleStart()
        {
            // 17 visits in all (the chain is walked again from each of its points), no chain deeper than 6.
            LoadModuleWith("Alpha", "Zeta", "Chain1", "Chain2", "Chain3", "Chain4", "Chain5", "Chain6");

            new FISCA.Tasks.InitModules().Execute();

            // Each entry runs exactly once, even though several chains reach it.
            Assert.Equal(new[] { "Zeta", "Alpha", "Chain6", "Chain5", "Chain4", "Chain3", "Chain2", "Chain1" }, StartupEntries.Started);
        }

        [Fact]
        public void CircularDependencyStopsTheStart()
        {
            LoadModuleWith("LoopA", "LoopB");

            // The cycle is found before any entry runs, so nothing is recorded.
            Assert.Throws<ModuleStartupException>(() => new FISCA.Tasks.InitModules().Execute());
            Assert.Empty(StartupEntries.Started);
        }
    }
}
