using System.Xml;
using System.Xml.Linq;

namespace FISCA
{
    /// <summary>
    /// 擁有 OuterXml 性質的類別。
    /// </summary>
    public class XStringHolder : IXmlable
    {
        /// <summary>
        /// 建構式。
        /// </summary>
        public XStringHolder()
        {
            // Starts as an empty string rather than null. The other constructors chain here first
            // and then overwrite it.
            this.XmlString = string.Empty;
        }

        /// <summary>
        /// 建構式。
        /// </summary>
        /// <param name="outerXml">輸入片段資料。</param>
        public XStringHolder(string outerXml) : this()
        {
            // The text is stored as given and not parsed, so a null argument leaves XmlString
            // null.
            this.XmlString = outerXml;
        }

        /// <summary>
        /// 建構式。
        /// </summary>
        /// <param name="element">輸入片段資料。</param>
        public XStringHolder(XmlElement element) : this()
        {
            // OuterXml includes the element's own tag, not only its content.
            this.XmlString = element.OuterXml;
        }

        /// <summary>
        /// 建構式。
        /// </summary>
        /// <param name="element">輸入片段資料。</param>
        public XStringHolder(XElement element) : this()
        {
            // XElement.ToString indents its output, so the same element can be stored with
            // different whitespace than OuterXml gives.
            this.XmlString = element.ToString();
        }

        /// <summary>
        /// 擁有的片段資料。
        /// </summary>
        public string XmlString { get; set; }

        /// <summary>
        /// 將本身輸出到檔案。
        /// </summary>
        /// <param name="fileName">檔案路徑。</param>
        public void WriteTo(string fileName)
        {
            XHelper.WriteTo(this, fileName);
        }
    }
}
