using System.Xml.Linq;

namespace FISCA.Deployment
{
    /// <summary>
    /// 表示 FISCA 應用程式更新腳本。
    /// </summary>
    public class PaddingScript
    {
        /// <summary>
        /// 取得指令腳本文件。
        /// </summary>
        internal XElement Xml { get; private set; }

        /// <summary>
        /// 初始化 PaddingScript 類別的新執行個體。
        /// </summary>
        public PaddingScript()
        {
            // Commands are stored as child elements in the order the methods are called.
            Xml = new XElement("Commands");
        }

        /// <summary>
        /// 加入新的檔案。
        /// </summary>
        /// <param name="source">原始檔案。</param>
        /// <param name="target">目的地檔案。</param>
        public void Add(string source, string target)
        {
            // Source is the downloaded copy in the temporary folder, and Target is its place in
            // the install folder.
            Xml.Add(new XElement("Add",
                new XAttribute("Source", source),
                new XAttribute("Target", target)));
        }

        /// <summary>
        /// 取代檔案。
        /// </summary>
        /// <param name="source">原始檔案。</param>
        /// <param name="target">目的地檔案。</param>
        public void Replace(string source, string target)
        {
            Xml.Add(new XElement("Replace",
                new XAttribute("Source", source),
                new XAttribute("Target", target)));
        }

        /// <summary>
        /// 刪除檔案或資料夾。
        /// </summary>
        /// <param name="target">指定檔案或資料夾。</param>
        public void Delete(string target)
        {
            Xml.Add(new XElement("Delete", new XAttribute("Target", target)));
        }

        /// <summary>
        /// 設定檔案。
        /// </summary>
        /// <param name="target">指定常值(文字)檔的位置。</param>
        /// <param name="content">常值(文字)檔案的內容。</param>
        public void OutputTextFile(string target, string content)
        {
            // The content is wrapped in CDATA so XML text such as a manifest is kept as it is,
            // without escaping.
            Xml.Add(new XElement("OutputTextFile", new XCData(content), new XAttribute("Target", target)));
        }

        /// <summary>
        /// 等待檔案被釋放。
        /// </summary>
        /// <param name="target">指定需等待的檔案。</param>
        public void WaitRelease(string target)
        {
            // Unlike Add and Replace, the path is stored as element text, not as a Target
            // attribute.
            Xml.Add(new XElement("WaitRelease", target));
        }

        /// <summary>
        /// 啟動程式。
        /// </summary>
        /// <param name="target">指定要啟動程式的命令提示。</param>
        public void StartProcess(string target)
        {
            // The command line is stored as element text.
            Xml.Add(new XElement("StartProcess", target));
        }

        /// <summary>
        /// 刪除空的資料夾。
        /// </summary>
        /// <param name="basePath">基礎資料夾路徑。</param>
        public void DeleteEmpty(string basePath)
        {
            Xml.Add(new XElement("DeleteEmpty", new XAttribute("BasePath", basePath)));
        }

        /// <summary>
        /// 將工作腳本寫入指定檔案。
        /// </summary>
        /// <param name="fileName">輸出檔路徑。</param>
        public void Save(string fileName)
        {
            // Writes the whole command list, and XElement.Save overwrites any existing file.
            Xml.Save(fileName);
        }
    }
}
