/*
 * Keeps download mirrors as a list, writes them as a Mirrors element, and probes their latency in
 * the background. A ManualResetEvent lets callers wait for the probe to finish.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using System.Threading;

namespace FISCA.Deployment
{
    public class MediaMirrorCollection : List<MediaMirror>
    {
        private ManualResetEvent Event { get; set; }

        public MediaMirrorCollection() 
            : base() 
        {
            // The event starts signaled, so WaitDetectComplete returns at once when no detection
            // has been started.
            this.Event = new ManualResetEvent(true);
        }

        public MediaMirrorCollection(IEnumerable<MediaMirror> collection) 
            : base(collection) 
        {
            this.Event = new ManualResetEvent(true);
        }

        #region Utilities

        public XElement ToXml()
        {
            XElement mirrors = new XElement("Mirrors");
            foreach (MediaMirror mirror in this)
                mirrors.Add(mirror.ToXml());
            return mirrors;
        }

        public void DetectRoundtripTimeAsync()
        {
            Task detect = new Task(
                () => {
                // Mirrors are pinged in parallel; each updates only its own RoundtripTime.
                Parallel.ForEach<MediaMirror>(this, x => x.DetectRoundtripTime());
                Event.Set();
            });

            // Reset comes before Start so that a waiter cannot pass before the task has run and
            // set the event again.
            Event.Reset();
            detect.Start();
        }

        public void WaitDetectComplete()
        {
            Event.WaitOne();
        }

        #endregion
    }
}
