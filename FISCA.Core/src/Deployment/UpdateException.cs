using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Versioning;
using System.Security;
using System.Collections.Generic;

namespace FISCA.Deployment
{
    /// <summary>
    /// UpdateException 是當軟體更新程式發生錯誤時所擲回的例外。
    /// </summary>
    [Serializable]
    public class UpdateException : Exception
    {
        /// <summary>
        /// 初始化 UpdateException 類別的新執行個體。
        /// </summary>
        public UpdateException() 
        { 
        }

        /// <summary>
        /// 初始化 UpdateException 類別的新執行個體並設定訊息。
        /// </summary>
        public UpdateException(string message) : base(message) 
        {
        }

        /// <summary>
        /// 初始化 UpdateException 類別的新執行個體並設定訊息及內部更新錯誤。
        /// </summary>
        public UpdateException(string message, Exception ex) : base(message, ex) 
        { 
        }

        /// <summary>
        /// 初始化 UpdateException 類別的新執行個體並設定訊息及內部更新錯誤的集合。
        /// </summary>
        public UpdateException(string message, IEnumerable<Exception> errors)
            : base(message)
        {
            this.Errors = new List<Exception>(errors).AsReadOnly();
        }

        /// <summary>
        /// 初始化 UpdateException 類別的新執行個體。
        /// </summary>
        public UpdateException(SerializationInfo info, StreamingContext ctx) : base(info, ctx) 
        { 
        }

        /// <summary>
        /// 取得內部錯誤集合。
        /// </summary>
        public IList<Exception> Errors { get; private set; }
    }
}
