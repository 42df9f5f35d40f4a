/*
 * Form that sends a chosen definition file to a server service. The user picks or types a path,
 * and the confirm button loads the file as XML and posts its text to ServiceName over the default
 * data source's admin contract. Kind, ServiceName and Filter default to the UDT values. The
 * protected constructor lets a subclass replace all three and relabel the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FISCA.Presentation.Controls;
using FISCA.Authentication;
using System.Xml.Linq;

namespace FISCA.Internal
{
    internal class UDTInstaller : BaseForm
    {
        private IContainer components;
        private DevComponents.DotNetBar.ButtonX btnConfirm;
        private DevComponents.DotNetBar.LabelX labelX1;
        private DevComponents.DotNetBar.Controls.TextBoxX txtFilePath;
        private DevComponents.DotNetBar.ButtonX btnBrowser;

        public UDTInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The same tool for another kind of definition file (UDSInstaller).
        /// </summary>
        protected UDTInstaller(string kind, string serviceName, string filter)
            : this()
        {
            // this() has already built the controls, so the labels rewritten below exist by now.
            Kind = kind;
            ServiceName = serviceName;
            Filter = filter;
            this.btnConfirm.Text = "安裝/更新 " + kind;
            this.labelX1.Text = kind + " 定義檔";
            this.Text = kind + " 安裝工具";
        }

        private string Kind = "UDT";
        private string ServiceName = "UDTService.DDL.SetTables";
        private string Filter = "UDT 定議 (*.tsml)|*.tsml";

        private void btnBrowser_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = false;
            // Only one file (.tsml for UDT) can be picked at a time.
            dialog.Filter = Filter;
            if (dialog.ShowDialog() == DialogResult.OK)
                this.txtFilePath.Text = dialog.FileName;
        }

        private void btnConfirm_Click(object sender, EventArgs e)
        {
            try
            {
                // Connecting, loading and sending share one try, so a bad path, unparseable XML or
                // a server error is logged and shown in a message box, and the completion message
                // is skipped.
                DSAClient.Connection connection = DSAServices.DefaultDataSource.AsContract("admin");

                XElement root = XElement.Load(txtFilePath.Text);

                connection.SendRequest(ServiceName, new DSAClient.Envelope(new DSAClient.XmlStringHolder(root.ToString())));
                MessageBox.Show("安裝/更新 " + Kind + " 完成。");
            }
            catch (Exception ex)
            {
                RTOut.WriteError(ex);
                MessageBox.Show(ex.Message);
            }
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
            this.btnConfirm = new DevComponents.DotNetBar.ButtonX();
            this.labelX1 = new DevComponents.DotNetBar.LabelX();
            this.txtFilePath = new DevComponents.DotNetBar.Controls.TextBoxX();
            this.btnBrowser = new DevComponents.DotNetBar.ButtonX();
            this.SuspendLayout();
            // 
            // btnConfirm
            // 
            this.btnConfirm.AccessibleRole = AccessibleRole.PushButton;
            this.btnConfirm.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnConfirm.BackColor = Color.Transparent;
            this.btnConfirm.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueWithBackground;
            this.btnConfirm.Location = new Point(436, 60);
            this.btnConfirm.Name = "btnConfirm";
            this.btnConfirm.Size = new Size(126, 23);
            this.btnConfirm.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
            this.btnConfirm.TabIndex = 0;
            this.btnConfirm.Text = "安裝/更新 UDT";
            this.btnConfirm.Click += new EventHandler(this.btnConfirm_Click);
            // 
            // labelX1
            // 
            this.labelX1.AutoSize = true;
            this.labelX1.BackColor = Color.Transparent;
            // 
            // 
            // 
            this.labelX1.BackgroundStyle.Class = "";
            this.labelX1.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.labelX1.Location = new Point(12, 12);
            this.labelX1.Name = "labelX1";
            this.labelX1.Size = new Size(78, 21);
            this.labelX1.TabIndex = 0;
            this.labelX1.Text = "UDT 定議檔";
            // 
            // txtFilePath
            // 
            this.txtFilePath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            // 
            // 
            // 
            this.txtFilePath.Border.Class = "TextBoxBorder";
            this.txtFilePath.Border.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.txtFilePath.Location = new Point(96, 10);
            this.txtFilePath.Name = "txtFilePath";
            this.txtFilePath.Size = new Size(433, 25);
            this.txtFilePath.TabIndex = 1;
            // 
            // btnBrowser
            // 
            this.btnBrowser.AccessibleRole = AccessibleRole.PushButton;
            this.btnBrowser.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnBrowser.BackColor = Color.Transparent;
            this.btnBrowser.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueWithBackground;
            this.btnBrowser.Location = new Point(535, 11);
            this.btnBrowser.Name = "btnBrowser";
            this.btnBrowser.Size = new Size(27, 23);
            this.btnBrowser.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
            this.btnBrowser.TabIndex = 0;
            this.btnBrowser.Text = "...";
            this.btnBrowser.Click += new EventHandler(this.btnBrowser_Click);
            // 
            // UDTInstaller
            // 
            this.AutoScaleDimensions = new SizeF(8F, 17F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(574, 95);
            this.Controls.Add(this.labelX1);
            this.Controls.Add(this.txtFilePath);
            this.Controls.Add(this.btnBrowser);
            this.Controls.Add(this.btnConfirm);
            this.DoubleBuffered = true;
            this.Name = "UDTInstaller";
            this.Text = "UDT 安裝工具";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
