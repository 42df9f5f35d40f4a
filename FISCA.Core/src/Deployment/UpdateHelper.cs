/*
 * Turns a resolved server release into a local update. It compares the server's file list with the
 * installed one, downloads new or changed files, checks their SHA-1 digests and writes them to a
 * temporary folder. It then records add, replace, delete and manifest-writing commands in a
 * PaddingScript. Update runs the steps in a fixed order: resolve, ensure the install folder, build
 * tasks, download, stop on any recorded error, then save files and fill the script. The script is
 * run later by script.exe through ExecuteScript. Download and progress events are raised on the
 * thread that owns the helper, marshalled there from download workers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using FISCA.Deployment;
using FISCA.Net;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using System.Security.Cryptography;

namespace FISCA.Deployment
{
    /// <summary>
    /// Resolver and Install must both be set before CheckUpdate or Update is called. The shared
    /// Tasks list is rebuilt on each of those calls.
    /// </summary>
    public class UpdateHelper : DispatcherObject
    {
        #region 內部屬性

        /// <summary>
        /// 表示 HTTP 存取物件。
        /// </summary>
        internal HttpClient HttpClient { get; set; }

        /// <summary>
        /// 格式化一個全新的存取介面組態。
        /// </summary>
        /// <returns></returns>
        internal static HttpClient NewHttpClient()
        {
            // The resolver and the helper each build their client here, so both use the same block
            // size and retry count.
            return new HttpClient { HttpSetup = { DataBlockSize = 256000 }, MaxRetryCount = 3 };
        }

        #endregion

        #region 建構函數

        /// <summary>
        /// 初始化 UpdateHelper 類別的新執行個體。
        /// </summary>
        public UpdateHelper()
        {
            // Tasks starts empty and stays empty until GenerateUpdateTasks runs.
            Tasks = new List<FileTask>();
            Resolver = null;
            HttpClient = NewHttpClient();
        }

        /// <summary>
        /// 初始化 UpdateHelper 類別的新執行個體，並指定其資訊解析器。
        /// </summary>
        /// <param name="resolver">指定最新版本資訊解析器。</param>
        /// <param name="install">指定本機端應用程式安裝描述。</param>
        public UpdateHelper(ManifestResolver resolver, InstallDescriptor install) : this()
        {
            this.Resolver = resolver;
            this.Install = install;
        }

        /// <summary>
        /// 初始化 UpdateHelper 類別的新執行個體，並指定其應用程式代表網址與安裝資料夾。
        /// </summary>
        /// <param name="appUrl">指定應用程式代表網址。</param>
        /// <param name="option">指定版本選項。</param>
        /// <param name="installFolder">指定安裝資料夾。</param>
        public UpdateHelper(string appUrl, VersionOption option, string installFolder) : this()
        {
            // Builds a resolver and an install descriptor from the raw values. No network access
            // happens until CheckUpdate or Update.
            this.Resolver = new ManifestResolver(appUrl, option);
            this.Install = new InstallDescriptor(installFolder);
        }
        #endregion

        #region 建構函數參數資訊
        /// <summary>
        /// 取得或設定最新版本描述解析器。
        /// </summary>
        public ManifestResolver Resolver { get; set; }

        /// <summary>
        /// 取得或設定本機端應用程式安裝描述。
        /// </summary>
        public InstallDescriptor Install { get; set; }

        #endregion

        #region 內部屬性輔助
        /// <summary>
        /// 取得更新目標資料夾。
        /// </summary>
        private string TargetFolder
        {
            // Both folder properties read Install at each access, so Install must be non-null
            // whenever they are used.
            get { return Install.InstallFolder; }
        }

        /// <summary>
        /// 取得檔案更新暫存資料夾。
        /// </summary>
        private string TempFolder
        {
            get { return Install.TemporalFolder; }
        }

        /// <summary>
        /// 取得目前程式檔案更新指令集。
        /// </summary>
        private List<FileTask> Tasks { get; set; }

        #endregion

        #region 方法：產生更新描述與任務
        /// <summary>
        /// 產生更新描述與任務。
        /// </summary>
        /// <param name="srvRelease">提供產生更新描述與任務的位準描述。</param>
        private void GenerateUpdateTasks(ReleaseManifest srvRelease)
        {
            ReleaseManifest local = this.Install.ReleaseManifest;
            // ToDictionary throws on a duplicate FullName in either manifest. Matching is by
            // exact, case-sensitive name under the default string comparer.
            var srvHash = srvRelease.ToDictionary(x => x.FullName);
            var localHash = local.ToDictionary(x => x.FullName);

            // The list is replaced rather than appended to, so calling this twice does not double
            // the work.
            this.Tasks = new List<FileTask>();

            // Example: the server has a.dll with digest d1 and b.dll, and the local install has
            // a.dll with digest d0 and c.dll. The tasks become a.dll Replace|Download, b.dll
            // Add|Download, then c.dll Delete, in that order.
            foreach (MediaFile x in srvRelease)
            {
                if (localHash.ContainsKey(x.FullName))
                {
                    //檔案已存在,檢查摘要。
                    if (x.Digest != localHash[x.FullName].Digest)
                        this.Tasks.Add(new FileTask(TaskAction.Replace | TaskAction.Download) { File = x });
                    //若摘要相同,則不執行任何動作。
                } else {
                    //檔案不存在,加入工作。
                    this.Tasks.Add(new FileTask(TaskAction.Add | TaskAction.Download) { File = x });
                }
            }

            foreach (MediaFile x in local)
            {
                // Local files missing from the server list get a Delete task without the Download
                // flag, so DownloadAction skips them.
                if (!srvHash.ContainsKey(x.FullName))
                {
                    //不存在為更新檔名單內的刪除之
                    this.Tasks.Add(new FileTask(TaskAction.Delete) { File = x });
                }
            }
        }

        #endregion

        #region 方法：檢查更新
        /// <summary>
        /// 檢查是否有可用的更新。
        /// </summary>
        /// <returns>若有可用的更新則為 true，否則為 false。</returns>
        public bool CheckUpdate()
        {
            // Resolves only once per resolver, because later calls see Success and reuse the
            // cached manifests. Unlike Update, this method does not check Resolver or Install for
            // null.
            if (!Resolver.Success) Resolver.Resolve();
            GenerateUpdateTasks(Resolver.ReleaseManifest);
            // Returns true when any add, replace or delete is pending, including when only
            // deletions are pending.
            return Tasks.Count > 0;
        }
        #endregion

        #region 方法：執行更新
        /// <summary>
        /// 依照 Release 程式檔案來決定一份新的安裝或是更新。
        /// </summary>
        /// <returns>Update Step Script for later use.</returns>
        public PaddingScript Update()
        {
            // Returns a new script filled by the overload below.
            PaddingScript script = new PaddingScript();
            Update(script);
            return script;
        }

        /// <summary>
        /// 依照 Release 程式檔案來決定一份新的安裝或是更新,並將更新產生的指令加入指定腳本。
        /// </summary>
        /// <param name="padding">若省略將不會將執行動作加入任何腳本內。</param>
        public void Update(PaddingScript padding)
        {
            if (this.Resolver == null)
                throw new System.ArgumentException("Resolver 屬性不可為 Null。");

            if (this.Install == null)
                throw new System.ArgumentException("Install 屬性不可為 Null。");

            //解析最新版本描述
            if (!Resolver.Success) Resolver.Resolve();

            //確定本機端目錄存在
            Install.EnsureAvailable();

            //分析工作
            GenerateUpdateTasks(Resolver.ReleaseManifest);

            //下載更新
            DownloadAction download= new UpdateHelper.DownloadAction(this);
            // Digest mismatches are stored on each task rather than thrown. An exception from an
            // HTTP fetch is not caught here, so it ends Update.
            download.Execute();

            //檢查是否更新成功
            var errGroup = (from x in Tasks where x.Error != null select x).ToList();
            if (errGroup.Count > 0)
            {
                // All failed tasks are collected into one UpdateException before anything is
                // written, so a single bad file stops all saving.
                throw new UpdateException("在更新過程中發生一個或多個錯誤。", errGroup.Select(x => x.Error));
            }

            //儲存更新檔
            OnProgressMessage("儲存檔案與建立更新 Script...");
            // With no script given, a fresh one receives the commands and is then dropped. Files
            // are still saved to TempFolder, but no caller sees the commands.
            if (padding == null) padding = new PaddingScript();
            foreach (FileTask file in Tasks)
            {
                // Add and Replace tasks first write their downloaded bytes to the same relative
                // path under TempFolder. SaveData opens the file with FileMode.CreateNew, so a
                // file already present there makes it throw.
                TaskAction action = file.Action;
                //產生工作描述填充檔
                if (action.HasFlag(TaskAction.Add) | action.HasFlag(TaskAction.Replace))
                    file.SaveData(System.IO.Path.Combine(file.GetAbsolutePath(TempFolder)));
                // The temp copy is the source and the install path is the target. GetAbsolutePath
                // throws InvalidDataException when a file name leads outside its base folder, such
                // as ..\x.dll. That stops the loop after earlier files were saved.
                if (action.HasFlag(TaskAction.Add)) padding.Add(file.GetAbsolutePath(TempFolder), file.GetAbsolutePath(TargetFolder));
                if (action.HasFlag(TaskAction.Replace)) padding.Replace(file.GetAbsolutePath(TempFolder), file.GetAbsolutePath(TargetFolder));
                // Delete tasks name only the install path, since nothing was downloaded for them.
                if (action.HasFlag(TaskAction.Delete)) padding.Delete(file.GetAbsolutePath(TargetFolder));
            }

            //產生 release 與 app 檔案
            padding.OutputTextFile(Path.Combine(TargetFolder, @"release.xml"), Resolver.ReleaseManifest.ToXml().ToString());
            // The new release.xml and app.xml text is appended after every file command, so the
            // script writes these files last.
            padding.OutputTextFile(Path.Combine(TargetFolder, @"app.xml"), Resolver.AppManifest.ToXml().ToString());
        }
        #endregion

        #region 事件

        /// <summary>
        /// 下載動作開始。
        /// </summary>
        public event EventHandler DownloadStarted;

        /// <summary>
        /// 下載進度有更動。
        /// </summary>
        public event EventHandler<DownloadProgressEventHandler> DownloadProgressChanged;

        /// <summary>
        /// 下載動作已經完成。
        /// </summary>
        public event EventHandler DownloadCompleted;

        /// <summary>
        /// 更新過程有訊息。
        /// </summary>
        public event EventHandler<ProgressMessageEventArgs> ProgressMessage;


        /// <summary>
        /// Returns at once when nothing is subscribed. Otherwise it raises the event directly on
        /// the owning thread, or re-enters itself through the dispatcher.
        /// </summary>
        private void OnDownloadStarted()
        {
            if (DownloadStarted == null)
                return;
            if (CheckAccess())
            {
                DownloadStarted(this, EventArgs.Empty);
            } else {
                // Invoke(Action) is missing from Mono's WindowsBase, which failed this method at JIT time
                // even on the owning thread; this overload is the same synchronous Send-priority call.
                Dispatcher.Invoke(DispatcherPriority.Send, new Action(() => OnDownloadStarted()));
            }
        }


        /// <summary>
        /// Called from HTTP trip events on worker threads, so the percentage and sizes are passed
        /// as arguments to the marshalled re-entry.
        /// </summary>
        private void OnDownloadProgressChanged(int percentage, int progressSize, int totalSize)
        {
            if (DownloadProgressChanged == null)
                return;
            if (CheckAccess())
            {
                DownloadProgressChanged(this, new DownloadProgressEventHandler(percentage, progressSize, totalSize));
            }
            else
            {
                Dispatcher.Invoke(new Action<int, int, int>((a, b, c) => OnDownloadProgressChanged(a, b, c)), percentage, progressSize, totalSize);
            }
        }


        private void OnDownloadCompleted()
        {
            if (DownloadCompleted == null)
                return;
            if (CheckAccess())
            {
                DownloadCompleted(this, EventArgs.Empty);
            }
            else
            {
                Dispatcher.Invoke(DispatcherPriority.Send, new Action(() => OnDownloadCompleted()));
            }
        }


        /// <summary>
        /// Same pattern as the other raisers: skip when nothing is subscribed, raise directly on
        /// the owning thread, or re-enter synchronously through the dispatcher.
        /// </summary>
        private void OnProgressMessage(string msg)
        {
            if (ProgressMessage == null)
                return;
            if (CheckAccess())
            {
                ProgressMessage(this, new ProgressMessageEventArgs(msg));
            }
            else
            {
                Dispatcher.Invoke(new Action<string>(x => OnProgressMessage(x)), msg);
            }
        }

        /// <summary>
        /// 執行更新腳本。
        /// </summary>
        /// <param name="scriptFile">腳本檔名。</param>
        /// <param name="async">是否進行非同步作業。</param>
        public static void ExecuteScript(string scriptFile, bool async)
        {
            // script.exe is looked up in the folder of the assembly that holds this code, not in
            // the current directory.
            FileInfo executor = new System.IO.FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string scriptExe = System.IO.Path.Combine(executor.DirectoryName, @"script.exe");
            Process proc = null;

            // With async set, "/shadow" is passed as a second quoted argument and the method
            // returns at once. Otherwise it blocks until script.exe exits.
            if (async)
            {
                proc = Process.Start(scriptExe, string.Format("\"{0}\" \"/shadow\"", scriptFile));
            }
            else
            {
                proc = Process.Start(scriptExe, string.Format("\"{0}\"",scriptFile));
            }

            if (!async)
            {
                proc.WaitForExit();
            }
        }
        #endregion

        /// <summary>
        /// Downloads every task that has the Download flag in parallel (one by one when run on the
        /// helper's own thread), using the helper's shared HttpClient. It adds up the bytes
        /// received per URL to report overall progress.
        /// </summary>
        private class DownloadAction
        {

            private UpdateHelper Updater { get; set; }
            private HttpClient Http { get; set; }
            private List<FileTask> Tasks { get; set; }
            /// <summary>
            /// Holds the bytes received so far for each URL. Entries stay after a download
            /// finishes, so the sum covers all downloads in this run.
            /// </summary>
            private Dictionary<string, int> CurrentProgress { get; set; }
            /// <summary>
            /// The sum of File.Size over the download tasks, used as the denominator for the
            /// percentage.
            /// </summary>
            private int TotalProgress { get; set; }

            public DownloadAction(UpdateHelper updater)
            {
                Updater = updater;
                Http = Updater.HttpClient;
                CurrentProgress = new Dictionary<string, int>();
                // Only tasks with the Download flag are kept, which leaves out every Delete task.
                Tasks = (from x in Updater.Tasks
                         where x.Action.HasFlag(TaskAction.Download)
                         select x).ToList();
                TotalProgress = Tasks.Sum(x => x.File.Size);
            }

            public void Execute()
            {
                // Handlers are attached to the helper's shared client for this run only. They are
                // removed in finally even when a fetch throws, so a later Execute does not report
                // every event twice.
                RegistryEvents();
                try
                {
                    Regex pattern = new Regex(@"[/\\]\w+\.xml$", RegexOptions.Singleline);
                    string basePath = pattern.Replace(Updater.Resolver.DownloadUrlBase, string.Empty);
                    Updater.OnDownloadStarted();

                    Action<FileTask> download = (each) =>
                    {
                        string url = string.Format("{0}/{1}", basePath, each.File.UrnFullName);
                        each.Data = Http.Get(url);

                        // Digest checks follow the resolver's VerifySignature setting. A mismatch
                        // is stored on the task rather than thrown, so the other downloads carry
                        // on.
                        if (Updater.Resolver.VerifySignature)
                        {
                            using (SHA1Managed hash = new SHA1Managed())
                            {
                                // The Base64 text of the SHA-1 hash of the downloaded bytes is
                                // compared as a string with the digest listed in the release
                                // manifest.
                                string resultHashSignature = Convert.ToBase64String(hash.ComputeHash(each.Data));
                                if (resultHashSignature != each.File.Digest)
                                {
                                    string msg = string.Format("檔案摘要不正確。\n正確：「{0}」\n實際：「{1}」\n檔案：{2}", each.File.Digest, resultHashSignature, url);
                                    each.Error = new InvalidDataException(msg);
                                }
                            }
                        }

                    };
                    // On the helper's own thread, parallel workers would wait in Dispatcher.Invoke for
                    // this very thread; there the files are fetched one by one and handlers run directly.
                    if (Updater.CheckAccess()) Tasks.ForEach(download);
                    else Parallel.ForEach(Tasks, download);

                    // Raised only when every fetch returns. An exception from a fetch skips this
                    // call, though the finally block still detaches the handlers.
                    Updater.OnDownloadCompleted();
                }
                finally
                {
                    UnregistryEvents();
                }
            }

            private void UnregistryEvents()
            {
                Http.TripStarting -= new EventHandler<HttpTripStartingEventArgs>(Http_TripStarting);
                Http.TripProgressChanged -= new EventHandler<HttpTripEventArgs>(Http_TripProgressChanged);
                Http.TripCompleted -= new EventHandler<HttpTripEventArgs>(Http_TripCompleted);
            }

            private void RegistryEvents()
            {
                Http.TripStarting += new EventHandler<HttpTripStartingEventArgs>(Http_TripStarting);
                Http.TripProgressChanged += new EventHandler<HttpTripEventArgs>(Http_TripProgressChanged);
                Http.TripCompleted += new EventHandler<HttpTripEventArgs>(Http_TripCompleted);
            }

            //http event handlers:
            void Http_TripStarting(object sender, HttpTripStartingEventArgs e)
            {
                string url = e.Trip.TargetUrl;
                Updater.OnProgressMessage(string.Format("開始下載檔案...\n{0}", url));
                // Trip events can arrive from several workers at once, so every access to the
                // dictionary is locked. A repeated start for the same URL resets its count to
                // zero, so a retried trip does not add its bytes twice.
                lock (CurrentProgress)
                {
                    if (CurrentProgress.ContainsKey(url))
                    {
                        CurrentProgress[url] = 0;
                    }
                    else
                    {
                        CurrentProgress.Add(url, 0);
                    }
                }
            }

            void Http_TripProgressChanged(object sender, HttpTripEventArgs e)
            {
                string url = e.Trip.TargetUrl;
                lock (CurrentProgress)
                {
                    // The value replaces the stored one rather than adding to it, so it is treated
                    // as the trip's count so far.
                    CurrentProgress[url] = e.Trip.BytesReceived;
                }

                int curValue = GetCurrentProgressValue();
                int percentage = CalcProgress(curValue);
                
                // Raised outside the lock, so the synchronous dispatcher call does not hold up
                // other workers' updates.
                Updater.OnDownloadProgressChanged(percentage, curValue, TotalProgress);
            }

            void Http_TripCompleted(object sender, HttpTripEventArgs e)
            {
                string url = e.Trip.TargetUrl;
                lock (CurrentProgress)
                {
                    // The final count is stored, so the file's share stays at its full size in
                    // later sums.
                    CurrentProgress[url] = e.Trip.BytesReceived;
                }
                int curValue = GetCurrentProgressValue();
                int percentage = CalcProgress(curValue);

                Updater.OnDownloadProgressChanged(percentage, curValue, TotalProgress);
            }

            private int CalcProgress(int curSize)
            {
                // The value is widened to long before multiplying, because curSize * 100 would
                // overflow int once more than about 21 MB has arrived. For example, 250 of 1000
                // bytes gives 25. When only empty files are fetched (a total of 0), it is 100.
                return TotalProgress == 0 ? 100 : (int)((((long)curSize) * 100) / TotalProgress);
            }

            private int GetCurrentProgressValue()
            {
                lock (CurrentProgress)
                {
                    // Sums under the lock so the enumeration never meets a concurrent insert. For
                    // example, 300 bytes from one URL and 200 from another give 500.
                    return CurrentProgress.Sum(x => x.Value);
                }
            }

        }
    }

    /// <summary>
    /// 表示下載進度變更事件。
    /// </summary>
    public class DownloadProgressEventHandler : EventArgs
    {

        /// <summary>
        /// 初始化 DownloadProgressEventHandler 類別的新執行個體。
        /// </summary>
        /// <param name="progressPercentage">下載目前進度(以整數百分比表示)。</param>
        /// <param name="progressSize">下載目前進度(以 Byte 水平表示)。</param>
        /// <param name="totalSize">下載總大小。</param>
        public DownloadProgressEventHandler(int progressPercentage, int progressSize, int totalSize) {
            ProgressPercentage = progressPercentage;
            ProgressSize = progressSize;
            TotalSize = totalSize;
        }

        /// <summary>
        /// 取得下載目前進度(以整數百分比表示)。
        /// </summary>
        public int ProgressPercentage { get; private set; }
        
        /// <summary>
        /// 取得下載目前進度(以 Byte 水平表示)。
        /// </summary>
        public int ProgressSize { get; private set; }
        
        /// <summary>
        /// 取得下載總大小。
        /// </summary>
        public int TotalSize { get; private set; }

    }

    /// <summary>
    /// 表示更新過程中產生的訊息事件參數。
    /// </summary>
    public class ProgressMessageEventArgs : EventArgs
    {

        /// <summary>
        /// 初始化 ProgressMessageEventArgs 的新執行個體。
        /// </summary>
        /// <param name="msg">更新過程中產生的訊息。</param>
        public ProgressMessageEventArgs(string msg) {
            Message = msg;
        }

        /// <summary>
        /// 取得更新過程中產生的訊息。
        /// </summary>
        public string Message { get; private set; }

    }

}
