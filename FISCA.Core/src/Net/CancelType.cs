namespace FISCA.Net
{
    /// <summary>
    /// 表示執行緒控制。
    /// </summary>
    public enum CancelType
    {
        /// <summary>
        /// 終止目前傳輸。
        /// </summary>
        Trip,

        /// <summary>
        /// 終中目前傳輸並觸發重試。
        /// </summary>
        Retry
    }
}
