/*
 * Shows a modal error dialog. Every Display overload funnels into the one that takes owner,
 * message and detail text, and an exception is first turned into an XML report by
 * ErrorReport.Generate. The detail box is read-only, monospace, unwrapped and scrollable, so the
 * report keeps its indented layout.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FISCA.Internal
{
    /// <summary>
    /// 錯誤視窗：上方是錯誤訊息，下方是詳細內容(例外狀況的錯誤報告，或呼叫端給的說明)。
    /// </summary>
    internal class ErrorForm : Form
    {
        private PictureBox picIcon;
        private Label lblMessage;
        private TextBox txtDetail;
        private Button btnClose;

        public ErrorForm()
        {
            InitializeComponent();
        }

        public void Display(string message, Exception ex)
        {
            Display(null, message, ex);
        }

        public void Display(IWin32Window owner, string message, Exception ex)
        {
            // A null exception gives an empty detail box instead of a report.
            Display(owner, message, ex == null ? string.Empty : ErrorReport.Generate(ex));
        }

        public void Display(string message, string detail)
        {
            Display(null, message, detail);
        }

        /// <summary>
        /// 以對話方塊顯示，關閉後才傳回。
        /// </summary>
        public void Display(IWin32Window owner, string message, string detail)
        {
            lblMessage.Text = message;
            // The report is XML with \n line ends; a TextBox breaks lines only at \r\n.
            txtDetail.Text = (detail ?? string.Empty).Replace("\r\n", "\n").Replace("\n", Environment.NewLine);

            if (owner == null)
                ShowDialog();
            else
                ShowDialog(owner);
        }

        private void InitializeComponent()
        {
            this.picIcon = new PictureBox();
            this.lblMessage = new Label();
            this.txtDetail = new TextBox();
            this.btnClose = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.picIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // picIcon
            // 
            this.picIcon.Image = SystemIcons.Error.ToBitmap();
            this.picIcon.Location = new Point(12, 12);
            this.picIcon.Name = "picIcon";
            this.picIcon.Size = new Size(32, 32);
            this.picIcon.SizeMode = PictureBoxSizeMode.CenterImage;
            // 
            // lblMessage
            // 
            this.lblMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblMessage.Location = new Point(56, 12);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(456, 48);
            // 
            // txtDetail
            // 
            this.txtDetail.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.txtDetail.BackColor = SystemColors.Window;
            this.txtDetail.Font = new Font(FontFamily.GenericMonospace, 9F);
            this.txtDetail.Location = new Point(12, 68);
            this.txtDetail.Multiline = true;
            this.txtDetail.Name = "txtDetail";
            this.txtDetail.ReadOnly = true;
            this.txtDetail.ScrollBars = ScrollBars.Both;
            this.txtDetail.Size = new Size(500, 220);
            this.txtDetail.TabIndex = 1;
            this.txtDetail.WordWrap = false;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.DialogResult = DialogResult.OK;
            this.btnClose.Location = new Point(437, 298);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 25);
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = "確定";
            // 
            // ErrorForm
            // 
            this.AcceptButton = this.btnClose;
            this.AutoScaleMode = AutoScaleMode.None;
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(524, 335);
            this.Controls.Add(this.picIcon);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.txtDetail);
            this.Controls.Add(this.btnClose);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(360, 240);
            this.Name = "ErrorForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "錯誤";
            ((System.ComponentModel.ISupportInitialize)(this.picIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
