using System;
using System.IO;

namespace FISCA.Deployment
{
    /// <summary>
    /// 表示檔案更新工作指令。
    /// </summary>
    internal class FileTask
    {

        /// <summary>
        /// 初始化 FileTask 類別的新執行個體。
        /// </summary>
        /// <param name="action">指定指令動作。</param>
        public FileTask(TaskAction action) {
            Action = action;
            Error = null;
        }

        /// <summary>
        /// 取得或設定要更新的檔案描述。
        /// </summary>
        public MediaFile File { get; set; }

        /// <summary>
        /// 取得要更新動作。
        /// </summary>
        public TaskAction Action { get; private set; }

        /// <summary>
        /// 取得或設定要更新的資料。
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// 取得或設定發生的錯誤訊息。
        /// </summary>
        public Exception Error { get; internal set; }

        /// <summary>
        /// 將檔案資料存放到指定位置。
        /// </summary>
        /// <param name="path">想要存放的檔名。</param>
        public void SaveData(string path)
        {
            FileInfo fi = new FileInfo(path);
            if (!fi.Directory.Exists) fi.Directory.Create();

            // CreateNew throws if the file already exists, so the temporary folder must not still
            // hold a file from an earlier run at the same path.
            using (FileStream fs = new FileStream(path, FileMode.CreateNew))
            {
                fs.Write(Data, 0, Data.Length);
            }
        }

        /// <summary>
        /// 以本機端途徑名稱取得此工作描述檔的絕對存取位置。
        /// </summary>
        /// <param name="basePath">更新的基礎路徑。</param>
        /// <returns>可用來存取此工作描述檔資料的絕對位置。</returns>
        public string GetAbsolutePath(string basePath)
        {
            // The manifest path must stay inside basePath. A name such as "..\x.dll" resolves
            // outside it and is rejected.
            string combined = Path.Combine(basePath, File.FullName);

            string root = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            // A trailing separator is added so that a sibling folder sharing the prefix, such as
            // "C:\app2" against "C:\app", does not pass the check.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;

            string full = Path.GetFullPath(combined);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException(string.Format("檔案路徑不在基礎資料夾內：{0}", File.FullName));

            // Only the check uses the fully resolved path. The combined, possibly relative, path
            // is what the caller receives.
            return combined;
        }
    }

    /// <summary>
    /// 檔案工作動作。
    /// </summary>
    [Flags]
    internal enum TaskAction
    {
        /// <summary>
        /// 新增檔案。
        /// </summary>
        Add = 0x1,

        /// <summary>
        /// 以新檔案取代舊檔。
        /// </summary>
        Replace = 0x2,

        /// <summary>
        /// 刪除檔案。
        /// </summary>
        Delete = 0x4,

        /// <summary>
        /// 將檔案下載。
        /// </summary>
        Download = 0x8,
    }
}
