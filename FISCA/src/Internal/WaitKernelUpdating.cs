/*
 * Polls a shared UpdateRequest from a WinForms Timer on the UI thread. Each tick copies its
 * percentage, message log and new-version flag into the label, progress bar and text box. When the
 * request reports completion, one final tick stops the timer and decides RestartRequired. It then
 * raises UpdateComplete and either starts the update script and exits the application, or only
 * closes the form.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using FISCA.Deployment;

namespace FISCA.Internal
{
    /// <summary>
    /// 顯示核心更新要求的進度。要求結束時引發 UpdateComplete；下載到新版時 RestartRequired 為 true，
    /// 並以非同步方式執行更新腳本(等 FISCA.dll 釋放、套用檔案、再啟動程式)後結束用戶端；
    /// 否則關閉視窗，啟動程序繼續。
    /// </summary>
    internal class WaitKernelUpdating : Form
    {
        /// <summary>
        /// Only read here, through Progress and IsComplete.
        /// </summary>
        private readonly UpdateRequest Request;
        private readonly Label lblStatus;
        private readonly ProgressBar progress;
        private readonly TextBox txtMessage;
        private readonly Timer timer;

        public WaitKernelUpdating(UpdateRequest request)
        {
            Request = request;

            Text = "系統更新";
            ClientSize = new Size(460, 220);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            // Hides the title-bar buttons, so the dialog is meant to close from ShowProgress once
            // the request ends.
            ControlBox = false;

            lblStatus = new Label { Text = "檢查系統更新...", Location = new Point(12, 12), Size = new Size(436, 20) };
            progress = new ProgressBar { Location = new Point(12, 36), Size = new Size(436, 20) };
            txtMessage = new TextBox
            {
                Location = new Point(12, 64),
                Size = new Size(436, 144),
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
            };
            Controls.AddRange(new Control[] { lblStatus, progress, txtMessage });

            // UpdateManager works on a pool thread; its progress is read here on the UI thread.
            timer = new Timer { Interval = 250 };
            timer.Tick += delegate { ShowProgress(); };
            // Starting on Shown means no tick, and so no Close, can run before the form is
            // visible.
            Shown += delegate { timer.Start(); };
        }

        /// <summary>
        /// 更新要求結束(成功或失敗)時引發。
        /// </summary>
        public event EventHandler UpdateComplete;

        /// <summary>
        /// 已下載新版核心，必須重新啟動。
        /// </summary>
        public bool RestartRequired { get; private set; }

        private void ShowProgress()
        {
            UpdateProgress p = Request.Progress;
            // ProgressBar.Value throws outside Minimum..Maximum (0..100 by default), so 105 shows
            // as 100 and -1 as 0.
            progress.Value = Math.Max(0, Math.Min(100, p.Percentage));
            string message = p.Message.ToString();
            // Rewriting only on change stops the caret and scroll position from jumping every 250
            // ms. On a change, the caret moves to the end so the newest text stays in view.
            if (txtMessage.Text != message)
            {
                txtMessage.Text = message;
                txtMessage.SelectionStart = message.Length;
                txtMessage.ScrollToCaret();
            }
            if (p.HasNewVersion)
                lblStatus.Text = string.Format("下載新版本... {0}%", p.Percentage);

            // While the request runs, each tick ends here.
            if (!Request.IsComplete)
                return;

            // Stopping first keeps a later tick from raising the event or running the script a
            // second time.
            timer.Stop();
            // A new version that ended with an error needs no restart; the error is only written
            // through RTOut.
            RestartRequired = p.HasNewVersion && p.Error == null;
            if (p.Error != null)
                RTOut.WriteLine("核心更新失敗：" + p.Error.Message);

            // Raised before Close, so handlers see the form still open and can read
            // RestartRequired.
            if (UpdateComplete != null)
                UpdateComplete(this, EventArgs.Empty);

            if (RestartRequired)
            {
                lblStatus.Text = "更新完成，重新啟動中...";
                // Paints now, because the script and exit follow on this same thread without
                // returning to the message loop.
                lblStatus.Refresh();
                UpdateHelper.ExecuteScript(Path.Combine(Request.InstallFolder, UpdateManager.ScriptName), true);
                Close();
                // Ending the message loop lets the client quit, so the script can go on once
                // FISCA.dll is released.
                Application.Exit();
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// The timer is not in a components container, so it is disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
