/*
 * Tests the application launcher, its assembly resolver and its duplicate-library detector against
 * libraries compiled at run time. Compile builds C# source into a DLL in a fresh temp folder, and
 * AppFolder adds an app.xml whose EntryPoint names a type when one is given. The Apps classes
 * throw from Run, so each launch test reads the app's report from the exception that reaches the
 * test. The report holds five space-separated fields: the class name, whether ServiceProvider is
 * set, whether Current is the app, whether StartupPath matches the working directory, and the name
 * AssemblyResolve received.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reflection;
using FISCA;
using Microsoft.CSharp;
using Xunit;

namespace Core.Tests
{
    public class AppLauncherTests
    {
        // Run reports through an exception (it crosses back from the app's AppDomain) what the
        // start gave it, and what reached AssemblyResolve for a library nobody can find.
        const string Apps = @"using System; using FISCA;
public class AppA : FApplication {
    protected override void Run() {
        string asked = null;
        AssemblyResolve += (s, e) => { asked = e.Name; return null; };
        try { System.Reflection.Assembly.Load(""NoSuchLib""); } catch (System.IO.FileNotFoundException) { }
        throw new Exception(string.Join("" "", GetType().Name, ServiceProvider != null, Current == this, StartupPath.TrimEnd('/') == Environment.CurrentDirectory, asked));
    }
    protected override void Activate() { }
    protected override void Shutdown() { }
}
public class AppB : AppA { }
public class NoCtor : AppA { public NoCtor(int x) { } }
public class Plain { }
";

        /// <summary>
        /// References only System.dll and the assembly that defines FApplication, so test sources
        /// may use FISCA types but nothing beyond System. Returns the folder rather than the DLL
        /// path, so calls chain into AppFolder or NonManagedBeside.
        /// </summary>
        static string Compile(string folder, string name, string source)
        {
            // The DLL is written into this folder, so the folder must exist before compiling;
            // CreateDirectory does nothing if it is already there.
            Directory.CreateDirectory(folder);
            var options = new CompilerParameters(new[] { "System.dll", typeof(FApplication).Assembly.Location }, Path.Combine(folder, name + ".dll"));
            CompilerResults result = new CSharpCodeProvider().CompileAssemblyFromSource(options, source);
            // Any compile error fails the test, with every error joined by newlines into the
            // message.
            Assert.False(result.Errors.HasErrors, string.Join("\n", result.Errors.Cast<CompilerError>()));
            return folder;
        }

        /// <summary>
        /// Each call compiles into a new GUID-named temp folder, so tests never share an Apps.dll
        /// or an app.xml.
        /// </summary>
        static string AppFolder(string type, string source = Apps)
        {
            string folder = Compile(Path.Combine(Path.GetTempPath(), "coretests-" + Guid.NewGuid().ToString("N")), "Apps", source);
            // With type null no app.xml is written, and the launcher must pick the application
            // class by itself.
            if (type != null)
                File.WriteAllText(Path.Combine(folder, "app.xml"), $"<App><EntryPoint AssemblyFile='Apps.dll' Type='{type}'/></App>");
            return folder;
        }

        /// <summary>
        /// With app.xml naming AppB, AppB runs even though AppA comes first in the source. Without
        /// app.xml the report starts with AppA. Either way the other four fields must read True
        /// True True NoSuchLib.
        /// </summary>
        [Theory]
        [InlineData("AppB", "AppB True True True NoSuchLib")]
        [InlineData(null, "AppA True True True NoSuchLib")]
        public void Run_StartsTheClassOfAppXmlOrTheFirstFound(string type, string report)
        {
            // Record.Exception gives null if Run returns normally, and then ex.Message fails the
            // test with a NullReferenceException.
            Exception ex = Record.Exception(() => AppLauncher.Run(AppFolder(type)));
            Assert.Equal(report, ex.Message);
        }

        // A non-managed file named .dll beside the app, whose library moves to .exe: .dll files are read first.
        static string NonManagedBeside(string folder, string name)
        {
            // After the move, the folder's only .dll is the text file written next. The managed
            // types can then be reached only if reading native.dll fails quietly and the .exe is
            // read as well.
            File.Move(Path.Combine(folder, name + ".dll"), Path.Combine(folder, name + ".exe"));
            File.WriteAllText(Path.Combine(folder, "native.dll"), "not a managed library");
            return folder;
        }

        [Fact]
        public void Run_ScanSkipsANonManagedFile()
        {
            // Getting the same report as the case without app.xml shows that AppA was found in
            // Apps.exe after native.dll was passed over.
            Exception ex = Record.Exception(() => AppLauncher.Run(NonManagedBeside(AppFolder(null), "Apps")));
            Assert.Equal("AppA True True True NoSuchLib", ex.Message);
        }

        /// <summary>
        /// rest covers both a bare simple name and a full display name; each must resolve to the
        /// library with that simple name.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData(", Version=0.0.0.0, Culture=neutral, PublicKeyToken=null")]
        public void Resolver_FindsALibraryByNameInItsFolderThenLoaded(string rest)
        {
            // A GUID in the name keeps the library unique in the process, so no copy loaded by
            // another test can answer the lookup.
            string name = "Lib" + Guid.NewGuid().ToString("N");
            string folder = NonManagedBeside(Compile(Path.Combine(Path.GetTempPath(), "coretests-" + name), name, "public class L { }"), name);
            var resolver = new AssemblyResolver(new[] { folder });
            // The library exists only as .exe, beside the non-managed native.dll. The second,
            // identical Resolve comes after the library has been loaded and must give the same
            // name.
            Assert.Equal(name, resolver.Resolve(name + rest).GetName().Name);
            Assert.Equal(name, resolver.Resolve(name + rest).GetName().Name);
        }

        [Theory]
        [InlineData("Nope", "找不到 EntryPoint")]
        [InlineData("Plain", "找不到繼承自")]
        [InlineData("NoCtor", "無參數建構式")]
        public void Run_RefusesWhatAppXmlNames(string type, string message)
        {
            // Nope names a type absent from Apps.dll, Plain names a class not derived from
            // FApplication, and NoCtor has no parameterless constructor. Each must end in
            // ApplicationStartupException whose message holds the matching phrase ("cannot find
            // EntryPoint", "cannot find … inheriting from", "parameterless constructor").
            var ex = Assert.Throws<ApplicationStartupException>(() => AppLauncher.Run(AppFolder(type)));
            Assert.Contains(message, ex.Message);
        }

        [Fact]
        public void Run_RefusesAFolderWithoutAnApplication()
        {
            // With no app.xml and no FApplication subclass in the folder, the message must be the
            // same not-derived one that Plain gives when app.xml names it.
            var ex = Assert.Throws<ApplicationStartupException>(() => AppLauncher.Run(AppFolder(null, "public class Plain { }")));
            Assert.Contains("找不到繼承自", ex.Message);
        }

        [Fact]
        public void Detector_FindsALibraryLoadedTwice()
        {
            string root = Path.Combine(Path.GetTempPath(), "coretests-" + Guid.NewGuid().ToString("N"));
            foreach (string v in new[] { "1.0.0.0", "2.0.0.0" })
                // Load(byte[]) always adds a copy: Mono's LoadFrom hands back a loaded library of the same name.
                Assembly.Load(File.ReadAllBytes(Path.Combine(Compile(Path.Combine(root, v), "DupLib", $"[assembly: System.Reflection.AssemblyVersion(\"{v}\")] public class D {{ }}"), "DupLib.dll")));

            var detector = new AssemblyConflictDetector();
            detector.Detect();
            Assert.True(detector.HasConflict);
            Assert.Equal(2, AssemblyConflictDetector.DuplicateLoadAssemblies["DupLib"].Count);
            Assert.Contains("DupLib, Version=2.0.0.0", detector.GetConflictMessage());
        }
    }
}
