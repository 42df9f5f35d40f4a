/*
 * Records each HTTP trip completed through Connection.DefaultHttpManager, together with the
 * calling stack frames outside framework namespaces, into the shared Histories list, and writes
 * the records out as XML at intervals. FlashData drains the list under its lock and saves one
 * Records element to a discovered IPerformanceStorage provider. It saves to DefaultStorage instead
 * when there is no provider or the provider fails. FlashData runs every 20 seconds from SaveTimer
 * and again on application exit. After a provider save, DealySaveTimer forwards XML files from the
 * default log folder to the provider, and CleanupTimer deletes log files older than seven days.
 * Nothing starts until RegisterService runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Threading;
using FISCA.DSAClient.HttpUtil;
using FISCA.DSAUtil;
using FISCA.Net;
using FISCA.DSAClient;
using FISCA.Authentication;
using Timer = System.Threading.Timer;

namespace FISCA
{
    public class PerformanceService
    {

        /// <summary>
        /// Shared buffer that the trip handler writes and FlashData drains; every access locks on
        /// the list itself.
        /// </summary>
        internal static List<PerformanceRecord> Histories = null;
        internal static Timer SaveTimer = null;
        internal static Timer DealySaveTimer = null;
        internal static Timer CleanupTimer = null;

        internal static IPerformanceStorage DefaultStorage { get; set; }

        /// <summary>
        /// FlashData treats a null result as having no provider and falls back to DefaultStorage.
        /// </summary>
        internal static IPerformanceStorage GetStorageProvider()
        {
            return CustomizationService.Discover<IPerformanceStorage>(); 
        }

        /// <summary>
        /// Guards RegisterService so that a second call adds no more timers or event handlers.
        /// </summary>
        private static bool IsRegistered = false;

        internal static void RegisterService()
        {
            if (!IsRegistered)
            {

                // The list and default storage are created before the timers because SaveTimer
                // fires at once (due time 0) and its callback locks Histories.
                Histories = new List<PerformanceRecord>();
                DefaultStorage = new DefaultStorage();

                SaveTimer = new Timer(SaveCallback, null, 0, 20000);
                // Created disabled; FlashData arms it after a provider save, and its callback then
                // re-arms it one minute later.
                DealySaveTimer = new Timer(DealySaveCallback, null, Timeout.Infinite, Timeout.Infinite);
                // First runs three minutes after registration, then every hour.
                CleanupTimer = new Timer(CleanupCallback, null, new TimeSpan(0, 3, 0), new TimeSpan(1, 0, 0));

                //只記錄經過Connection的連線
                Connection.DefaultHttpManager.TripCompleted += new EventHandler<FISCA.DSAClient.HttpUtil.HttpTripEventArgs>(DefaultHttpManager_TripCompleted);

                // Flushes any records still buffered when the application exits.
                Application.ApplicationExit += Application_ApplicationExit;

                IsRegistered = true;
            }
        }

        internal static void Application_ApplicationExit(object sender, EventArgs e)
        {
            FlashData();
        }

        internal static void SaveCallback(object state)
        {
            FlashData();
        }

        /// <summary>
        /// Searches LogPath and all of its subfolders, including archive and fail, and deletes each
        /// matching file created more than seven days ago; an error is written to RTOut and ends
        /// that run.
        /// </summary>
        internal static void CleanupCallback(object state)
        {
            try
            {
                //清除超過 7 天的資料
                string path = FISCA.DefaultStorage.LogPath;
                string filter = string.Format("{0}*.xml", FISCA.DefaultStorage.FilePrefix);
                foreach (string file in Directory.EnumerateFiles(path, filter, SearchOption.AllDirectories))
                {
                    FileInfo fi = new FileInfo(file);
                    if (DateTime.Now - fi.CreationTime > new TimeSpan(7, 0, 0, 0))
                    {
                        fi.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                RTOut.WriteError(ex);
            }
        }

        /// <summary>
        /// Sends files matching the prefix in the top level of LogPath to the provider, at most
        /// three per run, with unreadable files counted too. Saved files move to archive and
        /// unreadable ones to fail, so each run reaches files that earlier runs left.
        /// </summary>
        internal static void DealySaveCallback(object state)
        {
            try
            {
                string archive = Path.Combine(FISCA.DefaultStorage.LogPath, "archive");
                string fail = Path.Combine(FISCA.DefaultStorage.LogPath, "fail");

                if (!Directory.Exists(archive))
                    System.IO.Directory.CreateDirectory(archive);

                if (!Directory.Exists(fail))
                    System.IO.Directory.CreateDirectory(fail);

                string filter = string.Format("{0}*.xml", FISCA.DefaultStorage.FilePrefix);

                int count = 0;
                foreach (string file in Directory.EnumerateFiles(FISCA.DefaultStorage.LogPath, filter))
                {
                    if (count >= 3)
                        break;

                    FileInfo fi = new FileInfo(file);
                    XElement doc = null;

                    //有可能有損毀的XML檔案
                    try
                    {
                        doc = XElement.Load(file);
                    }
                    catch (Exception ex)
                    {
                        RTOut.WriteError(ex);
                        File.Move(file, Path.Combine(fail, fi.Name));
                    }

                    if (doc != null)
                    {
                        // Reached only through the timer that FlashData arms in its provider
                        // branch.
                        GetStorageProvider().Save(doc);

                        File.Move(file, Path.Combine(archive, fi.Name));
                    }
                    count++;
                }
                // Re-arms for one minute later only after a run without errors; an exception skips
                // this, and the chain stops until FlashData arms it again.
                DealySaveTimer.Change(new TimeSpan(0, 1, 0), Timeout.InfiniteTimeSpan);
            }
            catch (Exception ex)
            {
                RTOut.WriteError(ex);
            }
        }


        /// <summary>
        /// Swaps the buffer out under the lock, so trip handlers wait only for the copy and not for
        /// the save; with nothing buffered, nothing is written.
        /// </summary>
        private static void FlashData()
        {
            XElement saveXml = new XElement("Records");

            try
            {
                PerformanceRecord[] records = null;
                lock (Histories)
                {
                    records = Histories.ToArray();
                    Histories.Clear();
                }

                if (records.Length == 0)
                    return;

                foreach (PerformanceRecord record in records)
                    saveXml.Add(record.ToXmlData());

                // Stamps the flush with the date only, with no time of day.
                saveXml.SetAttributeValue("SaveTimestamp", DateTime.Now.ToString("yyyy/MM/dd"));

                // Without a discovered provider, records go to DefaultStorage and DealySaveTimer
                // is not armed.
                if (GetStorageProvider() == null)
                {
                    DefaultStorage.Save(saveXml);
                }
                else
                {
                    GetStorageProvider().Save(saveXml);
                    // Ten seconds after a provider save, DealySaveCallback starts sending files
                    // from the log folder.
                    DealySaveTimer.Change(new TimeSpan(0, 0, 10), Timeout.InfiniteTimeSpan);
                }

            }
            catch (Exception ex)
            {
                RTOut.WriteError(ex);
                // If building or saving fails, the drained records go to DefaultStorage instead;
                // if that fails too they are lost, because Histories was already cleared.
                try
                {
                    DefaultStorage.Save(saveXml);
                }
                catch
                {
                }
            }


        }

        /// <summary>
        /// Walks the whole current stack and keeps the frames whose type matches no filter prefix.
        /// The test uses AssemblyQualifiedName, which begins with the type's full name, so the
        /// prefixes match namespaces: "System.Windows.Forms.Control, System.Windows.Forms, ..."
        /// starts with "System." and is skipped. On any error the trip is not recorded and the
        /// error goes to RTOut.
        /// </summary>
        internal static void DefaultHttpManager_TripCompleted(object sender, FISCA.DSAClient.HttpUtil.HttpTripEventArgs e)
        {
            try
            {
                //要跳過的物件
                string[] filter = new string[] { "FISCA.", "System.", "Microsoft.", "drarelix.", "drarelixdiag." };

                List<PerformanceRecord.FrameInfo> frames = new List<PerformanceRecord.FrameInfo>();
                foreach (StackFrame sframe in (new StackTrace()).GetFrames())
                {
                    MethodBase method = sframe.GetMethod();
                    Type type = method.ReflectedType;
                    string name = type.AssemblyQualifiedName;

                    if (!IsContinue(filter, name))
                        frames.Add(new PerformanceRecord.FrameInfo(method.Name, type.FullName, type.Assembly.GetName().Name, type.Assembly.GetName().Version.ToString()));
                }

                // Locked because FlashData may be draining the list on a timer thread at the same
                // moment.
                lock (Histories)
                {
                    Histories.Add(new PerformanceRecord(
                        DSAServices.AccessPoint,
                        e.Trip,
                        frames));
                }
            }
            catch (Exception ex)
            {
                RTOut.WriteError(ex);
            }
        }

        /// <summary>
        /// True when the name starts with any prefix, meaning the frame is left out.
        /// </summary>
        private static bool IsContinue(string[] filter, string assemblyName)
        {
            foreach (string item in filter)
            {
                if (assemblyName.StartsWith(item)) return true;
            }
            return false;
        }
    }
}
