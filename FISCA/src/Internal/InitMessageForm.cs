/*
 * Shows startup progress in a small borderless window. SetStepDescription starts a new step and
 * blanks the detail line, and SetMessage then updates only that line. A call from another thread
 * is re-posted to the UI thread with BeginInvoke and returns at once, without waiting for the
 * labels to change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FISCA.Internal
{
    /// <summary>
    /// 系統啟動時顯示目前步驟與訊息的小視窗(無邊框、置中)。
    /// </summary>
    internal class InitMessageForm : Form
    {
        private Label lblStep;
        private Label lblMessage;

        public InitMessageForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 設定目前步驟的說明，並清除訊息。
        /// </summary>
        public void SetStepDescription(string description)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(SetStepDescription), description);
                return;
            }

            lblStep.Text = description;
            // Clearing the message here keeps a detail left over from the previous step from
            // showing under the new step.
            lblMessage.Text = string.Empty;
            // Startup tasks run on the UI thread and keep it busy, so paint now. Under Mono the
            // form's Refresh() leaves its labels out, so each label paints itself too.
            Refresh();
            lblStep.Refresh();
            lblMessage.Refresh();
        }

        /// <summary>
        /// 設定步驟中的細節訊息。
        /// </summary>
        public void SetMessage(string message)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(SetMessage), message);
                return;
            }

            lblMessage.Text = message;
            // Only this label repaints, since the step line has not changed.
            lblMessage.Refresh();
        }

        private void InitializeComponent()
        {
            this.lblStep = new Label();
            this.lblMessage = new Label();
            this.SuspendLayout();
            // 
            // lblStep
            // 
            this.lblStep.Font = new Font(SystemFonts.MessageBoxFont.FontFamily, 11F, FontStyle.Bold);
            this.lblStep.Location = new Point(16, 16);
            this.lblStep.Name = "lblStep";
            this.lblStep.Size = new Size(388, 28);
            this.lblStep.Text = "系統啟動中...";
            // 
            // lblMessage
            // 
            this.lblMessage.AutoEllipsis = true;
            this.lblMessage.ForeColor = SystemColors.GrayText;
            this.lblMessage.Location = new Point(16, 52);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(388, 40);
            // 
            // InitMessageForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.White;
            this.ClientSize = new Size(420, 104);
            this.Controls.Add(this.lblStep);
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "InitMessageForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "系統啟動中";
            this.ResumeLayout(false);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // A borderless form gets a thin frame so it stands apart from what lies behind it.
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
        }
    }
}
