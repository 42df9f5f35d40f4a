using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using FISCA;
using FISCA.Authentication;
using FISCA.Deployment;
using FISCA.DSAClient;
using FISCA.Internal;
using Xunit;

namespace Kernel.Tests
{
    /// <summary>
    /// The diagnostics arguments (options/diagarguments.xml), the server's app list changed
    /// through Module, and the licence service, against the server stand-in started in-process.
    /// </summary>
    public class DiagTests : IDisposable
    {
        private readonly DSAServer.Server Server;
        private readonly string DataFile = Path.GetTempFileName();
        private string AccessPoint { get { return Server.BaseUrl + "/service/shared"; } }

        public DiagTests()
        {
            // xunit builds a new instance for each test, so each test gets its own server and its
            // own empty temp data file.
            Server = StandIn.Start(DataFile, Path.GetTempPath());
        }

        public void Dispose()
        {
            Server.Stop();
            File.Delete(DataFile);
            File.Delete(Path.Combine(RTContext.OptionsPath, "diagarguments.xml"));
            RTContext.IsDiagMode = false;
            RTContext.DiagArgs = new DiagArguments();
        }

        private static void UseDiagArguments(XElement arguments)
        {
            Directory.CreateDirectory(RTContext.OptionsPath);
            arguments.Save(Path.Combine(RTContext.OptionsPath, "diagarguments.xml"));
            RTContext.IsDiagMode = true;
            // Replaced after the file is written and IsDiagMode is set; the constant tests read
            // from it right after this call.
            RTContext.DiagArgs = new DiagArguments();
        }

        private static XElement Url(string url, params object[] attributes)
        {
            // Builds an Url element with the given attributes and the URL as its text; with no
            // attributes it is a bare Url element.
            return new XElement("Url", attributes, url);
        }

        [Fact]
        public void DiagnosticsModeTakesTheModuleListFromTheArguments()
        {
            DSAServices.Login(AccessPoint, "demo", "demo1234");
            UseDiagArguments(new XElement("Diagnostics",
                new XElement("Module",
                    Url("http://update.example/modules/school/Base/app.xml", new XAttribute("AccessPoint", AccessPoint), new XAttribute("Enabled", "true"), new XAttribute("VersionOption", "Beta")),
                    Url("http://update.example/modules/other/Elsewhere/app.xml", new XAttribute("AccessPoint", "other.school"), new XAttribute("Enabled", "true")),
                    Url("http://update.example/modules/school/Off/app.xml", new XAttribute("AccessPoint", AccessPoint))),
                new XElement("AddModule",
                    Url("http://update.example/modules/extra/Tool/app.xml", new XAttribute("Enabled", "true"), new XAttribute("AutoUpdate", "false")),
                    new XElement("Folder", new XAttribute("Enabled", "true"), "MyWork"),
                    new XElement("Folder", "NotEnabled"))));

            new FISCA.Tasks.ReceiveModuleList().Execute();

            Module[] modules = RTContext.Modules.ToArray();
            // Expected list, traced: Base is kept (this access point, Enabled); Elsewhere is
            // dropped (another access point); Off is dropped (no Enabled). From AddModule, Tool
            // and the MyWork folder are kept and NotEnabled is dropped. defaultmodules comes last.
            Assert.Equal(new[]
            {
                Path.Combine(RTContext.ModulesPath, "Base"),
                Path.Combine(RTContext.AddModulesPath, "Tool"),
                Path.Combine(RTContext.AddModulesPath, "MyWork"),
                Path.Combine(RTContext.BaseDirectory, "defaultmodules"),
            }, modules.Select(m => m.InstallFolder));
            // Base has no AutoUpdate attribute yet is auto-updated. Tool has no VersionOption and
            // gets Stable, and AutoUpdate="false" turns updating off. Only AddModule entries count
            // as additions.
            Assert.Equal(VersionOption.Beta, modules[0].VersionOption);
            Assert.True(modules[0].IsAutoUpdate);
            Assert.False(modules[0].IsAddition);
            Assert.Equal(VersionOption.Stable, modules[1].VersionOption);
            Assert.False(modules[1].IsAutoUpdate);
            Assert.True(modules[1].IsAddition);
        }

        [Fact]
        public void ConstantsComeFromDiagnosticsConstant()
        {
            UseDiagArguments(new XElement("Diagnostics", new XElement("DiagnosticsConstant",
                new XElement("Constant", new XAttribute("Name", "ServiceUrl"), "http://127.0.0.1:8080/"),
                new XElement("Constant", new XAttribute("Name", "Empty")))));

            Assert.Equal("http://127.0.0.1:8080/", RTContext.GetConstant("ServiceUrl"));
            // A Constant with no text reads as "" but counts as defined. An unknown name also
            // reads as "", so only ConstantDefined tells the two apart.
            Assert.Equal("", RTContext.GetConstant("Empty"));
            Assert.True(RTContext.ConstantDefined("Empty"));
            Assert.Equal("", RTContext.GetConstant("Missing"));
            Assert.False(RTContext.ConstantDefined("Missing"));
        }

        [Fact]
        public void OutsideDiagnosticsModeNoConstantIsDefined()
        {
            // Set here so this test does not depend on what earlier tests left in the static
            // context.
            RTContext.IsDiagMode = false;
            RTContext.DiagArgs = new DiagArguments();

            Assert.Equal("", RTContext.GetConstant("ServiceUrl"));
            Assert.False(RTContext.ConstantDefined("ServiceUrl"));
        }

        [Fact]
        public void SystemAdminAddsSetsAndRemovesServerApps()
        {
            DSAServices.Login(AccessPoint, "sysadmin", "sysadmin1234");

            // InsertApp returns the new app's ID, which is used to find it in the installed list.
            string id = Module.InsertApp("http://update.example/modules/school/Grades/app.xml", "Beta");
            Module grades = Module.GetInstallModuleList().Single(m => m.Identify == id);
            Assert.Equal(VersionOption.Beta, grades.VersionOption);
            Assert.Equal(Path.Combine(RTContext.ModulesPath, "Grades"), grades.InstallFolder);

            Module.UpdateAppVersionOption(ModuleManager.VersionOptionRequest(new[] { id }, "Alpha"));
            Assert.Equal(VersionOption.Alpha, Module.GetInstallModuleList().Single(m => m.Identify == id).VersionOption);

            Module.DeleteApp(id);
            // After DeleteApp, that ID no longer appears among the global apps.
            Assert.DoesNotContain(Module.ListGlobalApps().Elements(), app => (string)app.Attribute("ID") == id);
        }

        [Fact]
        public void TheLicenceServiceRefusesEvenASystemAdmin()
        {
            DSAServices.Login(AccessPoint, "sysadmin", "sysadmin1234");

            // Even when signed in as sysadmin, listing devices and adding this machine must both
            // throw DSAServerException.
            Assert.Throws<DSAServerException>(() => LicenseDeviceManager.ListDevices());
            Assert.Throws<DSAServerException>(() => LicenseDeviceManager.AddDevice(Environment.MachineName, LicenseDeviceManager.GetDeviceCode()));
        }
    }
}
