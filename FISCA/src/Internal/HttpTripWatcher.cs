using FISCA.DSAClient.HttpUtil;

namespace FISCA.Internal
{
    /// <summary>
    /// 監看一個 HttpManager 的連線：把它完成的連線交給 TripStatistics.Default 統計。
    /// </summary>
    internal class HttpTripWatcher
    {
        public HttpTripWatcher(HttpManager manager)
        {
            Manager = manager;
            // TripStatistics subscribes to the manager's TripCompleted itself once it is its target.
            TripStatistics.Default.Target = manager;
        }

        /// <summary>
        /// 被監看的 HttpManager。
        /// </summary>
        public HttpManager Manager { get; private set; }
    }
}
