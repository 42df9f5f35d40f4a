/*
 * Tracks throughput and failures of the HTTP trips made through one HttpManager. Setting Target
 * moves the TripCompleted subscription to the new manager and resets both statistics. Each
 * finished trip adds one speed sample, keeping the newest 1000, and GetEvaluateValue returns their
 * average. SyncRoot guards the target, the samples and the counter shared between the handler and
 * the readers.
 */
using System;
using System.Collections.Generic;
using FISCA.DSAClient;
using FISCA.DSAClient.HttpUtil;

namespace FISCA
{
    [Serializable()]
    public class TripStatistics
    {
        /// <summary>
        /// One lock for the subscription, the sample list and FailureCount.
        /// </summary>
        internal object SyncRoot = new object();
        private HttpManager _network;
        private List<decimal> SummarySpeed = new List<decimal>();

        static TripStatistics()
        {
            Default = new TripStatistics();
        }

        public static TripStatistics Default { get; set; }

        public HttpManager Target
        {
            get { return _network; }
            set
            {
                lock (SyncRoot)
                {
                    if (_network != null)
                    {
                        _network.TripCompleted -= new EventHandler<HttpTripEventArgs>(Network_TripCompleted);
                    }

                    _network = value;
                    // Statistics restart from zero for every new target.
                    _network.TripCompleted += new EventHandler<HttpTripEventArgs>(Network_TripCompleted);

                    FailureCount = 0;
                    SummarySpeed = new List<decimal>();
                }
            }
        }

        private void Network_TripCompleted(object sender, HttpTripEventArgs e)
        {
            try
            {
                lock (SyncRoot)
                {
                    // Error trips are counted here, and like every status other than Finished they
                    // add no speed sample.
                    if (e.Trip.Status == TripStatus.Error)
                    {
                        FailureCount++;
                    }

                    if (e.Trip.Status != TripStatus.Finished)
                        return;

                    decimal transferCount = e.Trip.TotalBytesToSend + e.Trip.TotalBytesToReceive;
                    decimal spendTime = e.Trip.TotalSpendTime;

                    // Zero or negative totals become 1 so the division cannot fail; for example
                    // 5000 bytes over a spend time of 250 gives 5000 / 250 × 1000 = 20000.
                    transferCount = transferCount <= 0 ? 1 : transferCount;
                    spendTime = spendTime <= 0 ? 1 : spendTime;

                    SummarySpeed.Add((transferCount / spendTime) * 1000);

                    int MAX_SAMPLE = 1000;
                    // Samples are dropped from the front, so the newest 1000 remain; as one sample
                    // is added per call, at most one is removed.
                    if (SummarySpeed.Count > MAX_SAMPLE)
                    {
                        SummarySpeed.RemoveRange(0, SummarySpeed.Count - MAX_SAMPLE);
                    }
                }
            }
            catch
            {
            }
        }

        public int FailureCount { get; private set; }

        public decimal GetEvaluateValue()
        {
            lock (SyncRoot)
            {
                decimal sum = 0;
                decimal count = 0;

                lock (SyncRoot)
                {
                    foreach (decimal value in SummarySpeed)
                    {
                        sum += value;
                        count++;
                    }
                }

                // With no samples yet the value is 0 instead of a division by zero.
                if (count <= 0)
                    return 0;
                else
                    return sum / count;
            }
        }
    }

}
