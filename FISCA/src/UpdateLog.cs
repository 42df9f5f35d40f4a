/*
 * Records one automatic update run and saves it as XML. UpdateRequest creates an empty log, and
 * setting its Updater calls SetUpdateHelper, which copies the URL and option and subscribes to
 * progress messages from the helper and its resolver. After resolving, CollectManifestInfo copies
 * the manifest sources and clones the manifests. OutputLog then unhooks the handlers and saves the
 * XML, which the XElement constructor reads back into the same properties.
 */
using FISCA.Deployment;
using System;
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace FISCA
{
    /// <summary>
    /// 自動更新紀錄。
    /// </summary>
    public class UpdateLog
    {
        /// <summary>
        /// Null for a log loaded from XML, so OutputLog then has no handlers to remove;
        /// CollectManifestInfo needs it set.
        /// </summary>
        private UpdateHelper Updater;

        internal UpdateLog()
        {
            this.Timestamp = DateTime.Now;
            this.AppUrl = string.Empty;
            this.VersionOption = null;
            this.AppManifestSource = string.Empty;
            this.AppManifest = null;
            this.ReleaseManifestSource = string.Empty;
            this.ReleaseManifest = null;
            this.Messages = new StringBuilder();
            this.Error = null;
        }

        /// <summary>
        /// Expects the UpdateLog element that OutputLog writes; any field it does not set keeps the
        /// empty default from the parameterless constructor.
        /// </summary>
        internal UpdateLog(XElement logData) : this()
        {
            // OutputLog writes this with DateTime.ToString and it is read back with
            // DateTime.Parse, both under the current culture.
            this.Timestamp = DateTime.Parse(logData.AttributeText("Timestamp"));
            this.AppUrl = logData.AttributeText("AppUrl");
            VersionOption opt;

            // When the text is not a VersionOption name, VersionOption stays null.
            if (Enum.TryParse<VersionOption>(logData.AttributeText("VersionOption"), out opt))
            {
                this.VersionOption = opt;
            }

            this.AppManifestSource = logData.ElementText("AppManifestSource");
            // Both manifests are created even when their element is missing, so a loaded log never
            // has them null; only a present App or Release element is parsed into them.
            this.AppManifest = new AppManifest();

            if (logData.Element("App") != null)
            {
                this.AppManifest.Parse(logData.Element("App"));
            }

            this.ReleaseManifestSource = logData.ElementText("ReleaseManifestSource");
            this.ReleaseManifest = new ReleaseManifest();

            if (logData.Element("Release") != null)
            {
                this.ReleaseManifest.Parse(logData.Element("Release"));
            }

            // Messages is saved as CDATA and read back here as element text to seed the new
            // builder.
            this.Messages = new StringBuilder(logData.ElementText("Messages"));
            // The error is kept as the XML produced by ErrorReport.Generate, inside the Error
            // element that OutputLog wraps it in.
            this.Error = logData.Element("Error")?.FirstNode as XElement;
        }

        internal void SetUpdateHelper(UpdateHelper updater)
        {
            this.Updater = updater;
            this.AppUrl = updater.Resolver.AppUrl;
            this.VersionOption = updater.Resolver.VersionOption;

            if (this.Updater != null)
            {
                // Both sources append to the same Messages builder, in the order their events
                // arrive.
                this.Updater.ProgressMessage += new EventHandler<ProgressMessageEventArgs>(this.Updater_ProgressMessage);
                this.Updater.Resolver.ProgressMessage += new EventHandler<ProgressMessageEventArgs>(this.Resolver_ProgressMessage);
            }
        }

        /// <summary>
        /// Handlers are removed first so no message arriving while or after saving is appended. A
        /// fresh delegate removes the earlier one because delegates compare by target and method.
        /// </summary>
        internal void OutputLog(string targetFile)
        {
            try
            {
                if (this.Updater != null)
                {
                    this.Updater.ProgressMessage -= new EventHandler<ProgressMessageEventArgs>(this.Updater_ProgressMessage);
                    this.Updater.Resolver.ProgressMessage -= new EventHandler<ProgressMessageEventArgs>(this.Resolver_ProgressMessage);
                }

                XElement log = new XElement("UpdateLog");
                log.SetAttributeValue("Timestamp", this.Timestamp.ToString());
                log.SetAttributeValue("AppUrl", this.AppUrl);

                // Written only when an option is set, which matches the null the loading
                // constructor keeps when the attribute is absent.
                if (this.VersionOption != null)
                {
                    log.SetAttributeValue("VersionOption", this.VersionOption.Value.ToString());
                }

                log.Add(new XElement("AppManifestSource", this.AppManifestSource));

                if (this.AppManifest != null)
                {
                    log.Add(this.AppManifest.ToXml());
                }

                log.Add(new XElement("ReleaseManifestSource", this.ReleaseManifestSource));

                if (this.ReleaseManifest != null)
                {
                    log.Add(this.ReleaseManifest.ToXml());
                }

                log.Add(new XElement("Messages", new XCData(this.Messages.ToString())));

                if (this.Error != null)
                {
                    log.Add(new XElement("Error", this.Error));
                }

                // The log folder is created when missing, so the first log for an install folder
                // can be saved.
                FileInfo fi = new FileInfo(targetFile);

                if (fi.Directory.Exists == false)
                {
                    fi.Directory.Create();
                }

                log.Save(targetFile);
            }
            catch (Exception ex)
            {
                // Any failure, such as a bad path or a failed save, is reported through RTOut
                // instead of thrown, so the finally block in ProcessRequest goes on.
                RTOut.WriteLine(ErrorReport.Generate(ex));
            }
        }

        /// <summary>
        /// Must run after the resolver has resolved, as ProcessRequest does, and needs Updater set.
        /// It stores the results of Clone, not the resolver's own manifest objects.
        /// </summary>
        internal void CollectManifestInfo()
        {
            this.AppManifestSource = this.Updater.Resolver.ResolvedAppUrl;
            this.ReleaseManifestSource = this.Updater.Resolver.ResolvedReleaseUrl;
            this.AppManifest = this.Updater.Resolver.AppManifest.Clone() as AppManifest;
            this.ReleaseManifest = this.Updater.Resolver.ReleaseManifest.Clone() as ReleaseManifest;
        }

        private void Updater_ProgressMessage(object sender, ProgressMessageEventArgs e)
        {
            this.Messages.AppendLine(e.Message);
        }

        private void Resolver_ProgressMessage(object sender, ProgressMessageEventArgs e)
        {
            this.Messages.AppendLine(e.Message);
        }

        /// <summary>
        /// 取得自動更新時間。
        /// </summary>
        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// 取得自動更新來源網址。
        /// </summary>
        public string AppUrl { get; private set; }

        /// <summary>
        /// 取得自動更新的目標選項。
        /// </summary>
        public VersionOption? VersionOption { get; private set; }

        /// <summary>
        /// 取得自動更新所載入的應用程式 Manifest 來源網址。
        /// </summary>
        public string AppManifestSource { get; internal set; }

        /// <summary>
        /// 取得自動更新所載入的應用程式 Manifest 內容。
        /// </summary>
        public AppManifest AppManifest { get; internal set; }

        /// <summary>
        /// 取得自動更新所載入的發行 Manifest 來源網址。
        /// </summary>
        public string ReleaseManifestSource { get; internal set; }

        /// <summary>
        /// 取得自動更新所載入的發行 Manifest 內容。
        /// </summary>
        public ReleaseManifest ReleaseManifest { get; internal set; }

        /// <summary>
        /// 取得自動更新過程中的訊息紀錄。
        /// </summary>
        public StringBuilder Messages { get; private set; }

        /// <summary>
        /// 取得自動更新過程中拋出的例外錯誤。
        /// </summary>
        public XElement Error { get; internal set; }
    }
}
