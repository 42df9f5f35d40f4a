/*
 * Runs automatic updates of install folders on thread-pool threads. UpdateAsync builds an
 * UpdateHelper for the request, registers it in the Requests and Clients maps and queues
 * ProcessRequest. ProcessRequest resolves the manifests and checks for a newer version; when one
 * exists, it records the install steps in a script file saved in the install folder. Progress
 * events from each helper and resolver reach their request through the two maps, under a lock on
 * Requests. The three static events are raised with a null sender.
 */
using FISCA.Deployment;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Linq;

namespace FISCA
{
    internal static class UpdateManager
    {
        /// <summary>
        /// Name of the script file saved in the install folder; DeleteOriginFiles leaves it in
        /// place.
        /// </summary>
        public const string ScriptName = "_update_padding.xml";

        /// <summary>
        /// 自動更新紀錄所存放的資料夾位置。
        /// </summary>
        public const string UpdateLogName = "_update_logs";

        /// <summary>
        /// Matches the start of the names GenerateLogFileName builds.
        /// </summary>
        public const string LogFilePrefix = "update_log_";

        /// <summary>
        /// Raised on the calling thread once the request is registered; DownloadStarted and
        /// RequestComplete are raised on the worker thread.
        /// </summary>
        public static event EventHandler<UpdateEventArgs> RequestStarted;

        public static event EventHandler<UpdateEventArgs> DownloadStarted;

        public static event EventHandler<UpdateEventArgs> RequestComplete;

        public static UpdateRequest UpdateAsync(Module mod)
        {
            return UpdateManager.UpdateAsync(mod, false);
        }

        public static UpdateRequest UpdateAsync(Module mod, bool forceUpdate)
        {
            // Local modules get no request, so callers must handle a null result.
            if (mod.IsLocalModule)
            {
                return null;
            }
            else
            {
                // The constructor may replace the module's option with one chosen by marker files
                // in the install folder.
                UpdateRequest req = new UpdateRequest(mod.DownloadUrl, mod.InstallFolder, mod.VersionOption);
                // Started first, so a start that throws leaves no mark and no waiter behind. The
                // waiter returns once the worker signals, even when that came before it was queued.
                UpdateManager.UpdateAsync(req, forceUpdate);
                mod.IsDownloading = true;
                ThreadPool.QueueUserWorkItem(delegate (object arg)
                {
                    req.WaitComplete();
                    mod.IsDownloading = false;
                });
                return req;
            }
        }

        public static void UpdateAsync(UpdateRequest req)
        {
            UpdateManager.UpdateAsync(req, false);
        }

        /// <summary>
        /// With forceUpdate, the local app.xml and release.xml are removed before anything else,
        /// and the worker later queues deletion of the old files as well.
        /// </summary>
        public static void UpdateAsync(UpdateRequest req, bool forceUpdate)
        {
            if (forceUpdate)
            {
                UpdateManager.DeleteManifestInfo(req);
            }

            // Registration comes before queueing, since the worker reads req.Updater and the
            // progress handlers look the helper up in the maps.
            UpdateManager.NewUpdateClient(req);
            // Both waiters are cleared before the work is queued, so this reset cannot undo the
            // worker's SetCheckVersion or SetComplete.
            req.ResetWait();
            ThreadPool.QueueUserWorkItem(delegate (object arg)
            {
                UpdateManager.ProcessRequest(arg as UpdateRequest, forceUpdate);
            }, req);
        }

        public static IEnumerable<UpdateRequest> UpdatingList
        {
            get
            {
                lock (UpdateManager.Requests)
                {
                    // Returns a read-only copy taken under the lock, holding only requests between
                    // registration and DequeueRequest.
                    return new List<UpdateRequest>(UpdateManager.Requests.Values).AsReadOnly();
                }
            }
        }

