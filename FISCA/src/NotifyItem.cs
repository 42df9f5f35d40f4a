namespace FISCA
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 通知項目。
    /// </summary>
    public class NotifyItem
    {
        /// <summary>
        /// 標題。
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 說明。
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 事件時刻。
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// 回應動作。
        /// </summary>
        public Action<NotifyItem> ResponseAction { get; set; }

        /// <summary>
        /// 夾帶物件。
        /// </summary>
        public object State { get; set; }
    }

    /// <summary>
    /// 通知項目集合。
    /// </summary>
    public class NotifyItemCollection : List<NotifyItem>
    {
    }
}
