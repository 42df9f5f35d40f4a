using FISCA.Net;

namespace FISCA.DSA
{
    /// <summary>
    /// DSA 連線共用的 HTTP 設定(drarelix 於啟用 Proxy 時設定它的 WebProxy)。
    /// </summary>
    public static class Connection
    {
        public static HttpClient DefaultHttpClient { get; } = new HttpClient();
    }

    /// <summary>
    /// DSA 名稱解析共用的 HTTP 設定(drarelix 於啟用 Proxy 時設定它的 WebProxy)。
    /// </summary>
    public static class NameResolver
    {
        public static HttpClient DefaultHttpClient { get; } = new HttpClient();
    }

    /// <summary>
    /// EnvelopeProcessEventHandler 的事件參數。
    /// </summary>
    public class EnvelopeProcessEventArgs : System.EventArgs
    {
    }
}
