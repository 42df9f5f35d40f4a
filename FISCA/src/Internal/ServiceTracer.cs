/*
 * Shows the DSA round trips that HttpManager reports through TripCompleted. That event runs on the
 * thread that made each trip, so the handler only builds a PerformanceRecord and queues it with
 * the trip. A 300 ms timer on the form's thread drains the queue into the list, and closes the
 * form once the given main thread is no longer alive. Selecting a row shows the raw request and
 * response as indented XML, with Password values masked. Closing the form unsubscribes from the
 * manager.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using FISCA.DSAClient.HttpUtil;

namespace FISCA.Internal
{
    /// <summary>
    /// 網路監視器：列出 HttpManager 每一趟完成的 DSA 連線，選一趟可看它的要求與回應。It runs on a
    /// thread of its own (SystemForm.PopupServiceTracer; under Mono on the UI thread) and closes when
    /// the main thread ends.
    /// </summary>
    internal class ServiceTracer : Form
    {
        /// <summary>
        /// This queue is the only state shared between the threads making trips and the form's
        /// thread.
        /// </summary>
        private readonly ConcurrentQueue<Tuple<HttpTrip, PerformanceRecord>> Pending = new ConcurrentQueue<Tuple<HttpTrip, PerformanceRecord>>();
        /// <summary>
        /// Only IsAlive is read, to decide when the form closes itself.
        /// </summary>
        private readonly Thread MainThread;
        private readonly HttpManager Manager;
        private readonly ListView lvTrips;
        private readonly TextBox txtDetail;
        private readonly System.Windows.Forms.Timer timer;

        public ServiceTracer(Thread mainThread, HttpManager manager)
        {
            MainThread = mainThread;
            Manager = manager;

            Text = "網路監視器";
            ClientSize = new Size(900, 560);

            lvTrips = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                MultiSelect = false,
                HideSelection = false,
            };
            foreach (var column in new[] { "時間", "服務", "合約", "狀態", "耗時(ms)", "伺服器(ms)", "送出(bytes)", "接收(bytes)", "網址" })
                lvTrips.Columns.Add(column, 80);
            // Every column starts at 80 pixels; only the service (1) and URL (8) columns are
            // widened.
            lvTrips.Columns[1].Width = 220;
            lvTrips.Columns[8].Width = 260;
            lvTrips.SelectedIndexChanged += delegate { ShowDetail(); };

            txtDetail = new TextBox
            {
                Dock = DockStyle.Bottom,
                Height = 220,
                Multiline = true,
                ReadOnly = true,
                WordWrap = false,
                ScrollBars = ScrollBars.Both,
                Font = new Font(FontFamily.GenericMonospace, 9F),
            };

            // Docking starts from the control added last. The detail box takes the bottom, the
            // splitter sits above it to resize it, and the list fills the rest.
            Controls.Add(lvTrips);
            Controls.Add(new Splitter { Dock = DockStyle.Bottom });
            Controls.Add(txtDetail);

            // Unsubscribing in FormClosed means the manager stops calling into this form once it
            // is closed.
            Manager.TripCompleted += Manager_TripCompleted;

            timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += delegate { Timer_Tick(); };
            timer.Start();

            FormClosed += delegate
            {
                timer.Stop();
                Manager.TripCompleted -= Manager_TripCompleted;
            };
        }

        /// <summary>
        /// Raised on the thread that made the trip: the trip is only queued here.
        /// </summary>
        private void Manager_TripCompleted(object sender, HttpTripEventArgs e)
        {
            // PerformanceRecord reads the service, contract and server time from the envelopes.
            PerformanceRecord record = new PerformanceRecord(FISCA.Authentication.DSAServices.AccessPoint, e.Trip, new List<PerformanceRecord.FrameInfo>());
            Pending.Enqueue(Tuple.Create(e.Trip, record));
        }

        private void Timer_Tick()
        {
            // This check runs before the queue is drained, so trips still pending when the main
            // thread ends are never shown.
            if (!MainThread.IsAlive)
            {
                Close();
                return;
            }

            Tuple<HttpTrip, PerformanceRecord> trip;
            // Each tick drains everything queued since the last one. The HttpTrip is kept in Tag
            // for ShowDetail.
            while (Pending.TryDequeue(out trip))
            {
                PerformanceRecord record = trip.Item2;
                ListViewItem item = new ListViewItem(new[]
                {
                    record.Timestamp.ToString("HH:mm:ss"),
                    record.Service,
                    record.Contract,
                    trip.Item1.Status.ToString(),
                    record.TotalSpendTime.ToString(),
                    record.ServerSpendTime.ToString(),
                    record.TotalBytesToSend.ToString(),
                    record.TotalBytesToReceive.ToString(),
                    record.TargetUrl,
                });
                item.Tag = trip.Item1;
                // Rows whose record carries an error are drawn red.
                if (record.Error != null)
                    item.ForeColor = Color.Red;

                // EnsureVisible scrolls to the newest row each time one is added.
                lvTrips.Items.Add(item).EnsureVisible();
            }
        }

        private void ShowDetail()
        {
            if (lvTrips.SelectedItems.Count == 0)
                return;

            // MultiSelect is off, so this is the only selected row.
            HttpTrip trip = (HttpTrip)lvTrips.SelectedItems[0].Tag;
            StringBuilder text = new StringBuilder();
            text.AppendLine("=== Request ===");
            text.AppendLine(FormatXml(trip.Request));
            text.AppendLine("=== Response ===");
            text.AppendLine(FormatXml(trip.Response));
            if (trip.Error != null)
            {
                text.AppendLine("=== Error ===");
                text.AppendLine(trip.Error.ToString());
            }

            // Turns every line break into Environment.NewLine. "\r\n" is first reduced to "\n", so
            // "a\r\nb\nc" becomes "a\nb\nc" and then has one NewLine per break rather than
            // "\r\r\n".
            txtDetail.Text = text.ToString().Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
        }

        private static string FormatXml(byte[] data)
        {
            if (data == null)
                return string.Empty;

            // The bytes are decoded as UTF-8, and a null array gives an empty string.
            string text = Encoding.UTF8.GetString(data);
            try
            {
                // A Basic security token carries the password: it is not shown.
                XElement envelope = XElement.Parse(text);
                // Descendants("Password") matches elements at any depth whose name has no
                // namespace.
                foreach (XElement password in envelope.Descendants("Password"))
                    password.Value = "****";
                // ToString re-indents the parsed envelope, one element per line.
                return envelope.ToString();
            }
            catch (Exception)
            {
                // Not XML: shown as it came.
                return text;
            }
        }
    }
}
