/*
 * Holds the parameters and running state of one automatic update. Callers set the URL, folder and
 * option. UpdateManager sets Updater and fills Progress and Log. Two manual-reset events let other
 * threads block until the version check, or the whole run, is done.
 */
using FISCA.Deployment;
using System.IO;
using System.Threading;

namespace FISCA
{
    /// <summary>
    /// 自動更新要求。
    /// </summary>
    public class UpdateRequest
    {
        /// <summary>
        /// A request built this way keeps the Stable option and reads no marker files.
        /// </summary>
        public UpdateRequest()
        {
            this.VersionOption = VersionOption.Stable;
            this.WaitRelease = string.Empty;
            this.AppUrl = string.Empty;
            this.InstallFolder = string.Empty;
            this.StartProcess = string.Empty;
            // Both events are created set, then cleared by ResetWait at the end of the
            // constructor, so a new request reports neither step done until a worker signals.
            this.CompleteWaiter = new ManualResetEventSlim(true);
            this.CheckVersionWaiter = new ManualResetEventSlim(true);
            this.Progress = new UpdateProgress();
            this.Updater = null;
            this.Log = new UpdateLog();
            this.ResetWait();
        }

        /// <summary>
        /// 建構子。
        /// </summary>
        /// <param name="appUrl">自動更新採用的 app.manifest 或目錄網址。</param>
        /// <param name="installFolder">要安裝的資料夾位置。</param>
        /// <param name="option">安裝的版本。</param>
        public UpdateRequest(string appUrl, string installFolder, VersionOption option) : this()
        {
            this.AppUrl = appUrl;
            this.InstallFolder = installFolder;
            this.VersionOption = option;

            // Marker files override the option given, checked in the order alpha, beta, stable. A
            // folder holding both beta and stable files gives Beta.
            if (File.Exists(Path.Combine(installFolder, "alpha")) == true)
            {
                this.VersionOption = VersionOption.Alpha;
            }
            else if (File.Exists(Path.Combine(installFolder, "beta")) == true)
            {
                this.VersionOption = VersionOption.Beta;
            }
            else if (File.Exists(Path.Combine(installFolder, "stable")) == true)
            {
                this.VersionOption = VersionOption.Stable;
            }
        }

        /// <summary>
        /// 自動更新採用的 app.manifest 或目錄網址。
        /// </summary>
        public string AppUrl { get; set; }

        /// <summary>
        /// 要安裝的資料夾位置。
        /// </summary>
        public string InstallFolder { get; set; }

        /// <summary>
        /// 安裝的版本。
        /// </summary>
        public VersionOption VersionOption { get; set; }

        /// <summary>
        /// 自動更新過程的自動啟動程式。
        /// </summary>
        public string StartProcess { get; set; }

        /// <summary>
        /// 設置自動更新前等待釋放的程式絕對路徑。
        /// </summary>
        public string WaitRelease { get; set; }

        /// <summary>
        /// 取得自動更新進度。
        /// </summary>
        public UpdateProgress Progress { get; internal set; }

        /// <summary>
        /// Setting a non-null helper copies its URL and option into the log and subscribes the log
        /// to its progress messages; null is stored without that.
        /// </summary>
        internal UpdateHelper Updater
        {
            get
            {
                return this._updater;
            }
            set
            {
                if (value != null)
                {
                    this.Log.SetUpdateHelper(value);
                }

                this._updater = value;
            }
        }

        internal UpdateLog Log { get; set; }
        private ManualResetEventSlim CheckVersionWaiter { get; set; }
        private ManualResetEventSlim CompleteWaiter { get; set; }

        internal void ResetWait()
        {
            this.CheckVersionWaiter.Reset();
            this.CompleteWaiter.Reset();
        }

        internal void SetCheckVersion()
        {
            this.CheckVersionWaiter.Set();
        }

        internal void SetComplete()
        {
            this.CompleteWaiter.Set();
        }

        /// <summary>
        /// Blocks until the worker has stored HasNewVersion or has finished with an error.
        /// </summary>
        public void WaitCheckVersion()
        {
            this.CheckVersionWaiter.Wait();
        }

        public void WaitComplete()
        {
            this.CompleteWaiter.Wait();
        }

        /// <summary>
        /// Reads the event without blocking.
        /// </summary>
        public bool IsCheckVersionDone
        {
            get
            {
                return this.CheckVersionWaiter.IsSet;
            }
        }

        public bool IsComplete
        {
            get
            {
                return this.CompleteWaiter.IsSet;
            }
        }

        /// <summary>
        /// 建立一個參數相同的更新要求。
        /// </summary>
        public UpdateRequest Copy()
        {
            // Only the URL, folder and option carry over. The constructor reads the marker files
            // again, and StartProcess, WaitRelease, Progress and Log start fresh.
            return new UpdateRequest(this.AppUrl, this.InstallFolder, this.VersionOption);
        }

        private UpdateHelper _updater;
    }
}
