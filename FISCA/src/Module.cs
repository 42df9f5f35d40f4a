/*
 * Describes one module and the work done on its install folder, which holds app.xml, release.xml,
 * Startup.xml, update logs and flag files. Most members read these files on each call instead of
 * caching them, so Title and CurrentVersion follow the disk. GetInstallModuleList builds modules
 * from the service's global app list, falling back to the older module list when that gives none.
 * ScanStartup then finds entry methods from Startup.xml or by scanning assemblies for
 * MainMethodAttribute. InstallFolder must be set before folder-based calls, since its setter also
 * creates the prober the scan uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Reflection;
using System.Xml.XPath;
using FISCA.DSAClient;
using System.Windows.Forms;
using FISCA.Observer;
using FISCA.DSAUtil;
using FISCA.Deployment;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using FISCA.Authentication;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace FISCA
{
    public class Module
    {
        internal const string DownloadingFlagName = "downloading.flag";
        internal const string AvailableFileName = "available.xml";

        public const string FiscaAEModuleType = "FiscaAEModule";
        public const string FiscaModuleType = "FiscaModule";

        /// <summary>
        /// Backing field for InstallFolder.
        /// </summary>
        string _local_folder = string.Empty;

        /// <summary>
        /// Defaults describe a local module: no Uri, Stable versions, auto-update on and an empty
        /// startup list until ScanStartup runs; assigning InstallFolder here already builds a
        /// prober for the empty path.
        /// </summary>
        internal Module()
        {
            this.Identify = string.Empty;
            this.Uri = string.Empty;
            this.IsAutoUpdate = true;
            this.InstallFolder = string.Empty;
            this.VersionOption = VersionOption.Stable;
            this.IsAddition = false;
            this.IsLocalModule = true;
            this.IsLoaded = false;
            this.Startups = (new List<StartupPoint>()).AsReadOnly();
        }

        /// <summary>
        /// A module built from a Uri counts as a cloud module, which enables DownloadUrl, the
        /// consistency check and the app.xml test in IsAvailable.
        /// </summary>
        internal Module(string uri)
            : this()
        {
            this.Uri = uri;
            this.IsLocalModule = false;
        }

        /// <summary>
        /// 取得或設定模組的全域唯一識別碼。
        /// </summary>
        public string Identify { get; set; }
        /// <summary>
        /// 取得模組真實的顯示名稱 (取自 app.xml)。
        /// </summary>
        public string Title 
        {
            get
            {
                // The manifest is read from disk on each call; without app.xml the title falls
                // back to the Uri.
                if (GetAppManifest() != null)
                    return GetAppManifest().Title;
                else
                    return Uri;            
            }
        }
        /// <summary>
        /// 取得模組的組態檔案路徑(以參數值為主)。
        /// </summary>
        public string Uri { get; internal set; }
        /// <summary>
        /// 取得模組的組態下載專用檔案路徑(將參數值移除)。
        /// </summary>
        public string DownloadUrl
        {
            get
            {
                // Local modules have no download address; for cloud modules the query parameters
                // are stripped from the Uri.
                if (this.IsLocalModule)
                    return string.Empty;
                else 
                    return ManifestResolver.TrimParametsers(this.Uri);
            }
        }
        /// <summary>
        /// 取得模組的安裝目錄，將會依據 Uri 及 InstallCate 決定。
        /// </summary>
        public string InstallFolder
        {
            get { return _local_folder; }
            set
            {
                // Each new folder replaces the prober, so the RecursiveProbe.flag test is redone
                // against the new path.
                this._local_folder = value;
                this.AssemblyProber = new ModuleAssemblyProber(value);
            }
        }
        /// <summary>
        /// 取得模組目前的版本。
        /// </summary>
        public Version CurrentVersion
        {
            get 
            {
                // Without release.xml the reported version is 1.0.0.0.
                if (this.GetReleaseManifest() != null)
                    return this.GetReleaseManifest().Version;
                else
                    return new Version("1.0.0.0");
            }
        }
        /// <summary>
        /// 取得模組的排除版本方式。
        /// </summary>
        public VersionOption VersionOption { get; internal set; }

        /// <summary>
        /// 取得模組的啟動點。
        /// </summary>
        public IList<StartupPoint> Startups { get; set; }


        /// <summary>
        /// Parameters come from the query part of the Uri; a Uri without parameters, or any failure
        /// while parsing them, gives an empty parameter set instead of an exception.
        /// </summary>
        public DeployParameters GetDeployParametsers()
        {
            try
            {
                string url = this.Uri;
                if (ManifestResolver.ContainsParameters(url))
                    return new DeployParameters(url);
                else
                    return new DeployParameters();
            }
            catch (Exception)
            {
                return new DeployParameters();
            }
        }

        public ManifestResolver GetResolver()
        {
            return GetResolver(this.Uri, this.VersionOption);
        }

        /// <summary>
        /// Returns null when app.xml is missing; the file is loaded again on every call.
        /// </summary>
        public AppManifest GetAppManifest()
        {
            string file = System.IO.Path.Combine(this.InstallFolder, "app.xml");

            if (File.Exists(file))
            {
                AppManifest app = new AppManifest();
                app.Load(file);

                return app;
            }

            return null;
        }

        /// <summary>
        /// Same pattern for release.xml: null when the file is missing, a fresh load otherwise.
        /// </summary>
        public ReleaseManifest GetReleaseManifest()
        {
            string file = System.IO.Path.Combine(this.InstallFolder, "release.xml");

            if (File.Exists(file))
            {
                ReleaseManifest rls = new ReleaseManifest();
                rls.Load(file);

                return rls;
            }

            return null;
        }

        /// <summary>
        /// 比對已安裝的檔案與 release.xml：遺失的檔案從紀錄中移除，內容不同的檔案記下實際摘要，
        /// 下次更新時便會重新下載它們。
        /// </summary>
        public void IsLocalFileConsistency()
        {
            // Local modules are never updated; a module not installed yet has nothing to check.
            ReleaseManifest release = this.IsLocalModule ? null : this.GetReleaseManifest();
            if (release == null)
                return;

            bool changed = false;
            // ToList iterates over a copy, so release.Remove can run inside the loop.
            foreach (MediaFile file in release.ToList())
            {
                string path = System.IO.Path.Combine(this.InstallFolder, file.FullName);
                if (!File.Exists(path))
                {
                    release.Remove(file);
                    changed = true;
                    continue;
                }

                // The same digest the update checks downloads with: SHA-1 of the bytes, Base64.
                string digest;
                using (var sha1 = new System.Security.Cryptography.SHA1Managed())
                    digest = Convert.ToBase64String(sha1.ComputeHash(File.ReadAllBytes(path)));

                if (digest != file.Digest)
                {
                    file.Digest = digest;
                    changed = true;
                }
            }

            // The manifest is written back only when an entry was dropped or a digest changed.
            if (changed)
                release.Save(System.IO.Path.Combine(this.InstallFolder, ReleaseManifest.StandardFileName));
        }

        private AssemblyName GetAssemblyNames(List<XElement> attributes)
        {
            foreach (XElement attribute in attributes)
            {
                if(attribute.Name != "Version")
                    continue;
            }

            return null;
        }

        #region 檢視升版記錄
        /// <summary>
        /// 檢視升版記錄
        /// </summary>
        public IEnumerable<UpdateLog> GetUpdateLogs()
        {
            // As an iterator, the folder is checked only when enumeration starts, and each log
            // file is parsed only as the caller advances; files come sorted by path with the
            // default string comparison.
            string updateLogFolder = System.IO.Path.Combine(this.InstallFolder, "_update_logs");

            if (!Directory.Exists(updateLogFolder))
                yield break;

            List<string> files = new List<string>();
            files.AddRange(Directory.EnumerateFiles(updateLogFolder, "update_log_*.xml"));
            files.Sort();
            foreach (string file in files)
            {
                yield return new UpdateLog(XElement.Load(file));
            }
        }

        /// <summary>
        /// 清除升級記錄
        /// </summary>
        public void ClearUpdateLogs()
        {
            // Deletes the whole log folder and its contents, after which GetUpdateLogs yields
            // nothing.
            string updateLogFolder = System.IO.Path.Combine(this.InstallFolder, "_update_logs");

            if (Directory.Exists(updateLogFolder))
                Directory.Delete(updateLogFolder, true);
        }

        #endregion

        #region 靜態方法
        /// <summary>
        /// 取得指定 URL 及升級開關的解析工具。開發者不需使用此方法。
        /// </summary>
        public static ManifestResolver GetResolver(string appUrl, VersionOption option)
        {
            // Only the part before the parameters decides the resolver: a path ending in /app.xml,
            // in any case, gets ManifestResolver with the version option, for example
            // ".../mod/app.xml?x=1"; anything else gets FCManifestResolver, which is not given the
            // option.
            if (string.IsNullOrWhiteSpace(appUrl))
                throw new ArgumentException("AppUrl 不可為空白。");

            if (ManifestResolver.TrimParametsers(appUrl).EndsWith("/app.xml", StringComparison.OrdinalIgnoreCase))
                return new ManifestResolver(appUrl, option); //一般發佈模式
            else
                return new FCManifestResolver(appUrl); //檔案正式發佈模式
        }

        /// <summary>
        /// 取得目前程式碼所屬的模組。
        /// </summary>
        public static Module GetCurrentModule()
        {
            // StackTrace(1) skips this method, so frame 0 is the caller, and the caller's
            // reflected type decides the module.
            return GetCurrentModule(new StackTrace(1).GetFrame(0).GetMethod().ReflectedType);
        }

        /// <summary>
        /// 取得指定型別所屬的模組。
        /// </summary>
        public static Module GetCurrentModule(Type type)
        {
            // A module matches when its install folder equals the assembly file's directory,
            // compared in lower case; the first match wins, and an assembly in a subfolder of a
            // module folder matches none and gives null.
            FileInfo asmfile = new FileInfo(type.Assembly.Location);

            var modules = (from module in RTContext.Modules
                           where module.InstallFolder.ToLower() == asmfile.DirectoryName.ToLower()
                           select module).ToList();

            if (modules.Count > 0)
                return modules[0];
            else
                return null;
        }


        #region Obsolete : 已作廢之開關
        internal static string InsertApp(string appUrl, string verOption)
        {
            return InsertApp(appUrl, verOption, FiscaAEModuleType);
        }

        /// <summary>
        /// 將模組新增至
        /// </summary>
        internal static string InsertApp(string appUrl, string verOption, string type)
        {
            // Builds Request/App with AppUrl, Type and Config/Content/VersionOption, sends
            // GlobalApp.Insert over the admin connection and returns the NewID text of the
            // response.
            XElement request = new XElement("Request");

            request.Add(new XElement("App"
                , new XElement("AppUrl", appUrl)
                , new XElement("Type", type)
                , new XElement("Config"
                    , new XElement("Content"
                        , new XElement("VersionOption", verOption)))));

            string method = "GlobalApp.Insert";

            Envelope message = new Envelope(new XmlStringHolder(request.ToString()));

            XmlHelper response = new XmlHelper(DSAServices.AdminConnection.Connection.SendRequest(method, message).Body.XmlString);

            return response.GetElement("NewID").InnerText;
        }

        /// <summary>
        /// 刪除模組
        /// </summary>
        internal static void DeleteApp(string identify)
        {
            // Sends GlobalApp.Delete carrying only the app ID.
            XElement request = new XElement("Request");

            request.Add(
                new XElement("App", new XElement("ID", identify))
            );

            string method = "GlobalApp.Delete";

            Envelope message = new Envelope(new XmlStringHolder(request.ToString()));

            DSAServices.AdminConnection.Connection.SendRequest(method, message);
        }

        /// <summary>
        /// 更改所有模組版本開關
        /// </summary>
        internal static void UpdateAppVersionOption(XElement apps)
        {
            // The caller's element is sent as the request body as it is.
            string method = "GlobalApp.Update";

            Envelope message = new Envelope(new XmlStringHolder(apps.ToString()));

            DSAServices.AdminConnection.Connection.SendRequest(method, message);   
        }
        #endregion

        /// <summary>
        /// 取得DSA上目前書記中心登錄的模組資訊。
        /// </summary>
        internal static ModuleCollection GetInstallModuleList()
        {
            // Each global app becomes a cloud module whose folder under ModulesPath is named from
            // its AppUrl by ParseFolderName.
            List<Module> modules = new List<Module>();
            foreach (XElement each in ListGlobalApps().Elements())
            {
                Module module = new Module(each.ElementText("AppUrl"));
                module.Identify = each.AttributeText("ID");
                module.IsAutoUpdate = true;
                module.IsAddition = false;
                module.InstallFolder = Path.Combine(RTContext.ModulesPath, ParseFolderName(module.Uri));

                // Only FiscaAEModule entries read Config/Content/VersionOption; other types, and
                // entries without that element, stay Stable.
                if (each.ElementText("Type").ToLower() == Module.FiscaAEModuleType.ToLower())
                {
                    if (each.XPathSelectElement("Config/Content/VersionOption") == null)
                        module.VersionOption = VersionOption.Stable;
                    else
                        module.VersionOption = GetVersionOption(each.XPathSelectElement("Config/Content/VersionOption").Value);
                }
                else
                {
                    module.VersionOption = VersionOption.Stable;
                }

                modules.Add(module);
            }

            // The older module list is queried only when no global apps were found, which includes
            // the case where ListGlobalApps failed and returned an empty Apps element.
            if (modules.Count <= 0)
            {
                foreach (XElement each in ListModules().Elements())
                {
                    Module module = new Module(each.ElementText("ModuleUrl"));
                    module.Identify = each.AttributeText("ID");
                    module.IsAutoUpdate = true;
                    module.IsAddition = false;
                    module.InstallFolder = Path.Combine(RTContext.ModulesPath, ParseFolderName(module.Uri));
                    // Here the version option is the numeric Status, 0 when absent, mapped by the
                    // integer overload.
                    module.VersionOption = GetVersionOption(each.ElementInt("Status", 0));

                    modules.Add(module);
                }
            }

            return new ModuleCollection(modules);
        }

        internal static XElement ListModules()
        {
            Connection conn = DSAServices.DefaultDataSource;
            Envelope message = new Envelope();

            return XElement.Parse(conn.SendRequest("SmartSchool.Module.GetModule", message).Body.XmlString);
        }

        internal static XElement ListGlobalApps()
        {
            try
            {
                Connection conn = DSAServices.DefaultDataSource;
                // Requests every enabled app of both module types.
                XmlHelper helper = new XmlHelper("<Request><All/><Condition><Type>FiscaAEModule</Type><Type>FiscaModule</Type><Enabled>1</Enabled></Condition></Request>");
                Envelope message = new Envelope(helper);

                return XElement.Parse(conn.SendRequest("SmartSchool.GlobalApp.GetAppList", message).Body.XmlString);
            }
            catch (Exception ex)
            {
                // A failed request writes an error report to GetAppListFail.xml in the application
                // base folder, replacing any earlier one, and the caller gets an empty Apps
                // element.
                File.WriteAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GetAppListFail.xml"), ErrorReport.Generate(ex));
                return new XElement("Apps");
            }
        }

        /// <summary>
        /// 解析版號開關。
        /// </summary>
        internal static VersionOption GetVersionOption(int option)
        {
            // For example 1 gives Beta, 2 Alpha, and 0 or any other number Stable.
            switch (option)
            {
                case 1:             //beta
                    return VersionOption.Beta;
                case 2:             //alpha
                    return VersionOption.Alpha;
                default:
                    return VersionOption.Stable;
            }
        }

        internal static VersionOption GetVersionOption(string option)
        {
            // Matching ignores case, so "beta" and "Beta" both give Beta, and unknown text gives
            // Stable. The option must not be null.
            switch (option.ToUpper())
            {
                case "ALPHA":
                    return VersionOption.Alpha;
                case "BETA":
                    return VersionOption.Beta;
                default:
                    return VersionOption.Stable;
            }
        }
        #endregion  

        /// <summary>
        /// 模組是否自動進行更新
        /// </summary>
        internal bool IsAutoUpdate
        {
            get;set;
        }

        /// <summary>
        /// 快取中存在的模組
        /// </summary>
        internal bool IsAddition
        {
            get;set;
        }

        /// <summary>
        /// 不具有雲端記錄的模組
        /// </summary>
        internal bool IsLocalModule
        {
            get;private set;
        }

        /// <summary>
        /// 趨動模組是否已經載入
        /// </summary>
        internal bool IsLoaded
        {
            get;set;
        }
        
        /// <summary>
        /// 放置模組的 AssemblyResolver
        /// </summary>
        internal ModuleAssemblyProber AssemblyProber { get; private set; }

        /// <summary>
        /// 當專案正在下載或更新時
        /// </summary>
        internal bool IsDownloading
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                // The flag is a file in the install folder, so the state outlives this object
                // until the setter clears it.
                return File.Exists(System.IO.Path.Combine(this.InstallFolder, DownloadingFlagName));
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                string flag = System.IO.Path.Combine(this.InstallFolder, DownloadingFlagName);
                FileInfo finfo = new FileInfo(flag);

                // The folder is created first so the flag can be written before anything is
                // installed; it is created even when clearing the flag.
                if (!finfo.Directory.Exists)
                    finfo.Directory.Create();

                // Refresh updates the cached Exists value before it is checked below.
                finfo.Refresh();
                if (value)
                {
                    // The flag text records the module Uri.
                    File.WriteAllText(flag, string.Format("更新中\n{0}",this.Uri));
                }
                else
                {
                    if(finfo.Exists)
                        finfo.Delete();
                }
            }
        }

        internal static string ParseFolderName(string uri)
        {
            if (!uri.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                return uri;

            string trimedUri = ManifestResolver.TrimParametsers(uri);
            trimedUri = trimedUri.Replace("app.xml", string.Empty);
            if (trimedUri.EndsWith("/"))
                trimedUri = trimedUri.Remove(trimedUri.Length - 1);
            string[] infos = trimedUri.Split('/');

            if (infos.Length >= 4) //以 Tenant 為單位
                return infos[infos.Length - 1];
            else
                throw new ArgumentException(String.Format("模組名稱不正確({0})。", uri));
        }

        internal bool IsAvailable
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get 
            {
                // Local modules count as available at once; cloud modules only once app.xml is
                // present in their folder.
                if (this.IsLocalModule)
                    return true;

                if (File.Exists(System.IO.Path.Combine(InstallFolder, "app.xml")))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// 解析模組 XML 檔案。解析完成的模組 Assembly 相依性將被確保在 AssemblyResolve 中。
        /// </summary>
        internal void ScanStartup(AssemblyResolver resolver)
        {
            // The startups found here replace the previous list.
            List<StartupPoint> startups = new List<StartupPoint>();

            string startupPath = System.IO.Path.Combine(InstallFolder, "Startup.xml");
            // Startup.xml takes precedence: when it exists, the attribute scan is not run.
            if (File.Exists(startupPath))
            {
                try
                {
                    foreach (XElement startupXml in XElement.Load(startupPath).Elements("Main"))
                    {
                        // Each Main element's Method attribute reads "file, type, method", with
                        // the file relative to the install folder; fewer than three parts throws
                        // and lands in the catch below.
                        string[] infos = startupXml.AttributeText("Method").Split(',');

                        string path = System.IO.Path.Combine(InstallFolder, infos[0].Trim());
                        string typeName = infos[1].Trim();
                        string methodName = infos[2].Trim();

                        // A missing type or method throws, which ends the loop and skips the
                        // remaining Main entries.
                        Type type = Assembly.LoadFrom(path).GetType(typeName);
                        if (type == null)
                            throw new EntryPointNotFoundException("找不到指定的類別名稱：" + typeName + ", 描述檔案：" + startupPath);

                        MethodInfo mi = type.GetMethod(methodName);
                        if (mi == null)
                            throw new EntryPointNotFoundException("找不到指定的方法名稱：" + methodName + ", 描述檔案：" + startupPath);

                        startups.Add(new StartupPoint(mi));
                    }
                }
                catch (Exception e)
                {
                    // Entry points added before the failure stay in the list and are still
                    // published and registered below.
                    RTOut.WriteLine("啟動模組失敗：" + this.InstallFolder);
                    RTOut.WriteError(e);
                }
            }
            else
            {
                // Without Startup.xml, each assembly file in the folder is resolved by full name
                // through the shared resolver. Only public static methods declared on exported
                // types and marked with MainMethodAttribute become startups; names the resolver
                // cannot supply are skipped.
                foreach (string name in this.GetAssemblyNames())
                {
                    Assembly asm = resolver.Get(name);

                    if (asm == null)
                        continue;

                    Type[] types = null;

                    try
                    {
                        // An assembly whose exported types cannot be listed is reported and
                        // skipped, and the scan continues.
                        types = asm.GetExportedTypes();
                    }
                    catch (Exception e)
                    {
                        RTOut.WriteXml(ErrorReport.Generate(e));
                        continue;
                    }

                    foreach (Type type in types)
                    {
                        foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly))
                        {
                            if ((method.GetCustomAttributes(typeof(MainMethodAttribute), false).Length) != 0)
                            {
                                startups.Add(new StartupPoint(method));
                            }
                        }
                    }
                }
            }

            // The list is published read-only, and each entry is then registered with the observer
            // under the module's title, Uri and version, which are read from disk again for every
            // entry.
            this.Startups = startups.AsReadOnly();

            //向觀察中心註冊此模組事件
            foreach (StartupPoint startup in this.Startups)
                FISCA.Observer.ModuleIdentiy.Add(this.Title, this.Uri, "" + this.CurrentVersion ,startup.Method);
        }

        /// <summary>
        /// 確認是否有待進行升版 Script 執行。
        /// </summary>
        internal bool IsCommitUpdatePadding
        {
            get
            {
                // A pending update script is marked by _update_padding.xml in the install folder.
                return File.Exists(System.IO.Path.Combine(this.InstallFolder, "_update_padding.xml"));
            }
        }
        /// <summary>
        /// 執行升版 Script。
        /// </summary>
        internal void CommitUpdate()
        {
            this.CommitUpdate(false);
        }
        /// <summary>
        /// 以同步或非同步的方式執行升版 Script。
        /// </summary>
        internal void CommitUpdate(bool async)
        {
            // Does nothing when no script is pending; otherwise the script file is passed to
            // UpdateHelper together with the async choice.
            if (this.IsCommitUpdatePadding)
                UpdateHelper.ExecuteScript(System.IO.Path.Combine(this.InstallFolder, "_update_padding.xml"), async);
        }

        /// <summary>
        /// 掃描模組目錄下的組件並取得實際包含的組件（本地端）
        /// </summary>
        private IEnumerable<string> GetAssemblyNames()
        {
            List<string> names = new List<string>();

            // Only files that yield an assembly name are kept, stored as full names so ScanStartup
            // can look them up through AssemblyResolver.Get.
            IEnumerable<string> files = this.AssemblyProber.GetFiles();

            foreach (string file in files)
            {
                AssemblyName name = AssemblyResolver.ReadAssemblyName(file);

                if (name != null)
                    names.Add(name.FullName);
            }

            return names;
        }
    }

    /// <summary>
    /// 取得或設定主要設定的方法
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple=false)]
    public class MainMethodAttribute : Attribute
    {
        /// <summary>
        /// Defaults to an empty name and MiddleSynchronized priority.
        /// </summary>
        public MainMethodAttribute()
            :this(string.Empty)
        {
        }

        public MainMethodAttribute(string name)
        {
            this.Name = name;
            this.Priority = StartupPriority.MiddleSynchronized;
        }

        /// <summary>
        /// This form sets only the priority and leaves Name null.
        /// </summary>
        public MainMethodAttribute(StartupPriority priority)
        {
            this.Priority = priority;
        }


        public string Name { get; private set; }

        public StartupPriority Priority { get; private set; }
    }

    public class ModuleLoader
    {
        /// <summary>
        /// 請改用 Module.GetDeployParametsers()。
        /// </summary>
        [Obsolete("不建議使用此方式，請改用 Module.GetDeployParametsers()。")]
        public static DeployParameters GetDeployParametsers(Type searchType, string defaultParamValues)
        {
            // When no module owns the type, GetCurrentModule returns null and this call throws
            // NullReferenceException.
            return Module.GetCurrentModule(searchType).GetDeployParametsers();
        }
    }

    public class ModuleStartupException : Exception
    {
        /// <summary>
        /// Keeps the startup point beside the message and inner exception, so a handler can tell
        /// which entry the error concerns.
        /// </summary>
        public ModuleStartupException(string msg, StartupPoint startup, Exception innerException)
            :base(msg, innerException)
        {
            this.StartupPoint = startup;
        }

        public StartupPoint StartupPoint { get; private set; }
    }
}