        private static void ProcessRequest(UpdateRequest request, bool forceUpdate)
        {
            UpdateHelper helper = request.Updater;
            string startProcess = request.StartProcess;
            // Hooked before Resolve so resolver messages reach Progress.Message. The log is hooked
            // separately by the Updater setter, so each message lands in both places.
            helper.Resolver.ProgressMessage += new EventHandler<ProgressMessageEventArgs>(UpdateManager.Resolver_ProgressMessage);
            helper.ProgressMessage += new EventHandler<ProgressMessageEventArgs>(UpdateManager.Client_ProgressMessage);
            helper.DownloadProgressChanged += new EventHandler<DownloadProgressEventHandler>(UpdateManager.Client_DownloadProgressChanged);
            try
            {
                helper.Resolver.Resolve();
                request.Log.CollectManifestInfo();
                bool hasNewVersion = helper.CheckUpdate();
                // HasNewVersion is stored before SetCheckVersion, so a thread released from
                // WaitCheckVersion reads the result.
                request.Progress.HasNewVersion = hasNewVersion;
                request.SetCheckVersion();
                if (hasNewVersion)
                {
                    if (UpdateManager.DownloadStarted != null)
                    {
                        UpdateManager.DownloadStarted(null, new UpdateEventArgs(request));
                    }

                    string scriptFile = Path.Combine(request.InstallFolder, ScriptName);
                    PaddingScript script = new PaddingScript();

                    if (!string.IsNullOrWhiteSpace(request.WaitRelease))
                    {
                        script.WaitRelease(request.WaitRelease);
                    }

                    // The old files are queued for deletion before helper.Update adds its own
                    // steps.
                    if (forceUpdate)
                    {
                        UpdateManager.DeleteOriginFiles(request, script);
                    }

                    helper.Update(script);
                    // Removal of the temporary folder and of the script file itself, then the
                    // optional process start, are added after whatever helper.Update recorded;
                    // Save writes the whole list into the install folder.
                    script.Delete(helper.Install.TemporalFolder);
                    script.Delete(scriptFile);

                    if (!string.IsNullOrWhiteSpace(startProcess))
                    {
                        script.StartProcess(startProcess);
                    }

                    script.Save(scriptFile);
                }
            }
            catch (Exception ex)
            {
                // The exception goes to Progress.Error for callers and, as ErrorReport XML, to the
                // log.
                request.Progress.Error = ex;
                request.Log.Error = XElement.Parse(ErrorReport.Generate(ex));
            }
            finally
            {
                // Set again here so a failure before the check still releases WaitCheckVersion;
                // setting an event that is already set has no effect.
                request.SetCheckVersion();
                // Waiters released here can resume while the log is still being written, the
                // request dequeued and RequestComplete raised.
                request.SetComplete();

                // A run that finds no new version and has no error writes no log. Otherwise the
                // log goes into InstallFolder\_update_logs, named from the log's timestamp.
                if (request.Progress.HasNewVersion || request.Progress.Error != null)
                {
                    string logFile = Path.Combine(request.InstallFolder, UpdateLogName, GenerateLogFileName(request.Log));
                    request.Log.OutputLog(logFile);
                }

                helper.Resolver.ProgressMessage -= new EventHandler<ProgressMessageEventArgs>(UpdateManager.Resolver_ProgressMessage);
                helper.ProgressMessage -= new EventHandler<ProgressMessageEventArgs>(UpdateManager.Client_ProgressMessage);
                helper.DownloadProgressChanged -= new EventHandler<DownloadProgressEventHandler>(UpdateManager.Client_DownloadProgressChanged);

                // Handlers are unhooked before the maps are cleared, so no later event looks up a
                // helper that is no longer registered.
                UpdateManager.DequeueRequest(request);
                if (UpdateManager.RequestComplete != null)
                {
                    UpdateManager.RequestComplete(null, new UpdateEventArgs(request));
                }
            }
        }

        private static string GenerateLogFileName(UpdateLog updateLog)
        {
            const string filenameFormat = "update_log_{0}.xml";
            // A log stamped at 14:05:09 gets a name ending in -14-05-09.xml after year, month and
            // day; two logs in the same second get the same name.
            string time = updateLog.Timestamp.ToString("yyyy-MM-dd-HH-mm-ss");
            return string.Format(filenameFormat, time);
        }

        private static void DeleteOriginFiles(UpdateRequest request, PaddingScript script)
        {
            // Top-level entries with these names are kept, compared without regard to case: the
            // script, the log folder, downloading.flag and _update_temporal.
            HashSet<string> names = new HashSet<string>(new string[] { UpdateManager.ScriptName, UpdateManager.UpdateLogName, "downloading.flag", "_update_temporal" }, StringComparer.OrdinalIgnoreCase);

            foreach (string name in Directory.EnumerateFileSystemEntries(request.InstallFolder))
            {
                FileInfo fi = new FileInfo(name);
                if (!names.Contains(fi.Name))
                {
                    // Deletion is only recorded in the script, for files and folders alike.
                    script.Delete(name);
                }
            }

            script.DeleteEmpty(request.InstallFolder);
        }

