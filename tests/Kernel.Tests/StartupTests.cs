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
        public static readonly List<string> Started = new List<string>();

        public static void Plain() { Started.Add("Plain"); }

        [MainMethod(StartupPriority.FirstAsynchronized)]
        public static void First() { Started.Add("First"); }

        [ApplicationMain]
        public static void App() { Started.Add("App"); }

        [MainMethod("Alpha"), Dependency("Zeta")]
        public static void Alpha() { Started.Add("Alpha"); }

        [MainMethod("Zeta")]
        public static void Zeta() { Started.Add("Zeta"); }

        [MainMethod("LoopA"), Dependency("LoopB")]
        public static void LoopA() { Started.Add("LoopA"); }

        [MainMethod("LoopB"), Dependency("LoopA")]
        public static void LoopB() { Started.Add("LoopB"); }
    }

    /// <summary>J6: module loading, entry points started by priority and dependency.</summary>
    public class StartupTests
    {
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

            Assert.Equal(new[] { "First", "App", "Zeta", "Alpha", "Plain" }, StartupEntries.Started);
        }

        [Fact]
        public void CircularDependencyStopsTheStart()
        {
            LoadModuleWith("LoopA", "LoopB");

            Assert.Throws<ModuleStartupException>(() => new FISCA.Tasks.InitModules().Execute());
            Assert.Empty(StartupEntries.Started);
        }
    }
}
