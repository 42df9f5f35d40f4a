using System;

namespace FISCA
{
    /// <summary>
    /// 功能(流程)操作中所發生的例外狀況。
    /// </summary>
    public class FeatureException : Exception
    {
        /// <summary>
        /// 初始化 <see cref="FeatureException"/> 類別的新執行個體。
        /// </summary>
        public FeatureException()
            : base()
        {
        }

        /// <summary>
        /// 用指定錯誤訊息初始化 <see cref="FeatureException"/> 類別的新執行個體。
        /// </summary>
        /// <param name="msg">錯誤訊息。</param>
        public FeatureException(string msg)
            : base(msg)
        { }

        /// <summary>
        /// 用指定錯誤訊息初始化 <see cref="FeatureException"/> 類別的新執行個體。
        /// </summary>
        /// <param name="msg">錯誤訊息。</param>
        /// <param name="code">代碼。</param>
        public FeatureException(string msg, string code)
            : base(msg)
        {
            Code = code;
        }

        /// <summary>
        /// 用指定錯誤訊息和一個指定的內部例外狀況初始化 <see cref="FeatureException"/> 類別的新執行個體。
        /// </summary>
        /// <param name="msg">錯誤訊息。</param>
        /// <param name="ex">內部例外狀況。</param>
        public FeatureException(string msg, Exception ex)
            : base(msg, ex)
        { }

        /// <summary>
        /// 用指定錯誤訊息和一個指定的內部例外狀況初始化 <see cref="FeatureException"/> 類別的新執行個體。
        /// </summary>
        /// <param name="msg">錯誤訊息。</param>
        /// <param name="ex">內部例外狀況。</param>
        /// <param name="code">代碼。</param>
        public FeatureException(string msg, Exception ex, string code)
            : base(msg, ex)
        {
            Code = code;
        }

        /// <summary>
        /// 代碼。
        /// </summary>
        public string Code { get; private set; }
    }
}
