namespace FISCA {

    /// <summary>
    /// 表示要宣告可支援 XML 序列化的介面。
    /// </summary>
    public interface IXmlable {

        /// <summary>
        /// 取得此物件的 XML 序列化表示。
        /// </summary>
        string XmlString { get; }

        /// <summary>
        /// 將此物件序列化並輸出成 XML 檔。
        /// </summary>
        /// <param name="fileName">檔案路徑。輸出成功後將覆蓋任何已存在的檔案。</param>
        void WriteTo(string fileName);

    }

}
