using System;
using System.Xml.Linq;

namespace FISCA.Deployment
{
    /// <summary>
    /// 應用程式的執行進入點。
    /// </summary>
    /// <remarks>
    /// 該資訊定義於 ReleaseManifest 內。
    /// </remarks>
    public class EntryPoint
    {
        /// <summary>
        /// 初始化 EntryPoint 類別的執行個體。
        /// </summary>
        public EntryPoint()
        {
            this.AssemblyFile = string.Empty;
            this.Type = string.Empty;
        }

        /// <summary>
        /// 初始化 EntryPoint 類別的執行個體。
        /// </summary>
        public EntryPoint(string asmFile, string type)
            : this()
        {
            this.AssemblyFile = asmFile;
            this.Type = type;
        }

        /// <summary>
        /// 取得或設定進入點組件名稱。
        /// </summary>
        public string AssemblyFile { get; set; }

        /// <summary>
        /// 取得或設定啟動類別名稱。
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 輸出成為 XML 格式。
        /// </summary>
        public XElement ToXml()
        {
            XElement xml = new XElement("EntryPoint");
            xml.SetAttributeValue("AssemblyFile", this.AssemblyFile);
            xml.SetAttributeValue("Type", this.Type);
            return xml;
        }

    }
}
