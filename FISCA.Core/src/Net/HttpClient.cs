/*
 * Get creates one HttpTrip and reuses it across attempts. Each attempt resets Status and
 * BytesReceived, raises TripStarting, then Download reads the response in blocks of DataBlockSize
 * bytes and raises TripProgressChanged after each block. Retries follow immediately with no delay.
 * TripCompleted is raised once, after the first success or after the last failed attempt. Handlers
 * receive the shared trip object, so its values keep changing after the event returns.
 */
using System;
using System.IO;
using System.Net;

namespace FISCA.Net
{
    /// <summary>
    /// 以 GET 下載資料的 HTTP 存取物件。失敗時最多重試 MaxRetryCount 次，並以事件回報每次傳輸的進度。
    /// 一個執行個體可同時被多個執行緒使用：每次 Get 的狀態都在自己的 HttpTrip 內。
    /// </summary>
    public class HttpClient
    {
        public HttpClient()
        {
            HttpSetup = new HttpSetup();
        }

        /// <summary>
        /// 連線設定。
        /// </summary>
        public HttpSetup HttpSetup { get; private set; }

        /// <summary>
        /// 第一次失敗之後最多再試幾次；預設 0。
        /// </summary>
        public int MaxRetryCount { get; set; }

        /// <summary>
        /// 每一次嘗試開始時引發(重試時會再引發一次，BytesReceived 從 0 重新計算)。
        /// </summary>
        public event EventHandler<HttpTripStartingEventArgs> TripStarting;

        /// <summary>
        /// 每收到一個資料區塊時引發。
        /// </summary>
        public event EventHandler<HttpTripEventArgs> TripProgressChanged;

        /// <summary>
        /// 傳輸結束時引發一次，Status 為 Success 或 Failure。
        /// </summary>
        public event EventHandler<HttpTripEventArgs> TripCompleted;

        /// <summary>
        /// 下載指定網址的內容。所有嘗試都失敗時擲回最後一次的例外。
        /// </summary>
        public byte[] Get(string url)
        {
            HttpTrip trip = new HttpTrip(url);
            // The total number of attempts is MaxRetryCount + 1. For example, with 2 there are
            // attempts 0, 1 and 2, and the third failure is rethrown. A negative value still
            // allows one attempt.
            for (int attempt = 0; ; attempt++)
            {
                trip.Status = TripStatus.Running;
                trip.BytesReceived = 0;
                TripStarting?.Invoke(this, new HttpTripStartingEventArgs(trip));
                try
                {
                    byte[] data = Download(trip);
                    trip.Status = TripStatus.Success;
                    TripCompleted?.Invoke(this, new HttpTripEventArgs(trip));
                    return data;
                }
                catch (Exception ex)
                {
                    // Error keeps the last failure even if a later attempt succeeds.
                    trip.Error = ex;
                    if (attempt < MaxRetryCount)
                    {
                        trip.Status = TripStatus.Retry;
                        continue;
                    }
                    trip.Status = TripStatus.Failure;
                    TripCompleted?.Invoke(this, new HttpTripEventArgs(trip));
                    // A bare throw rethrows the last attempt's exception with its original stack
                    // trace.
                    throw;
                }
            }
        }

        private byte[] Download(HttpTrip trip)
        {
            // The request type follows the URL scheme chosen by WebRequest.Create.
            WebRequest request = WebRequest.Create(trip.TargetUrl);
            // Without a proxy of its own the request keeps WebRequest.DefaultWebProxy.
            if (HttpSetup.WebProxy != null) request.Proxy = HttpSetup.WebProxy;

            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (MemoryStream result = new MemoryStream())
            {
                // The block size is clamped to at least 1 byte. A zero-length buffer would make
                // Read return 0 at once and end the download empty.
                byte[] block = new byte[Math.Max(1, HttpSetup.DataBlockSize)];
                int read;
                while ((read = stream.Read(block, 0, block.Length)) > 0)
                {
                    result.Write(block, 0, read);
                    // The count covers only the current attempt, because Get resets it before each
                    // try.
                    trip.BytesReceived += read;
                    TripProgressChanged?.Invoke(this, new HttpTripEventArgs(trip));
                }
                return result.ToArray();
            }
        }
    }

    /// <summary>
    /// HttpClient 的連線設定。
    /// </summary>
    public class HttpSetup
    {
        public HttpSetup()
        {
            // The default block size of 8192 bytes also sets the default progress interval.
            DataBlockSize = 8192;
        }

        /// <summary>
        /// 每次讀取的位元組數，也是 TripProgressChanged 回報的間隔。
        /// </summary>
        public int DataBlockSize { get; set; }

        /// <summary>
        /// 使用的 Proxy；null 時使用 WebRequest.DefaultWebProxy。
        /// </summary>
        public IWebProxy WebProxy { get; set; }
    }

    /// <summary>
    /// 一次 Get 的傳輸狀態。
    /// </summary>
    public class HttpTrip
    {
        internal HttpTrip(string targetUrl)
        {
            TargetUrl = targetUrl;
            // Padding is the state before the first attempt begins.
            Status = TripStatus.Padding;
        }

        public string TargetUrl { get; private set; }

        /// <summary>
        /// 本次嘗試已收到的位元組數。
        /// </summary>
        public int BytesReceived { get; internal set; }

        public TripStatus Status { get; internal set; }

        /// <summary>
        /// 最後一次失敗的例外；沒有失敗過時為 null。
        /// </summary>
        public Exception Error { get; internal set; }
    }

    public class HttpTripStartingEventArgs : EventArgs
    {
        public HttpTripStartingEventArgs(HttpTrip trip)
        {
            Trip = trip;
        }

        public HttpTrip Trip { get; private set; }
    }

    public class HttpTripEventArgs : EventArgs
    {
        public HttpTripEventArgs(HttpTrip trip)
        {
            Trip = trip;
        }

        public HttpTrip Trip { get; private set; }
    }
}
