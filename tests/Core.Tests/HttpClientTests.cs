/*
 * Exercises HttpClient's retries and trip events against the loopback TestServer, which answers
 * 500 to its first FailFirst requests. One test expects two failures to be absorbed within
 * MaxRetryCount 2 and the body to be reported in DataBlockSize chunks. The other expects a
 * WebException and a Failure status once the retries run out.
 */
using System.Collections.Generic;
using System.Net;
using FISCA.Net;
using Xunit;

namespace Core.Tests
{
    public class HttpClientTests
    {
        [Fact]
        public void Get_RetriesAndReportsBlocks()
        {
            using (var server = new TestServer { FailFirst = 2 })
            {
                server.Put("/f", "0123456789");
                var client = new HttpClient { MaxRetryCount = 2, HttpSetup = { DataBlockSize = 4 } };
                var events = new List<string>();
                client.TripStarting += (s, e) => events.Add("start");
                client.TripProgressChanged += (s, e) => events.Add(e.Trip.BytesReceived.ToString());
                client.TripCompleted += (s, e) => events.Add(e.Trip.Status + " " + e.Trip.TargetUrl);

                Assert.Equal("0123456789", System.Text.Encoding.UTF8.GetString(client.Get(server.Url + "/f")));
                // Three "start" entries come from two failed tries plus the good one. Progress
                // counts bytes so far: a 10-byte body read in blocks of 4 gives 4, 8, then 10.
                // Completed fires once, at the end.
                Assert.Equal(new[] { "start", "start", "start", "4", "8", "10", "Success " + server.Url + "/f" }, events);
            }
        }

        [Fact]
        public void Get_FailsAfterLastRetry()
        {
            using (var server = new TestServer { FailFirst = 2 })
            {
                server.Put("/f", "x");
                var client = new HttpClient { MaxRetryCount = 1 };
                // Padding is only a starting value, so the assertion below shows that
                // TripCompleted overwrote it.
                TripStatus status = TripStatus.Padding;
                client.TripCompleted += (s, e) => status = e.Trip.Status;

                Assert.Throws<WebException>(() => client.Get(server.Url + "/f"));
                Assert.Equal(TripStatus.Failure, status);
                // MaxRetryCount 1 allows the first try plus one retry, so the server saw 2
                // requests, both within FailFirst = 2.
                Assert.Equal(2, server.Requests);
            }
        }
    }
}
