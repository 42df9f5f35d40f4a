/*
 * Tests the deployment manifests, manifest resolvers, update helper and install descriptor. One
 * 1024-bit RSA key in XML form signs manifests, and PublicKey derives from it the public-only
 * RSAPublicKey that verifies them. Files are described by MediaFile entries whose Digest is the
 * Base64 SHA-1 of their UTF-8 text. Network tests serve manifests and files from a TestServer. The
 * update tests compare an installed release.xml in a temp folder with the served release, then
 * check the PaddingScript steps the helper writes and the files it stages in the temporal folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using FISCA.Deployment;
using Xunit;

namespace Core.Tests
{
    public class DeploymentTests
    {
        /// <summary>
        /// Created once for the class; a test that needs a second, unrelated key calls NewKey
        /// again.
        /// </summary>
        static readonly string Key = NewKey();
        /// <summary>
        /// ToXmlString(true) includes the private parameters, so this string can sign.
        /// </summary>
        static string NewKey() { using (var rsa = new RSACryptoServiceProvider(1024)) return rsa.ToXmlString(true); }
        static RSAPublicKey PublicKey(string key)
        {
            // ToXmlString(false) drops the private parameters, so the returned key can only
            // verify.
            using (var rsa = new RSACryptoServiceProvider()) { rsa.FromXmlString(key); return new RSAPublicKey(rsa.ToXmlString(false)); }
        }
        static string Temp() { string d = Path.Combine(Path.GetTempPath(), "coretests-" + Guid.NewGuid().ToString("N")); Directory.CreateDirectory(d); return d; }
        /// <summary>
        /// For example, Sha1("aaa") is the digest recorded for a.dll. A file whose served text
        /// differs from the text its entry was built from fails the digest comparison.
        /// </summary>
        static string Sha1(string text) { using (var h = new SHA1Managed()) return Convert.ToBase64String(h.ComputeHash(Encoding.UTF8.GetBytes(text))); }
        /// <summary>
        /// Size is content.Length, a count of chars, which equals the UTF-8 byte count only for
        /// ASCII text such as the contents used here.
        /// </summary>
        static MediaFile File1(string folder, string name, string content) { return new MediaFile { Folder = folder, Name = name, Size = content.Length, Digest = Sha1(content) }; }

        static ReleaseManifest Release(params MediaFile[] files)
        {
            var release = new ReleaseManifest { Version = new Version(1, 2, 3, 4), EntryPoint = new EntryPoint("a.dll", "A.App") };
            release.AddRange(files);
            return release;
        }

        /// <summary>
        /// The identity carries the signing key's public key token, and StableReleaseDigest ties
        /// this app manifest to one exact release. Sign returns the signed manifest, which is what
        /// callers use.
        /// </summary>
        static AppManifest SignedApp(ReleaseManifest stable, string key)
        {
            var app = new AppManifest { Title = "T", Description = "D", StableReleaseDigest = stable.GetDigestValue() };
            app.Identity = new StrongNameIdentity("Demo", PublicKey(key).PublicKeyToken);
            return app.Sign(key);
        }

        /// <summary>
        /// Round-trips a signed app manifest through a file and checks that signature, digest,
        /// identity token and stable release digest all survive. Changing Title afterwards must
        /// break Verify, which shows that Title is covered by the signature.
        /// </summary>
        [Fact]
        public void AppManifest_SaveLoadVerify_AndTamperingFails()
        {
            string file = Path.Combine(Temp(), "app.xml");
            AppManifest signed = SignedApp(Release(), Key);
            signed.Save(file);

            var loaded = new AppManifest();
            loaded.Load(file);
            Assert.True(loaded.Verify());
            Assert.Equal(signed.GetDigestValue(), loaded.GetDigestValue());
            Assert.Equal(PublicKey(Key).PublicKeyToken, ((StrongNameIdentity)loaded.Identity).PublicKeyToken);
            Assert.Equal(signed.StableReleaseDigest, loaded.GetReleaseDigestValue(VersionOption.Stable));

            loaded.Title = "changed";
            Assert.False(loaded.Verify());
        }

        [Fact]
        public void AppManifest_IdentityOfAnotherPublisher_FailsVerify()
        {
            // The manifest is signed with Key but claims the token of a freshly made key, so
            // Verify must fail.
            var app = new AppManifest { Identity = new StrongNameIdentity("Demo", PublicKey(NewKey()).PublicKeyToken) };
            Assert.False(app.Sign(Key).Verify());
        }

        [Fact]
        public void UnsignedManifests_FailVerify()
        {
            // An app manifest that only has PublicKey set, and a release that was never signed,
            // must both fail Verify even when the right key is given.
            Assert.False(new AppManifest { PublicKey = PublicKey(Key) }.Verify());
            Assert.False(Release(File1("", "a.dll", "aaa")).Verify(PublicKey(Key)));
        }

        [Fact]
        public void AppManifest_RelativeMirror_DetectionCompletes()
        {
            var app = new AppManifest();
            app.Parse("<App><Mirrors><Mirror>mirror/app.xml</Mirror></Mirrors></App>");
            // A mirror given as a relative path must not leave detection waiting forever. The wait
            // runs on a task bounded to 10000 ms, so a hang fails the test instead of blocking the
            // run.
            Assert.True(Task.Run(() => app.MediaMirrors.WaitDetectComplete()).Wait(10000));
        }

        [Fact]
        public void ReleaseManifest_SignSaveLoadVerify_AndTamperingFails()
        {
            string file = Path.Combine(Temp(), "release.xml");
            // The release has two files, one of them in subfolder b, plus a reference parsed from
            // an identity string. After a file round-trip, that reference must print back
            // unchanged.
            ReleaseManifest release = Release(File1("", "a.dll", "aaa"), File1("b", "c.dll", "ccc"));
            release.References.Add(AppIdentity.Parse("Other, PublicKeyToken=0011223344556677"));
            ReleaseManifest signed = release.Sign(Key);
            signed.Save(file);

            var loaded = new ReleaseManifest();
            loaded.Load(file);
            Assert.True(loaded.Verify(PublicKey(Key)));
            Assert.Equal(signed.GetDigestValue(), loaded.GetDigestValue());
            Assert.Equal("Other, PublicKeyToken=0011223344556677", loaded.References.Single().ToString());
            Assert.Equal("A.App", loaded.EntryPoint.Type);
            Assert.False(loaded.Verify(PublicKey(NewKey())));

            // Replacing one entry's digest after loading must break Verify, which shows that file
            // digests fall under the signature.
            loaded[0].Digest = Sha1("other");
            Assert.False(loaded.Verify(PublicKey(Key)));
        }

        [Fact]
        public void ManifestResolver_FollowsRedirect_AndChecksSignatureAndDigest()
        {
            using (var server = new TestServer())
            {
                ReleaseManifest release = Release(File1("", "a.dll", "aaa")).Sign(Key);
                // /start/app.xml holds only a Redirect with the full URL. The resolver must follow
                // it, report /app/app.xml as the resolved app, and take the release from the
                // stable folder beside it.
                server.Put("/start/app.xml", new XElement("App", new XAttribute("Redirect", server.Url + "/app/app.xml")).ToString());
                server.Put("/app/app.xml", SignedApp(release, Key).ToXml().ToString());
                server.Put("/app/stable/release.xml", release.ToXml().ToString());

                var resolver = new ManifestResolver(server.Url + "/start/app.xml", VersionOption.Stable);
                resolver.Resolve();
                Assert.True(resolver.Success);
                Assert.Equal(server.Url + "/app/app.xml", resolver.ResolvedAppUrl);
                Assert.Equal(server.Url + "/app/stable/release.xml", resolver.ResolvedReleaseUrl);
                Assert.Equal("a.dll", resolver.ReleaseManifest.Single().Name);

                // The beta folder holds the same release, but app.xml names no beta digest.
                server.Put("/app/beta/release.xml", release.ToXml().ToString());
                var beta = new ManifestResolver(server.Url + "/app/app.xml", VersionOption.Beta);
                Assert.Throws<ManifestInvalidException>(() => beta.Resolve());
                Assert.False(beta.Success);

                // A release signed by another key is refused.
                server.Put("/app/stable/release.xml", Release(File1("", "a.dll", "aaa")).Sign(NewKey()).ToXml().ToString());
                // The message must mention the digital signature (數位簽章).
                var ex = Assert.Throws<ManifestInvalidException>(() => new ManifestResolver(server.Url + "/app/app.xml", VersionOption.Stable).Resolve());
                Assert.Contains("數位簽章", ex.Message);
            }
        }

        [Fact]
        public void FCManifestResolver_ReadsModuleAndBuild()
        {
            using (var server = new TestServer())
            {
                server.Put("/fc/module.xml", "<Module DisplayName='Mod'><Description>d</Description></Module>");
                server.Put("/fc/build.xml", "<Build Version='1.0.0.7'><Files><File Name='m.dll' Folder='' Size='3' Hash='h'/></Files></Build>");

                // module.xml and build.xml are served under /fc, so the #deploy fragment does not
                // change where they are fetched from. DisplayName becomes Title, the build Version
                // becomes the release version, and Hash is taken as the Digest as given.
                var resolver = new FCManifestResolver(server.Url + "/fc#deploy");
                resolver.Resolve();
                Assert.Equal("Mod", resolver.AppManifest.Title);
                Assert.Equal(new Version(1, 0, 0, 7), resolver.ReleaseManifest.Version);
                Assert.Equal("h", resolver.ReleaseManifest.Single().Digest);
            }
        }

        /// <summary>
        /// Serves a release in which a.dll now holds "new" and b/c.dll is added. cContent is what
        /// is actually sent for c.dll, so anything but "ccc" disagrees with its digest. The app
        /// manifest here is unsigned and carries only the stable release digest.
        /// </summary>
        static TestServer UpdateServer(string cContent)
        {
            var server = new TestServer();
            ReleaseManifest release = Release(File1("", "a.dll", "new"), File1("b", "c.dll", "ccc"));
            server.Put("/u/app.xml", new AppManifest { StableReleaseDigest = release.GetDigestValue() }.ToXml().ToString());
            server.Put("/u/stable/release.xml", release.ToXml().ToString());
            server.Put("/u/stable/a.dll", "new");
            server.Put("/u/stable/b/c.dll", cContent);
            return server;
        }

        /// <summary>
        /// The installed release lists a.dll as "old" plus gone.dll. Against UpdateServer, a.dll is
        /// therefore changed, b/c.dll is new and gone.dll is dropped.
        /// </summary>
        static string InstalledFolder()
        {
            string folder = Temp();
            Release(File1("", "a.dll", "old"), File1("", "gone.dll", "g")).Save(Path.Combine(folder, "release.xml"));
            return folder;
        }

        [Fact]
        public void UpdateHelper_CheckUpdateAndUpdate_WriteScript()
        {
            string folder = InstalledFolder();
            using (var server = UpdateServer("ccc"))
            {
                var helper = new UpdateHelper(server.Url + "/u/app.xml", VersionOption.Stable, folder);
                Assert.True(helper.CheckUpdate());

                PaddingScript script = helper.Update();
                string temp = Path.Combine(folder, InstallDescriptor.TemporalFolderName);
                // The expected order is Replace for a.dll, Add for b/c.dll, Delete for gone.dll,
                // then two OutputTextFile steps. Targets point into the install folder, while the
                // downloaded files sit under the temporal folder, keeping their subfolders.
                Assert.Equal(new[] { "Replace", "Add", "Delete", "OutputTextFile", "OutputTextFile" }, script.Xml.Elements().Select(x => x.Name.LocalName));
                Assert.Equal(Path.Combine(folder, "b", "c.dll"), script.Xml.Element("Add").Attribute("Target").Value);
                Assert.Equal("ccc", File.ReadAllText(Path.Combine(temp, "b", "c.dll")));
                Assert.Equal(Path.Combine(folder, "gone.dll"), script.Xml.Element("Delete").Attribute("Target").Value);
                // The install folder itself is left for script.exe.
                Assert.Contains(Sha1("old"), File.ReadAllText(Path.Combine(folder, "release.xml")));
                Assert.False(File.Exists(Path.Combine(folder, "b", "c.dll")));
            }
        }

        [Fact]
        public void UpdateHelper_FileNotMatchingItsDigest_FailsWithoutScript()
        {
            string folder = InstalledFolder();
            using (var server = UpdateServer("tampered"))
            {
                var script = new PaddingScript();
                // The tampered c.dll must produce an UpdateException holding exactly one
                // InvalidDataException, and the caller's script must stay empty, so a failed
                // download writes no steps.
                var ex = Assert.Throws<UpdateException>(() => new UpdateHelper(server.Url + "/u/app.xml", VersionOption.Stable, folder).Update(script));
                Assert.IsType<InvalidDataException>(ex.Errors.Single());
                Assert.Empty(script.Xml.Elements());
            }
        }

        [Fact]
        public void UpdateHelper_UpdateOnItsOwnThread_RaisesHandlersThere()
        {
            string folder = InstalledFolder();
            using (var server = UpdateServer("ccc"))
            {
                var helper = new UpdateHelper(server.Url + "/u/app.xml", VersionOption.Stable, folder);
                var seen = new List<string>();
                // A slow handler leaves the other file time to start elsewhere.
                helper.ProgressMessage += (s, e) => { seen.Add(e.Message); Thread.Sleep(200); };
                helper.DownloadProgressChanged += (s, e) => seen.Add(e.ProgressPercentage + "%");
                helper.Update();
                Assert.Equal(2, seen.Count(m => m.StartsWith("開始下載檔案")));
                Assert.Contains("100%", seen);
            }
        }

        [Fact]
        public void UpdateHelper_OnlyEmptyFilesToFetch_Updates()
        {
            using (var server = new TestServer())
            {
                // The folder starts without a release.xml, and the only file is empty (size 0). It
                // must still be fetched and appear as an Add step.
                ReleaseManifest release = Release(File1("", "empty.txt", ""));
                server.Put("/u/app.xml", new AppManifest { StableReleaseDigest = release.GetDigestValue() }.ToXml().ToString());
                server.Put("/u/stable/release.xml", release.ToXml().ToString());
                server.Put("/u/stable/empty.txt", "");
                PaddingScript script = new UpdateHelper(server.Url + "/u/app.xml", VersionOption.Stable, Temp()).Update();
                Assert.Equal("Add", script.Xml.Elements().First().Name.LocalName);
            }
        }

        [Fact]
        public void UpdateHelper_NoChanges_CheckUpdateFalse()
        {
            string folder = Temp();
            using (var server = UpdateServer("ccc"))
            {
                // Copying the served release.xml bytes as the installed one makes both sides
                // identical, so CheckUpdate must find nothing to do.
                File.WriteAllBytes(Path.Combine(folder, "release.xml"), server.Files["/u/stable/release.xml"]);
                Assert.False(new UpdateHelper(server.Url + "/u/app.xml", VersionOption.Stable, folder).CheckUpdate());
            }
        }

        [Fact]
        public void InstallDescriptor_LoadsManifests_AndRenewsTemporalFolder()
        {
            string folder = InstalledFolder();
            // A stale file is planted in the temporal folder before the descriptor is created.
            string stale = Path.Combine(folder, InstallDescriptor.TemporalFolderName, "stale.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(stale));
            File.WriteAllText(stale, "x");

            var install = new InstallDescriptor(folder);
            // The two entries are those of InstalledFolder's release.xml. EnsureAvailable must
            // leave the temporal folder present but without the stale file, and a whitespace-only
            // path must throw ArgumentException.
            Assert.Equal(2, install.ReleaseManifest.Count);
            install.EnsureAvailable();
            Assert.True(Directory.Exists(install.TemporalFolder));
            Assert.False(File.Exists(stale));
            Assert.Throws<ArgumentException>(() => new InstallDescriptor(" "));
        }
    }
}
