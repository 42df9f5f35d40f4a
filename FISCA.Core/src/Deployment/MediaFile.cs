using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;

namespace FISCA.Deployment
{
    /// <summary>
    /// 表示檔案發行中的單一檔案資訊。
    /// </summary>
    public class MediaFile
    {
        /// <summary>
        /// 初始化 MediaFile 類別的執行個體。
        /// </summary>
        public MediaFile()
        {
            Attributes = new List<XElement>();
        }

        /// <summary>
        /// 初始化 MediaFile 類別的執行個體。
        /// </summary>
        public MediaFile(XElement xml)
            : this()
        {
            this.Parse(xml);
        }

        /// <summary>
        /// 取得或設定該檔案名稱。
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 取得或設定該檔案所在資料夾。
        /// </summary>
        public string Folder { get; set; }

        /// <summary>
        /// 取得該檔案更新套件內的完整路徑。
        /// </summary>
        public string FullName { get { return System.IO.Path.Combine(Folder, Name); } }

        /// <summary>
        /// 取得該檔案更新包內的完整 URN 路徑。
        /// </summary>
        internal string UrnFullName { get { return this.FullName.Replace("\\", "/"); } }

        /// <summary>
        /// 取得或設定該檔案的原始大小。
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// 取得或設定該檔案的數位指紋。
        /// </summary>
        public string Digest { get; set; }

        /// <summary>
        /// 取得該檔案的自訂資訊。
        /// </summary>
        public List<XElement> Attributes { get; private set; }

        /// <summary>
        /// 解析 XML 資料。
        /// </summary>
        public void Parse(XElement xml)
        {
            this.Name = xml.AttributeText("Name");
            this.Folder = xml.AttributeText("Folder");
            this.Digest = xml.AttributeText("Digest");
            this.Size = xml.AttributeInt("Size", 0);

            //include custom attribute
            foreach (XElement x in xml.Elements())
            {
                this.Attributes.Add(x);
            }
        }

        /// <summary>
        /// 取得該檔案資訊的 XML 表示。
        /// </summary>
        public XElement ToXml()
        {
            XElement xml = new XElement("File");
            xml.SetAttributeValue("Name", this.Name);
            xml.SetAttributeValue("Folder", this.Folder);
            xml.SetAttributeValue("Size", this.Size);
            xml.SetAttributeValue("Digest", this.Digest);

            //custom element
            foreach (XElement x in this.Attributes)
            {
                xml.Add(x);
            }

            return xml;
        }
    }
}