        private static void DeleteManifestInfo(UpdateRequest request)
        {
            string app = Path.Combine(request.InstallFolder, "app.xml");
            string release = Path.Combine(request.InstallFolder, "release.xml");
            FileInfo appInfo = new FileInfo(app);
            FileInfo releaseInfo = new FileInfo(release);

            if (appInfo.Exists)
            {
                appInfo.Delete();
            }

            if (releaseInfo.Exists)
            {
                releaseInfo.Delete();
            }

            appInfo.Refresh();
            releaseInfo.Refresh();
        }

        private static void Client_DownloadProgressChanged(object sender, DownloadProgressEventHandler e)
        {
            lock (UpdateManager.Requests)
            {
                // sender is the helper whose download moved, and the indexer throws for an
                // unregistered helper; the handlers are hooked only while their helper is
                // registered.
                UpdateProgress progress = UpdateManager.Requests[sender as UpdateHelper].Progress;
                progress.Percentage = e.ProgressPercentage;
                progress.TotalSize = e.TotalSize;
                progress.ProgressSize = e.ProgressSize;
            }
        }

        private static void Resolver_ProgressMessage(object sender, ProgressMessageEventArgs e)
        {
            lock (UpdateManager.Requests)
            {
                // A resolver reaches its request in two steps: Clients maps the resolver to its
                // helper, and Requests maps the helper to the request.
                UpdateManager.Requests[UpdateManager.Clients[sender as ManifestResolver]].Progress.Message.AppendLine(e.Message);
            }
        }

        private static void Client_ProgressMessage(object sender, ProgressMessageEventArgs e)
        {
            lock (UpdateManager.Requests)
            {
                UpdateManager.Requests[sender as UpdateHelper].Progress.Message.AppendLine(e.Message);
            }
        }

        /// <summary>
        /// Keyed by helper. Every access takes the lock on this dictionary, which also guards
        /// Clients.
        /// </summary>
        private static Dictionary<UpdateHelper, UpdateRequest> Requests { get; set; } = new Dictionary<UpdateHelper, UpdateRequest>();

        private static Dictionary<ManifestResolver, UpdateHelper> Clients { get; set; } = new Dictionary<ManifestResolver, UpdateHelper>();

        /// <summary>
        /// Setting Updater also hooks the request's log to the new helper; every resolver made here
        /// has signature checking switched on.
        /// </summary>
        private static void NewUpdateClient(UpdateRequest req)
        {
            ManifestResolver resolver = Module.GetResolver(req.AppUrl, req.VersionOption);
            resolver.VerifySignature = true;
            req.Updater = new UpdateHelper(resolver, new InstallDescriptor(req.InstallFolder));
            UpdateManager.EnqueueRequest(req);
            if (UpdateManager.RequestStarted != null)
            {
                UpdateManager.RequestStarted(null, new UpdateEventArgs(req));
            }
        }

        /// <summary>
        /// Both maps change together under the lock the readers take on Requests, so every
        /// registered resolver has a helper and a request. Dictionary.Add throws if the same
        /// helper is added twice.
        /// </summary>
        private static void EnqueueRequest(UpdateRequest req)
        {
            UpdateHelper helper = req.Updater;
            lock (UpdateManager.Requests)
            {
                UpdateManager.Requests.Add(helper, req);
                UpdateManager.Clients.Add(helper.Resolver, helper);
            }
        }

        private static void DequeueRequest(UpdateRequest req)
        {
            UpdateHelper helper = req.Updater;
            lock (UpdateManager.Requests)
            {
                // Remove on a missing key returns false, so a second dequeue does not throw.
                UpdateManager.Requests.Remove(helper);
                UpdateManager.Clients.Remove(helper.Resolver);
            }
        }
    }

    /// <summary>
    /// 自動更新的事件引數。
    /// </summary>
    public class UpdateEventArgs : EventArgs
    {
        internal UpdateEventArgs(UpdateRequest request)
        {
            this.Request = request;
        }

        /// <summary>
        /// 更新要求。
        /// </summary>
        public UpdateRequest Request { get; private set; }
    }
}
