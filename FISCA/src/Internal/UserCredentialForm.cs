/*
 * Modal form that collects an account and password and lets the caller check them before it
 * closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FISCA.Presentation.Controls;

namespace FISCA.Internal
{
    class UserCredentialForm : BaseForm
    {
        private System.ComponentModel.IContainer components;
        private DevComponents.DotNetBar.Controls.TextBoxX txtAccount;
        private DevComponents.DotNetBar.Controls.TextBoxX txtPassword;
        private DevComponents.DotNetBar.LabelX labelX3;
        private DevComponents.DotNetBar.LabelX labelX2;
        private DevComponents.DotNetBar.ButtonX btnExit;
        private DevComponents.DotNetBar.ButtonX btnLogin;

        public UserCredentialForm()
        {
            InitializeComponent();
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            // Starting from None keeps the form open unless the checks below pass.
            DialogResult = System.Windows.Forms.DialogResult.None;
            CancelEventArgs arg = new CancelEventArgs();
            // Confirm handlers can read Account and Password and set Cancel to keep the form open,
            // for example on a rejected login. With no handler, the form always closes with OK.
            if (Confirm != null)
            {
                Confirm(this, arg);
            }

            if (!arg.Cancel)
            {
                this.Close();
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Read straight from the text boxes at call time, so they return whatever is typed now.
        /// </summary>
        public string Account { get { return txtAccount.Text; } }

        public string Password { get { return txtPassword.Text; } }

        public event CancelEventHandler Confirm;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.txtAccount = new DevComponents.DotNetBar.Controls.TextBoxX();
            this.txtPassword = new DevComponents.DotNetBar.Controls.TextBoxX();
            this.labelX3 = new DevComponents.DotNetBar.LabelX();
            this.labelX2 = new DevComponents.DotNetBar.LabelX();
            this.btnExit = new DevComponents.DotNetBar.ButtonX();
            this.btnLogin = new DevComponents.DotNetBar.ButtonX();
            this.SuspendLayout();
            // 
            // txtAccount
            // 
            this.txtAccount.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            // 
            // 
            // 
            this.txtAccount.Border.Class = "TextBoxBorder";
            this.txtAccount.Border.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.txtAccount.Location = new System.Drawing.Point(84, 12);
            this.txtAccount.Name = "txtAccount";
            this.txtAccount.Size = new System.Drawing.Size(272, 25);
            this.txtAccount.TabIndex = 9;
            this.txtAccount.Tag = "Lock";
            // 
            // txtPassword
            // 
            this.txtPassword.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            // 
            // 
            // 
            this.txtPassword.Border.Class = "TextBoxBorder";
            this.txtPassword.Border.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.txtPassword.Location = new System.Drawing.Point(84, 45);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '●';
            this.txtPassword.Size = new System.Drawing.Size(272, 25);
            this.txtPassword.TabIndex = 11;
            this.txtPassword.Tag = "Lock";
            // 
            // labelX3
            // 
            this.labelX3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.labelX3.AutoSize = true;
            this.labelX3.BackColor = System.Drawing.Color.Transparent;
            // 
            // 
            // 
            this.labelX3.BackgroundStyle.Class = "";
            this.labelX3.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.labelX3.Location = new System.Drawing.Point(19, 47);
            this.labelX3.Name = "labelX3";
            this.labelX3.Size = new System.Drawing.Size(60, 21);
            this.labelX3.TabIndex = 10;
            this.labelX3.Text = "密　　碼";
            // 
            // labelX2
            // 
            this.labelX2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.labelX2.AutoSize = true;
            this.labelX2.BackColor = System.Drawing.Color.Transparent;
            // 
            // 
            // 
            this.labelX2.BackgroundStyle.Class = "";
            this.labelX2.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.labelX2.Location = new System.Drawing.Point(19, 14);
            this.labelX2.Name = "labelX2";
            this.labelX2.Size = new System.Drawing.Size(60, 21);
            this.labelX2.TabIndex = 8;
            this.labelX2.Text = "帳　　號";
            // 
            // btnExit
            // 
            this.btnExit.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnExit.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnExit.BackColor = System.Drawing.Color.Transparent;
            this.btnExit.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueWithBackground;
            this.btnExit.DialogResult = DialogResult.Cancel;
            this.btnExit.Location = new System.Drawing.Point(293, 92);
            this.btnExit.Margin = new Padding(4);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(63, 21);
            this.btnExit.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
            this.btnExit.TabIndex = 13;
            this.btnExit.Tag = "Lock";
            this.btnExit.Text = "離開(&X)";
            // 
            // btnLogin
            // 
            this.btnLogin.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnLogin.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnLogin.BackColor = System.Drawing.Color.Transparent;
            this.btnLogin.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueWithBackground;
            this.btnLogin.Location = new System.Drawing.Point(211, 92);
            this.btnLogin.Margin = new Padding(4);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(70, 21);
            this.btnLogin.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
            this.btnLogin.TabIndex = 12;
            this.btnLogin.Tag = "Lock";
            this.btnLogin.Text = "確定 (&L)";
            this.btnLogin.Click += new EventHandler(this.btnLogin_Click);
            // 
            // UserCredentialForm
            // 
            this.AcceptButton = this.btnLogin;
            this.AutoScaleMode = AutoScaleMode.None;
            this.CancelButton = this.btnExit;
            this.ClientSize = new System.Drawing.Size(369, 123);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.btnLogin);
            this.Controls.Add(this.txtAccount);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.labelX3);
            this.Controls.Add(this.labelX2);
            this.DoubleBuffered = true;
            this.MaximumSize = new System.Drawing.Size(385, 161);
            this.MinimumSize = new System.Drawing.Size(385, 161);
            this.Name = "UserCredentialForm";
            this.Text = "認證 (請輸入具有系統管理權限的帳號)";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
