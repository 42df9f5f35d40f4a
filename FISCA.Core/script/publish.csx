// Publishes a folder as an update source for drarelix (kernel or module), with the Mono C# shell:
//   csharp -r:build/FISCA.Core.dll -s FISCA.Core/script/publish.csx FILES TARGET VERSION [stable|beta|alpha] [KEY.xml]
// FILES: the folder whose files make up the release. TARGET: the app's folder under the server
// stand-in's www/; it gets TARGET/app.xml and TARGET/<option>/ (release.xml and the files).
// KEY.xml (an RSA private key, RSACryptoServiceProvider.ToXmlString(true)) signs both manifests.
using System.IO;
using System.Security.Cryptography;
using FISCA.Deployment;

string files = Path.GetFullPath(Args[0]), target = Args[1];
string option = Args.Length > 3 ? Args[3].ToLower() : "stable";
string key = Args.Length > 4 ? File.ReadAllText(Args[4]) : null;
string folder = Path.Combine(target, option);
if (Directory.Exists(folder)) Directory.Delete(folder, true);

var release = new ReleaseManifest { Version = new Version(Args[2]) };
foreach (string file in Directory.GetFiles(files, "*", SearchOption.AllDirectories))
{
    string name = file.Substring(files.Length + 1);
    byte[] data = File.ReadAllBytes(file);
    release.Add(new MediaFile { Folder = Path.GetDirectoryName(name), Name = Path.GetFileName(name), Size = data.Length, Digest = Convert.ToBase64String(new SHA1Managed().ComputeHash(data)) });
    Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, name)));
    File.Copy(file, Path.Combine(folder, name));
}
if (key != null) release = release.Sign(key);
release.Save(Path.Combine(folder, "release.xml"));

// app.xml keeps the digests of the other options.
var app = new AppManifest { Title = Path.GetFileName(Path.GetFullPath(target)) };
if (File.Exists(Path.Combine(target, "app.xml")))
{
    var old = new AppManifest();
    old.Load(Path.Combine(target, "app.xml"));
    app.AlphaReleaseDigest = old.AlphaReleaseDigest; app.BetaReleaseDigest = old.BetaReleaseDigest; app.StableReleaseDigest = old.StableReleaseDigest;
}
if (option == "alpha") { app.AlphaReleaseDigest = release.GetDigestValue(); } else if (option == "beta") { app.BetaReleaseDigest = release.GetDigestValue(); } else { app.StableReleaseDigest = release.GetDigestValue(); }
if (key != null)
{
    var rsa = new RSACryptoServiceProvider();
    rsa.FromXmlString(key);
    app.Identity = new StrongNameIdentity(app.Title, new RSAPublicKey(rsa.ToXmlString(false)).PublicKeyToken);
    app = app.Sign(key);
}
app.Save(Path.Combine(target, "app.xml"));
Console.WriteLine("{0} {1}: {2} files, {3}/app.xml", option, release.Version, release.Count, target);
