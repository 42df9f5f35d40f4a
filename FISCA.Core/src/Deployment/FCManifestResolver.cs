/*
 * Resolves a module URL into an AppManifest and a ReleaseManifest by downloading module.xml and
 * build.xml from the same base and mapping their fields onto the manifest classes. The resolved
 * URLs and Success live on the base ManifestResolver. Success is cleared first and set only after
 * both documents are read, so any exception leaves it false.
 */
using System;
using System.Text;
using System.Xml.Linq;
using System.IO;

namespace FISCA.Deployment
{
    public class FCManifestResolver : ManifestResolver
    {
        public FCManifestResolver(string moduleUrl)
            : base(moduleUrl, VersionOption.Stable)
        {
            // Signature checking is switched off for this resolver; neither fetched document has a
            // Signature element read.
            this.VerifySignature = false;
        }

        public override void Resolve()
        {
            this.Success = false;
            this.DownloadUrlBase = ManifestResolver.TrimParametsers(AppUrl);

            string moduleUrl = this.DownloadUrlBase + "/module.xml";
            string buildUrl = this.DownloadUrlBase + "/build.xml";

            this.ResolvedAppUrl = moduleUrl;
            this.ResolvedReleaseUrl = buildUrl;

            //AppDesc
            this.OnProgressMessage(string.Format("讀取：{0}", moduleUrl));
            using (StreamReader sr = new StreamReader(new MemoryStream(HttpClient.Get(moduleUrl)), Encoding.UTF8))
            {
                XElement desc = XElement.Parse(sr.ReadToEnd());
                this.AppManifest = new AppManifest();

                //DisplayName
                this.AppManifest.Title = desc.AttributeText("DisplayName");

                //Description
                this.AppManifest.Description = desc.ElementText("Description");
            }

            //ReleaseDesc
            this.OnProgressMessage(string.Format("讀取：{0}", buildUrl));

            using (StreamReader sr = new StreamReader(new MemoryStream(HttpClient.Get(buildUrl)), Encoding.UTF8))
            {
                XElement desc = XElement.Parse(sr.ReadToEnd());
                this.ReleaseManifest = new ReleaseManifest();
                // The Version attribute is required; Version.Parse throws when it is missing or
                // malformed.
                this.ReleaseManifest.Version = Version.Parse(desc.AttributeText("Version"));

                foreach (XElement el in desc.Element("Files").Elements("File"))
                {
                    MediaFile mf = new MediaFile();
                    mf.Name = el.AttributeText("Name");
                    mf.Folder = el.AttributeText("Folder");
                    // A missing Size falls back to 0.
                    mf.Size = el.AttributeInt("Size", 0);
                    // The file digest comes from a Hash attribute here, whereas MediaFile.Parse
                    // reads Digest.
                    mf.Digest = el.AttributeText("Hash");

                    //include custom attribute
                    foreach (XElement x in el.Elements())
                    {
                        // Every child element of a File is kept verbatim as a custom attribute, as
                        // MediaFile.Parse also does.
                        mf.Attributes.Add(x);
                    }

                    this.ReleaseManifest.Add(mf);
                }
            }

            this.Success = true;                
        }
    }
}
