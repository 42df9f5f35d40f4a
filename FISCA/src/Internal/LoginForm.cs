/*
 * Runs the sign-in dialog. On creation it restores the last host and account and focuses the first
 * field still needing input. Each change to the host box asks DSAInfoService for that host's
 * title, and the answer comes back through QueryComplete. Login checks that all three fields are
 * filled, then calls DSAServices.Login. On success it saves the host and account and closes with
 * OK, and a thrown error only sets the message line. Exit closes with Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Linq;
using FISCA.Authentication;

namespace FISCA.Internal
{
    /// <summary>
    /// 內建的登入畫面：輸入主機位置(名稱)、帳號與密碼，透過 DSAServices 登入。
    /// 登入成功後記住這次的主機位置與帳號，並關閉畫面；登入失敗時顯示伺服器的訊息，畫面保持開啟。
    /// </summary>
    internal class LoginForm : DevComponents.DotNetBar.Office2007Form
    {
        /// <summary>
        /// These are the LocalConfiguration keys for the host and account of the last successful
        /// login. The password is not among the stored values.
        /// </summary>
        private const string LastAccessPointConfig = "LastAccessPoint";
        private const string LastUserAccountConfig = "LastUserAccount";

        private System.ComponentModel.IContainer components;
        private PictureBox picLogo;
        private DevComponents.DotNetBar.LabelX lblAccessPoint;
        private DevComponents.DotNetBar.LabelX lblAccount;
        private DevComponents.DotNetBar.LabelX lblPassword;
        private DevComponents.DotNetBar.LabelX lblTitle;
        private DevComponents.DotNetBar.LabelX lblMessage;
        private DevComponents.DotNetBar.Controls.TextBoxX txtAccessPoint;
        private DevComponents.DotNetBar.Controls.TextBoxX txtAccount;
        private DevComponents.DotNetBar.Controls.TextBoxX txtPassword;
        private DevComponents.DotNetBar.ButtonX btnQuery;
        private DevComponents.DotNetBar.ButtonX btnLogin;
        private DevComponents.DotNetBar.ButtonX btnExit;

        /// <summary>
        /// 查詢輸入的主機名稱所代表的主機，顯示其名稱。
        /// </summary>
        private DSAInfoService InfoService { get; set; }

        public LoginForm()
        {
            InitializeComponent();

            InfoService = new DSAInfoService();
            InfoService.QueryComplete += new EventHandler(InfoService_QueryComplete);

            // InitializeComponent has already wired TextChanged, so a remembered host set here is
            // queried for its title as soon as the form is built.
            txtAccessPoint.Text = LocalConfiguration.GetString(LastAccessPointConfig);
            txtAccount.Text = LocalConfiguration.GetString(LastUserAccountConfig);

            // Start where typing is still needed.
            if (txtAccessPoint.TextLength == 0)
                ActiveControl = txtAccessPoint;
            else if (txtAccount.TextLength == 0)
                ActiveControl = txtAccount;
            else
                ActiveControl = txtPassword;
        }

        /// <summary>
        /// 顯示登入畫面上的圖片。
        /// </summary>
        public void SetPicture(Image picture)
        {
            picLogo.Image = picture;
        }

        private void txtAccessPoint_TextChanged(object sender, EventArgs e)
        {
            // The old title is cleared at once, so it never shows next to a different host name
            // while the new query runs.
            lblTitle.Text = string.Empty;

            // Blank or whitespace-only text sends no query, and the host name is trimmed before it
            // is sent.
            if (!string.IsNullOrWhiteSpace(txtAccessPoint.Text))
                InfoService.Query(txtAccessPoint.Text.Trim());
        }

        private void InfoService_QueryComplete(object sender, EventArgs e)
        {
            XElement app = InfoService.Result;

            // An unknown name leaves the title empty; the name may still be a URL that signs in.
            if (app == null)
                return;

            // The content is the title, or an XML fragment holding a Title element.
            string title = app.Value;
            // A plain value is shown as it is. A value starting with < is parsed as XML and only
            // its Title text is kept.
            if (title.StartsWith("<"))
                title = new XHelper(title).GetText("Title");

            lblTitle.Text = title;
        }

        private void btnQuery_Click(object sender, EventArgs e)
        {
            using (DSNameQuery query = new DSNameQuery())
            {
                // Only an OK with a result changes the box, and that change runs the title query
                // again through TextChanged.
                if (query.ShowDialog(this) == DialogResult.OK && query.Result != null)
                    txtAccessPoint.Text = query.Result.Attribute("Name").Value;
            }
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            // The host and account are trimmed, but the password is taken exactly as typed, so
            // leading or trailing spaces in it count.
            string accessPoint = txtAccessPoint.Text.Trim();
            string account = txtAccount.Text.Trim();
            string password = txtPassword.Text;

            // The checks run in field order and stop at the first empty field, moving focus to it.
            if (accessPoint == string.Empty)
            {
                ShowMessage("請輸入主機位置。", txtAccessPoint);
                return;
            }

            if (account == string.Empty)
            {
                ShowMessage("請輸入帳號。", txtAccount);
                return;
            }

            if (password == string.Empty)
            {
                ShowMessage("請輸入密碼。", txtPassword);
                return;
            }

            // The previous message is cleared and the button disabled while the blocking login
            // call runs. The finally block restores the button and cursor whether the call
            // succeeded or failed.
            ShowMessage(string.Empty, null);
            Cursor = Cursors.WaitCursor;
            btnLogin.Enabled = false;
            try
            {
                DSAServices.Login(accessPoint, account, password);
            }
            catch (Exception ex)
            {
                // The server's reason, such as a wrong password; the form stays for another try.
                ShowMessage(ex.Message, txtPassword);
                txtPassword.SelectAll();
                return;
            }
            finally
            {
                btnLogin.Enabled = true;
                Cursor = Cursors.Default;
            }

            // These are saved only after Login returned without throwing, so a failed attempt
            // never replaces the remembered host and account.
            LocalConfiguration.SetString(LastAccessPointConfig, accessPoint);
            LocalConfiguration.SetString(LastUserAccountConfig, account);

            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            // Closing without signing in ends the client (WaitUserLogin).
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// A null control leaves focus where it is, as when the message is cleared just before
        /// logging in.
        /// </summary>
        private void ShowMessage(string message, Control focus)
        {
            lblMessage.Text = message;

            if (focus != null)
                focus.Focus();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.picLogo = new PictureBox();
            this.lblAccessPoint = new DevComponents.DotNetBar.LabelX();
            this.lblAccount = new DevComponents.DotNetBar.LabelX();
            this.lblPassword = new DevComponents.DotNetBar.LabelX();
            this.lblTitle = new DevComponents.DotNetBar.LabelX();
            this.lblMessage = new DevComponents.DotNetBar.LabelX();
            this.txtAccessPoint = new DevComponents.DotNetBar.Controls.TextBoxX();
            this.txtAccount = new DevComponents.DotNetBar.Controls.TextBoxX();
            this.txtPassword = new DevComponents.DotNetBar.Controls.TextBoxX();
            this.btnQuery = new DevComponents.DotNetBar.ButtonX();
            this.btnLogin = new DevComponents.DotNetBar.ButtonX();
            this.btnExit = new DevComponents.DotNetBar.ButtonX();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // picLogo
            // 
            this.picLogo.Location = new Point(12, 12);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new Size(128, 128);
            this.picLogo.SizeMode = PictureBoxSizeMode.Zoom;
            // 
            // lblAccessPoint
            // 
            this.lblAccessPoint.BackColor = Color.Transparent;
            this.lblAccessPoint.BackgroundStyle.Class = "";
            this.lblAccessPoint.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.lblAccessPoint.Location = new Point(152, 15);
            this.lblAccessPoint.Name = "lblAccessPoint";
            this.lblAccessPoint.Size = new Size(64, 21);
            this.lblAccessPoint.Text = "主機位置";
            // 
            // txtAccessPoint
            // 
            this.txtAccessPoint.Border.Class = "TextBoxBorder";
            this.txtAccessPoint.Border.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.txtAccessPoint.Location = new Point(220, 12);
            this.txtAccessPoint.Name = "txtAccessPoint";
            this.txtAccessPoint.Size = new Size(190, 25);
            this.txtAccessPoint.TabIndex = 0;
            this.txtAccessPoint.WatermarkText = "主機名稱";
            this.txtAccessPoint.TextChanged += new EventHandler(this.txtAccessPoint_TextChanged);
            // 
            // btnQuery
            // 
            this.btnQuery.AccessibleRole = AccessibleRole.PushButton;
            this.btnQuery.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueWithBackground;
            this.btnQuery.Location = new Point(414, 12);
            this.btnQuery.Name = "btnQuery";
            this.btnQuery.Size = new Size(34, 25);
            this.btnQuery.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
            this.btnQuery.TabIndex = 5;
            this.btnQuery.Text = "...";
            this.btnQuery.Click += new EventHandler(this.btnQuery_Click);
            // 
            // lblTitle
            // 
            this.lblTitle.BackColor = Color.Transparent;
            this.lblTitle.BackgroundStyle.Class = "";
            this.lblTitle.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.lblTitle.ForeColor = SystemColors.GrayText;
            this.lblTitle.Location = new Point(220, 40);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(228, 20);
            // 
            // lblAccount
            // 
            this.lblAccount.BackColor = Color.Transparent;
            this.lblAccount.BackgroundStyle.Class = "";
            this.lblAccount.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.lblAccount.Location = new Point(152, 67);
            this.lblAccount.Name = "lblAccount";
            this.lblAccount.Size = new Size(64, 21);
            this.lblAccount.Text = "帳　　號";
            // 
            // txtAccount
            // 
            this.txtAccount.Border.Class = "TextBoxBorder";
            this.txtAccount.Border.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.txtAccount.Location = new Point(220, 64);
            this.txtAccount.Name = "txtAccount";
            this.txtAccount.Size = new Size(228, 25);
            this.txtAccount.TabIndex = 1;
            // 
            // lblPassword
            // 
            this.lblPassword.BackColor = Color.Transparent;
            this.lblPassword.BackgroundStyle.Class = "";
            this.lblPassword.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.lblPassword.Location = new Point(152, 99);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new Size(64, 21);
            this.lblPassword.Text = "密　　碼";
            // 
            // txtPassword
            // 
            this.txtPassword.Border.Class = "TextBoxBorder";
            this.txtPassword.Border.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.txtPassword.Location = new Point(220, 96);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '●';
            this.txtPassword.Size = new Size(228, 25);
            this.txtPassword.TabIndex = 2;
            // 
            // lblMessage
            // 
            this.lblMessage.BackColor = Color.Transparent;
            this.lblMessage.BackgroundStyle.Class = "";
            this.lblMessage.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.lblMessage.ForeColor = Color.Firebrick;
            this.lblMessage.Location = new Point(152, 128);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(296, 38);
            // 
            // btnLogin
            // 
            this.btnLogin.AccessibleRole = AccessibleRole.PushButton;
            this.btnLogin.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueWithBackground;
            this.btnLogin.Location = new Point(290, 174);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new Size(75, 25);
            this.btnLogin.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
            this.btnLogin.TabIndex = 3;
            this.btnLogin.Text = "登入(&L)";
            this.btnLogin.Click += new EventHandler(this.btnLogin_Click);
            // 
            // btnExit
            // 
            this.btnExit.AccessibleRole = AccessibleRole.PushButton;
            this.btnExit.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueWithBackground;
            this.btnExit.Location = new Point(373, 174);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new Size(75, 25);
            this.btnExit.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
            this.btnExit.TabIndex = 4;
            this.btnExit.Text = "離開(&X)";
            this.btnExit.Click += new EventHandler(this.btnExit_Click);
            // 
            // LoginForm
            // 
            this.AcceptButton = this.btnLogin;
            this.AutoScaleMode = AutoScaleMode.None;
            this.CancelButton = this.btnExit;
            this.ClientSize = new Size(460, 211);
            this.Controls.Add(this.picLogo);
            this.Controls.Add(this.lblAccessPoint);
            this.Controls.Add(this.txtAccessPoint);
            this.Controls.Add(this.btnQuery);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblAccount);
            this.Controls.Add(this.txtAccount);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.btnLogin);
            this.Controls.Add(this.btnExit);
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "LoginForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "登入";
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
