/*
 * Mirrors UpdateManager.UpdatingList, one row per request, with the rows kept in the Items map.
 * RefreshList runs when the form is shown, every 250 ms, and after three UpdateManager events,
 * which are passed to the UI thread with BeginInvoke. Each run drops rows whose request is no
 * longer listed, adds rows for new ones and rewrites progress and status. It closes the form as
 * soon as the list is empty. The event subscriptions and the timer end when the form closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace FISCA.Internal
{
    /// <summary>
    /// 列出 UpdateManager.UpdatingList 中每個更新要求的進度與訊息，跟隨 RequestStarted、
    /// DownloadStarted、RequestComplete；沒有任何更新進行時自行關閉。
    /// </summary>
    internal class UpdatingListForm : Form
    {
        private readonly ListView lvRequests;
        private readonly TextBox txtMessage;
        private readonly Timer timer;
        /// <summary>
        /// Maps each request to its row by reference, so rows can be found and removed when a
        /// request leaves UpdatingList.
        /// </summary>
        private readonly Dictionary<UpdateRequest, ListViewItem> Items = new Dictionary<UpdateRequest, ListViewItem>();

        public UpdatingListForm()
        {
            Text = "更新加值模組";
            ClientSize = new Size(640, 360);
            StartPosition = FormStartPosition.CenterScreen;

            lvRequests = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
            lvRequests.Columns.Add("網址", 330);
            lvRequests.Columns.Add("進度", 60);
            lvRequests.Columns.Add("狀態", 230);
            lvRequests.SelectedIndexChanged += delegate { ShowMessage(); };

            txtMessage = new TextBox { Dock = DockStyle.Bottom, Height = 120, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            Controls.Add(lvRequests);
            Controls.Add(txtMessage);

            // The events come from UpdateManager's pool threads: the list is changed on the UI
            // thread. The timer reads the progress of the requests and closes the form when none
            // is left.
            UpdateManager.RequestStarted += Manager_Changed;
            UpdateManager.DownloadStarted += Manager_Changed;
            UpdateManager.RequestComplete += Manager_Changed;
            timer = new Timer { Interval = 250 };
            timer.Tick += delegate { RefreshList(); };
            // The timer starts only after the first refresh. If nothing is updating at that point,
            // the form closes right after being shown.
            Shown += delegate { RefreshList(); timer.Start(); };
            FormClosed += delegate
            {
                timer.Stop();
                UpdateManager.RequestStarted -= Manager_Changed;
                UpdateManager.DownloadStarted -= Manager_Changed;
                UpdateManager.RequestComplete -= Manager_Changed;
            };
        }

        private void Manager_Changed(object sender, UpdateEventArgs e)
        {
            // The form may close meanwhile: an exception here would end UpdateManager's thread.
            try
            {
                // BeginInvoke needs a window handle, so before the form is shown or after it is
                // disposed the event is ignored. The catch covers the form closing between this
                // check and the call.
                if (IsHandleCreated && !IsDisposed)
                    BeginInvoke(new Action(RefreshList));
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void RefreshList()
        {
            // A RefreshList queued by BeginInvoke can still run after the form has been disposed.
            if (IsDisposed)
                return;

            // Copies the list so the rest of this method works on one snapshot.
            List<UpdateRequest> updating = UpdateManager.UpdatingList.ToList();
            if (updating.Count == 0)
            {
                Close();
                return;
            }

            // ToList materialises the difference first, because the loop removes entries from
            // Items.
            foreach (UpdateRequest done in Items.Keys.Except(updating).ToList())
            {
                lvRequests.Items.Remove(Items[done]);
                Items.Remove(done);
            }

            foreach (UpdateRequest request in updating)
            {
                ListViewItem item;
                if (!Items.TryGetValue(request, out item))
                {
                    item = new ListViewItem(new[] { request.AppUrl, "", "" }) { Tag = request };
                    Items.Add(request, item);
                    lvRequests.Items.Add(item);
                }

                UpdateProgress p = request.Progress;
                // A percentage appears only once a new version has been found.
                item.SubItems[1].Text = p.HasNewVersion ? p.Percentage + "%" : "";
                // The first true case wins: error, downloading, check finished with nothing new,
                // otherwise still checking. For example, a request whose check is done and has no
                // new version shows 已是最新版本.
                item.SubItems[2].Text = p.Error != null ? "錯誤：" + p.Error.Message
                    : p.HasNewVersion ? "下載新版本"
                    : request.IsCheckVersionDone ? "已是最新版本"
                    : "檢查版本";
            }
            ShowMessage();
        }

        private void ShowMessage()
        {
            if (lvRequests.SelectedItems.Count == 0)
                return;

            string message = ((UpdateRequest)lvRequests.SelectedItems[0].Tag).Progress.Message.ToString();
            // The text is replaced only when it changed. That keeps the 250 ms refresh from
            // resetting the scroll position, and a change scrolls to the end.
            if (txtMessage.Text != message)
            {
                txtMessage.Text = message;
                txtMessage.SelectionStart = message.Length;
                txtMessage.ScrollToCaret();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is not held in a components container, so the form disposes it here.
            if (disposing)
                timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
