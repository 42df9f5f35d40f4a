/*
 * Describes a local install folder. The constructor rejects a blank path and immediately loads
 * release.xml and app.xml from that folder, leaving empty manifests when either file is missing.
 * EnsureAvailable must be called before downloading. It creates the install folder if needed and
 * gives the temporary folder a fresh, empty state, placing it inside the install folder by
 * default.
 */
using System;
using System.IO;

namespace FISCA.Deployment
{
    /// <summary>
    /// 應用程式的安裝描述資訊。
    /// </summary>
    public class InstallDescriptor
    {
        /// <summary>
        /// 臨時資料夾 的預設路徑名稱。
        /// </summary>
        public const string TemporalFolderName = "_update_temporal";

        /// <summary>
        /// 初始化 InstallDescriptor 類別的新執行個體。
        /// </summary>
        public InstallDescriptor(string installFolder)
        {
            if (string.IsNullOrWhiteSpace(installFolder))
            {
                throw new ArgumentException("InstallFolder 必須指定合法的本機路徑。", "InstallFolder");
            }

            //初始化參數。
            InstallFolder = installFolder;
            // An empty TemporalFolder means the default name is chosen later by
            // EnsureTemporalFolderAvailable; a caller may set its own path before that.
            TemporalFolder = string.Empty;

            // The manifests are read once here; later changes to the files on disk are not picked
            // up.
            this.Load();
        }

        /// <summary>
        /// 確保發行套件下載所需資料夾存在。
        /// </summary>
        public void EnsureAvailable()
        {
            //建立必要資料夾
            this.EnsureInstallFolderAvailable();
            this.EnsureTemporalFolderAvailable();
        }

        //確保安裝資料夾存在。
        private void EnsureInstallFolderAvailable()
        {
            if (!Directory.Exists(InstallFolder))
                Directory.CreateDirectory(InstallFolder);
        }

        //確保臨時資料夾存在。
        private void EnsureTemporalFolderAvailable()
        {
            //自動命名臨時資料夾
            if (string.IsNullOrWhiteSpace(TemporalFolder))
            {
                // E.g. an InstallFolder of D:\App gives D:\App\_update_temporal.
                TemporalFolder = Path.Combine(InstallFolder, TemporalFolderName);
            }

            //建立臨時資料夾
            DirectoryInfo di = new DirectoryInfo(TemporalFolder);
            // An existing temporary folder is deleted with its contents, so each call starts from
            // an empty folder and discards earlier partial downloads.
            if (di.Exists) di.Delete(true);
            // Refresh updates the DirectoryInfo's cached state after the delete, and Create then
            // makes the folder along with any missing parents.
            di.Refresh(); di.Create();
        }

        private void Load()
        {
            //初始化版本資訊。
            this.ReleaseManifest = new ReleaseManifest();
            // A missing release.xml leaves a ReleaseManifest with no files and a null Version.
            if (File.Exists(Path.Combine(this.InstallFolder, ReleaseManifest.StandardFileName)))
            {
                this.ReleaseManifest.Load(Path.Combine(this.InstallFolder, ReleaseManifest.StandardFileName));
            }

            //初始化應用程式描述。
            this.AppManifest = new AppManifest();
            // Likewise, a missing app.xml leaves a default AppManifest with no identity, key or
            // signature.
            if (File.Exists(Path.Combine(this.InstallFolder, AppManifest.StandardFileName)))
            {
                this.AppManifest.Load(Path.Combine(this.InstallFolder, AppManifest.StandardFileName));
            }
        }

        /// <summary>
        /// 取得應用程式的下載目標檔案夾。
        /// </summary>
        public string InstallFolder { get; private set; }

        /// <summary>
        /// 取得或設定應用程式的臨時檔案夾。
        /// </summary>
        public string TemporalFolder { get; set; }

        /// <summary>
        /// 取得應用程式的應用程式描述檔。
        /// </summary>
        public AppManifest AppManifest { get; private set; }

        /// <summary>
        /// 取得應用程式的版本描述檔。
        /// </summary>
        public ReleaseManifest ReleaseManifest { get; private set; }
    }
}
