namespace FISCA.Net
{
    /// <summary>
    /// 表示傳輸的狀態。
    /// </summary>
    public enum TripStatus
    {
        /// <summary>
        /// 尚未啟動狀態。
        /// </summary>
        Padding,

        /// <summary>
        /// 正在進行傳輸的狀態。
        /// </summary>
        Running,

        /// <summary>
        /// 成功完成傳輸。
        /// </summary>
        Success,

        /// <summary>
        /// 傳輸已經取消。
        /// </summary>
        Cancelled,

        /// <summary>
        /// 正在重試的狀態。
        /// </summary>
        Retry,

        /// <summary>
        /// 發生錯誤或是其他傳輸失敗。
        /// </summary>
        Failure
    }
}
