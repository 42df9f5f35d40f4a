/*
 * Runs the update path end to end against an HTTP server started for each test. Publish writes a
 * signed release and app manifest into the server's static folder. Update resolves them with
 * UpdateHelper, builds the padding script and runs script.exe on it. Every test gets its own
 * temporary Root, which Dispose deletes after stopping the server. The tests cover a version
 * change, a tampered manifest, repair after local changes, a script waiting for a locked file, and
 * the waiting form when an update fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using FISCA;
using FISCA.Deployment;
using FISCA.Internal;
using Xunit;

namespace Kernel.Tests
{
    /// <summary>
    /// The update path on one thread: manifests and files published in the static folder of the
    /// server stand-in, UpdateHelper writing the script, script.exe applying it.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// One key pair for the whole class signs every manifest, and its public key token goes
        /// into the app identity.
        /// </summary>
        private static readonly string Key = NewKey();
        /// <summary>
        /// A new folder for each test instance, as xUnit creates one instance per test.
        /// </summary>
        private readonly string Root = Path.Combine(Path.GetTempPath(), "updatetests-" + Guid.NewGuid().ToString("N"));
        private readonly DSAServer.Server Server;

        public UpdateTests()
        {
            Directory.CreateDirectory(Path.Combine(Root, "www"));
            Server = StandIn.Start(Path.Combine(Root, "data.xml"), Path.Combine(Root, "www"));

            // ExecuteScript starts script.exe beside FISCA.Core.dll, which the runner may load from a shadow copy.
            string core = Path.GetDirectoryName(typeof(UpdateHelper).Assembly.Location);
            if (!File.Exists(Path.Combine(core, "script.exe")))
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "script.exe"), Path.Combine(core, "script.exe"), true);
        }

        public void Dispose()
        {
            // The server is stopped before the folder is deleted, because it serves files from
            // that folder.
            Server.Stop();
            Directory.Delete(Root, true);
        }

        private static string NewKey() { using (var rsa = new RSACryptoServiceProvider(1024)) return rsa.ToXmlString(true); }

        /// <summary>
        /// SHA-1 of the bytes in Base64, the form written into each MediaFile's Digest.
        /// </summary>
        private static string Digest(byte[] data) { using (var sha1 = new SHA1Managed()) return Convert.ToBase64String(sha1.ComputeHash(data)); }

        private string AppUrl { get { return Server.BaseUrl + "/mod/app.xml"; } }

        /// <summary>Publishes a signed release of the files (path -> text) as www/mod/app.xml and www/mod/stable/.</summary>
        private ReleaseManifest Publish(string version, Dictionary<string, string> files)
        {
            string stable = Path.Combine(Root, "www", "mod", "stable");
            // Removing the previous release first means files left out of this version are no
            // longer on the server.
            if (Directory.Exists(stable)) Directory.Delete(stable, true);
            ReleaseManifest release = new ReleaseManifest { Version = new Version(version) };
            foreach (var file in files)
            {
                byte[] data = Encoding.UTF8.GetBytes(file.Value);
                string path = Path.Combine(stable, file.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, data);
                // Folder and Name split the relative key, so "old/c.dll" gives folder old and name
                // c.dll. Size is the UTF-8 byte count.
                release.Add(new MediaFile { Folder = Path.GetDirectoryName(file.Key), Name = Path.GetFileName(file.Key), Size = data.Length, Digest = Digest(data) });
            }
            // Sign returns the signed manifest, which replaces the unsigned one before it is
            // saved.
            release = release.Sign(Key);
            release.Save(Path.Combine(stable, "release.xml"));

            string token;
            using (var rsa = new RSACryptoServiceProvider()) { rsa.FromXmlString(Key); token = new RSAPublicKey(rsa.ToXmlString(false)).PublicKeyToken; }
            // The app manifest points at the release through the release's digest, so app.xml and
            // release.xml must come from the same signed release.
            AppManifest app = new AppManifest { Title = "Mod", Identity = new StrongNameIdentity("Mod", token), StableReleaseDigest = release.GetDigestValue() };
            app.Sign(Key).Save(Path.Combine(Root, "www", "mod", "app.xml"));
            return release;
        }

        /// <summary>Updates the folder the way UpdateManager does, and runs script.exe on the script.</summary>
        private bool Update(string folder)
        {
            UpdateHelper helper = new UpdateHelper(AppUrl, VersionOption.Stable, folder);
            // Returns false when the helper finds nothing newer, which the last Update of the
            // first test expects.
            if (!helper.CheckUpdate())
                return false;

            string scriptFile = Path.Combine(folder, "_update_padding.xml");
            PaddingScript script = helper.Update();
            // After the helper's own steps, the script also removes the temporary download folder
            // and the script file itself.
            script.Delete(helper.Install.TemporalFolder);
            script.Delete(scriptFile);
            script.Save(scriptFile);
            // Callers read the install folder right after this returns, so they rely on the script
            // having been applied by then.
            UpdateHelper.ExecuteScript(scriptFile, false);
            return true;
        }

        private static Dictionary<string, string> Installed(string folder)
        {
            // Maps paths relative to the folder to file text. Only app.xml and release.xml at the
            // top level are left out, because the Where compares whole relative paths.
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Select(x => x.Substring(folder.Length + 1))
                .Where(x => x != "app.xml" && x != "release.xml")
                .ToDictionary(x => x, x => File.ReadAllText(Path.Combine(folder, x)));
        }

        [Fact]
        public void NewVersion_ScriptLeavesTheInstallFolderEqualToTheRelease()
        {
            string folder = Path.Combine(Root, "install");
            // From v1 to v2, a.dll stays, b.dll changes, old/c.dll is removed and sub/d.dll is
            // added.
            var v1 = new Dictionary<string, string> { { "a.dll", "a1" }, { "b.dll", "b1" }, { "old/c.dll", "c1" } };
            Publish("1.0.0.0", v1);
            Assert.True(Update(folder));
            Assert.Equal(v1, Installed(folder));

            var v2 = new Dictionary<string, string> { { "a.dll", "a1" }, { "b.dll", "b2" }, { "sub/d.dll", "d2" } };
            ReleaseManifest release = Publish("2.0.0.0", v2);
            Assert.True(Update(folder));

            // old/ is left empty: only files are deleted.
            Assert.Equal(v2, Installed(folder));
            Assert.Equal(new[] { "old", "sub" }, Directory.GetDirectories(folder).Select(Path.GetFileName).OrderBy(x => x));
            var installed = new InstallDescriptor(folder);
            // The installed release manifest is the one published, compared by digest, and the
            // stored app manifest still verifies.
            Assert.Equal(release.GetDigestValue(), installed.ReleaseManifest.GetDigestValue());
            Assert.Equal("Mod", installed.AppManifest.Title);
            Assert.True(installed.AppManifest.Verify());
            // A further run with nothing new reports no update.
            Assert.False(Update(folder));
        }

        [Fact]
        public void AppManifestChangedAfterSigning_IsRefused()
        {
            Publish("1.0.0.0", new Dictionary<string, string> { { "a.dll", "a1" } });
            string appXml = Path.Combine(Root, "www", "mod", "app.xml");
            // Changing the title after signing must make the signature check fail.
            File.WriteAllText(appXml, File.ReadAllText(appXml).Replace("Title=\"Mod\"", "Title=\"Other\""));

            var ex = Assert.Throws<ManifestInvalidException>(() => new ManifestResolver(AppUrl, VersionOption.Stable).Resolve());
            // The error names the manifest that failed.
            Assert.Contains("app.xml", ex.Message);
        }

        [Fact]
        public void IsLocalFileConsistency_MakesTheNextUpdateFetchChangedAndMissingFiles()
        {
            string folder = Path.Combine(Root, "install");
            var files = new Dictionary<string, string> { { "a.dll", "a1" }, { "b.dll", "b1" }, { "sub/c.dll", "c1" } };
            Publish("1.0.0.0", files);
            Update(folder);
            Module module = new Module(AppUrl) { InstallFolder = folder };
            string releaseXml = File.ReadAllText(Path.Combine(folder, "release.xml"));

            // On an intact install the check leaves release.xml exactly as it was.
            module.IsLocalFileConsistency();
            Assert.Equal(releaseXml, File.ReadAllText(Path.Combine(folder, "release.xml")));

            File.WriteAllText(Path.Combine(folder, "a.dll"), "changed");
            File.Delete(Path.Combine(folder, "sub", "c.dll"));
            // After one file is changed and one is deleted, the check must leave enough behind for
            // the next Update to find work and restore both files.
            module.IsLocalFileConsistency();

            Assert.True(Update(folder));
            Assert.Equal(files, Installed(folder));
        }

        [Fact]
        public void ShadowRun_WaitsForTheFileToBeReleased_ThenReplacesIt()
        {
            string folder = Path.Combine(Root, "install");
            Directory.CreateDirectory(folder);
            string target = Path.Combine(folder, "kernel.dll");
            string source = Path.Combine(Root, "new.dll");
            File.WriteAllText(target, "old");
            File.WriteAllText(source, "new");
            string scriptFile = Path.Combine(folder, "_update_padding.xml");
            PaddingScript script = new PaddingScript();
            // The script waits for the target to be released, replaces it with the new file, then
            // deletes itself.
            script.WaitRelease(target);
            script.Replace(source, target);
            script.Delete(scriptFile);
            script.Save(scriptFile);

            // A loaded assembly is mapped, as Mono loads FISCA.dll.
            using (var map = MemoryMappedFile.CreateFromFile(target, FileMode.Open))
            using (map.CreateViewAccessor())
            {
                // Run with true while the map is held. After 1.5 s the target still reads old, so
                // the script is waiting, not failing.
                UpdateHelper.ExecuteScript(scriptFile, true);
                Thread.Sleep(1500);
                Assert.Equal("old", File.ReadAllText(target));
            }

            // Once the map is released the script finishes, and its last step deletes the script
            // file, so up to 10 s is allowed for that.
            for (int i = 0; i < 100 && File.Exists(scriptFile); i++)
                Thread.Sleep(100);
            Assert.False(File.Exists(scriptFile));
            Assert.Equal("new", File.ReadAllText(target));
        }

        [Fact]
        public void WaitKernelUpdating_FailedRequest_RaisesUpdateCompleteAndCloses()
        {
            // Nothing is published: the request ends with an error, which is logged.
            string folder = Path.Combine(Root, "kernel");
            Directory.CreateDirectory(folder);
            UpdateRequest request = new UpdateRequest(AppUrl, folder, VersionOption.Stable);
            // Started before the form is created, so the form then watches a request that is
            // already running.
            UpdateManager.UpdateAsync(request);

            bool completed = false, closed = false;
            WaitKernelUpdating wait = new WaitKernelUpdating(request);
            wait.UpdateComplete += delegate { completed = true; };
            wait.FormClosed += delegate { closed = true; };
            UpdatingListForm list = new UpdatingListForm();
            wait.Show();
            list.Show();
            // Up to 300 rounds of 50 ms, 15 s in all, until the waiting form has closed and the
            // list form is disposed.
            for (int i = 0; i < 300 && !(closed && list.IsDisposed); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }

            Assert.True(completed && closed && list.IsDisposed);
            Assert.False(wait.RestartRequired);
            Assert.NotNull(request.Progress.Error);
            // The failure is kept in the folder's update log as a single entry with an error.
            Assert.NotNull(new Module(AppUrl) { InstallFolder = folder }.GetUpdateLogs().Single().Error);
        }
    }
}
