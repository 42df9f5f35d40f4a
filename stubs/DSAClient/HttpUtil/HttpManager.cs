// Stands in for the outside library FISCA.DSAClient (namespace FISCA.DSAClient.HttpUtil):
// the HTTP transport of the DSA client, which reports every trip it makes.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace FISCA.DSAClient.HttpUtil
{
    public enum TripStatus { Sending, Receiving, Finished, Error }

    /// <summary>One HTTP round trip: what was sent, what came back, how long it took.</summary>
    public class HttpTrip
    {
        public string TargetUrl { get; internal set; }
        public byte[] Request { get; internal set; }
        public byte[] Response { get; internal set; }
        public long TotalBytesToSend { get; internal set; }
        public long TotalBytesToReceive { get; internal set; }
        /// <summary>毫秒</summary>
        public int TotalSpendTime { get; internal set; }
        public Exception Error { get; internal set; }
        public TripStatus Status { get; internal set; }
    }

    public class HttpTripEventArgs : EventArgs
    {
        public HttpTripEventArgs(HttpTrip trip) { Trip = trip; }
        public HttpTrip Trip { get; private set; }
    }

    public class HttpSetup
    {
        /// <summary>When null, requests go straight to the target (no proxy).</summary>
        public IWebProxy WebProxy { get; set; }
    }

    public class HttpManager
    {
        public HttpManager() { HttpSetup = new HttpSetup(); }

        public HttpSetup HttpSetup { get; private set; }

        public event EventHandler<HttpTripEventArgs> TripCompleted;

        /// <summary>POSTs data to url and returns the response body. Raises TripCompleted, also when it fails.</summary>
        public byte[] Post(string url, byte[] data)
        {
            HttpTrip trip = new HttpTrip { TargetUrl = url, Request = data, TotalBytesToSend = data.Length, Status = TripStatus.Sending };
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "text/xml; charset=utf-8";
                request.Proxy = HttpSetup.WebProxy;
                request.ContentLength = data.Length;
                using (Stream s = request.GetRequestStream())
                    s.Write(data, 0, data.Length);

                trip.Status = TripStatus.Receiving;
                using (WebResponse response = request.GetResponse())
                using (Stream s = response.GetResponseStream())
                using (MemoryStream ms = new MemoryStream())
                {
                    s.CopyTo(ms);
                    trip.Response = ms.ToArray();
                }
                trip.TotalBytesToReceive = trip.Response.Length;
                trip.Status = TripStatus.Finished;
                return trip.Response;
            }
            catch (Exception ex)
            {
                trip.Error = ex;
                trip.Status = TripStatus.Error;
                throw;
            }
            finally
            {
                trip.TotalSpendTime = (int)watch.ElapsedMilliseconds;
                TripCompleted?.Invoke(this, new HttpTripEventArgs(trip));
            }
        }
    }
}
