using System;
using System.Runtime.Serialization;

namespace FISCA.Deployment
{
    /// <summary>
    /// 表示此描述的結構遺失、不正確或是被竄改過。
    /// </summary>
    [Serializable]
    public class ManifestInvalidException : Exception
    {

        /// <summary>
        /// 初始化 ManifestInvalidException 類別的新執行個體。
        /// </summary>
        public ManifestInvalidException() { }

        /// <summary>
        /// 使用指定的錯誤訊息初始化 ManifestInvalidException 類別的新執行個體。
        /// </summary>
        /// <param name="message">說明錯誤的訊息。</param>
        public ManifestInvalidException(string message) : base(message) { }

        /// <summary>
        /// 使用指定的錯誤訊息和對造成此例外狀況的內部例外狀況之參考，初始化 ManifestInvalidException 類別的新執行個體。
        /// </summary>
        /// <param name="message">說明錯誤的訊息。</param>
        /// <param name="ex">造成這個例外狀況的例外狀況。</param>
        public ManifestInvalidException(string message, Exception ex) : base(message, ex) { }

        /// <summary>
        /// 使用序列化資料初始化 ManifestInvalidException 類別的新執行個體。
        /// </summary>
        /// <param name="info">儲存著關於所擲回之例外狀況的序列化物件資料。</param>
        /// <param name="ctx">含有關於原始碼與目的地的內容資訊。</param>
        public ManifestInvalidException(SerializationInfo info, StreamingContext ctx) : base(info, ctx) { }
    }
}
