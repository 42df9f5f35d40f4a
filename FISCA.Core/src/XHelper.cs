using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;

namespace FISCA
{
    /// <summary>
    /// XML 輔助類別：讀取片段中的文字，以及輸出、排版 XML。
    /// </summary>
    public class XHelper
    {
        private XElement Root { get; set; }

        /// <summary>
        /// 以空的根元素建立。
        /// </summary>
        public XHelper()
        {
            Root = new XElement("Root");
        }

        /// <summary>
        /// 解析指定的 XML；格式錯誤時擲回 XmlException。
        /// </summary>
        public XHelper(string xml)
        {
            Root = XElement.Parse(xml);
        }

        /// <summary>
        /// 取得根元素之下指定名稱(XPath)元素的文字，找不到時為空字串。
        /// </summary>
        public string GetText(string name)
        {
            XElement element = Root.XPathSelectElement(name);
            return element == null ? string.Empty : element.Value;
        }

        /// <summary>
        /// 將物件的 XML 以 UTF-8 寫入檔案，覆蓋已存在的檔案。
        /// </summary>
        public static void WriteTo(IXmlable xmlable, string fileName)
        {
            File.WriteAllText(fileName, xmlable.XmlString, Encoding.UTF8);
        }

        /// <summary>
        /// 傳回縮排後的 XML；格式錯誤時擲回 XmlException。
        /// </summary>
        public static string Format(string xml)
        {
            return XElement.Parse(xml).ToString();
        }
    }
}
