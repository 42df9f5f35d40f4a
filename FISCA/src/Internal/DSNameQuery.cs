/*
 * Dialog that searches a name service as the user types and lets them pick one access point. Each
 * text change hands the keyword to a background worker, which asks for the top matches. A change
 * that arrives while a search runs only sets a flag, and the completion handler then searches
 * again with whatever the box holds at that moment. Matches fill the grid, and choosing a row by
 * button or double click builds Result and closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using FISCA.Presentation.Controls;
using FISCA.DSAClient;
using System.ComponentModel;
using System.Xml;
using System.Xml.Linq;

namespace FISCA.Internal
{
    internal class DSNameQuery : BaseForm
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// True when the text changed during a running search; the completion handler clears it
        /// after restarting.
        /// </summary>
        private bool PaddingQuery { get; set; }
        private BackgroundWorker BackgroundQuery { get; set; }
        private DevComponents.DotNetBar.ButtonX btnConfirm;
        private DevComponents.DotNetBar.Controls.TextBoxX txtKeyword;
        private DevComponents.DotNetBar.Controls.DataGridViewX dgvNames;
        private System.Windows.Forms.DataGridViewTextBoxColumn chName;
        private System.Windows.Forms.DataGridViewTextBoxColumn chTitle;

        /// <summary>
        /// Belongs to this form instance and is created on the worker thread by the first search.
        /// </summary>
        private Connection DSNameServer { get; set; }

        public DSNameQuery()
        {
            this.InitializeComponent();

            this.Result = null;
            this.DSNameServer = null;


            this.BackgroundQuery = new BackgroundWorker();
            this.BackgroundQuery.DoWork += new DoWorkEventHandler(BackgroundQuery_DoWork);
            this.BackgroundQuery.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundQuery_RunWorkerCompleted);
        }

        void BackgroundQuery_DoWork(object sender, DoWorkEventArgs e)
        {
           
            string keyword = e.Argument.ToString();


            if (DSNameServer == null)
            { 
                // Kept only once connected, so a failed first connect is tried again by the next query.
                Connection server = new Connection();
                server.EnableSession = false;
                server.Connect("http://dsns1.nameservice.example/dsns/dsns", "", "", "");
                DSNameServer = server;
            }


            XmlHelper request = new XmlHelper(string.Format("<Name>{0}</Name>", System.Security.SecurityElement.Escape(keyword)));

            Envelope rsp =  DSNameServer.SendRequest("DS.NameService.GetTop10", new Envelope (request));

            e.Result = rsp.Body;
                    
        }

        void BackgroundQuery_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A pending search wins over this result, so stale matches never reach the grid and an
            // error from the older keyword is not shown.
            if (PaddingQuery)
                BackgroundQuery.RunWorkerAsync(this.txtKeyword.Text);
            else if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
            }
            else
            {
                XmlHelper response = new XmlHelper(e.Result as IXmlable);

                // The grid is cleared only on success, so after an error the previous matches stay
                // listed.
                this.dgvNames.Rows.Clear();
                foreach (XmlElement app in response.GetElements("Application"))
                {
                    string name = app.GetAttribute("Name");
                    string title = string.Empty;
                    // Names starting with ta. or sa., in any letter case, are left out of the
                    // list.
                    if (name.StartsWith("ta.", System.StringComparison.OrdinalIgnoreCase) || name.StartsWith("sa.", System.StringComparison.OrdinalIgnoreCase))
                        continue;

                    try
                    {
                        // The text is either an XML fragment whose Title is shown, or plain text
                        // shown as it is. A fragment that fails to parse leaves the title empty,
                        // and the row is still added.
                        if (app.InnerText.StartsWith("<"))
                            title = (new XHelper(app.InnerText)).GetText("Title");
                        else
                            title = app.InnerText;
                    }
                    catch (Exception) { }

                    DataGridViewRow row = new DataGridViewRow();
                    row.CreateCells(this.dgvNames, name, title);
                    this.dgvNames.Rows.Add(row);
                }
            }

            this.PaddingQuery = false;
        }

        public XElement Result
        {
            get;
            set;
        }

        private void btnConfirm_Click(object sender, EventArgs e)
        {
            if (this.dgvNames.SelectedRows.Count <= 0) return;

            ConfirmSelect();
        }

        private void ConfirmSelect()
        {
            // Holds the Name and Title from the selected row's first two cells as attributes of
            // one AccessPoint element; setting DialogResult then closes a modally shown form.
            this.Result = new XElement("AccessPoint");
            this.Result.Add(new XAttribute("Name", this.dgvNames.SelectedRows[0].Cells[0].Value.ToString()));
            this.Result.Add(new XAttribute("Title", this.dgvNames.SelectedRows[0].Cells[1].Value.ToString()));
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void txtKeyword_TextChanged(object sender, EventArgs e)
        {
            // Empty or blank text starts no search and leaves the grid as it was.
            if (string.IsNullOrWhiteSpace(this.txtKeyword.Text)) return;

            if (!this.BackgroundQuery.IsBusy)
                this.BackgroundQuery.RunWorkerAsync(this.txtKeyword.Text);
            else
            {
                this.PaddingQuery = true;
            }
        }

        private void dgvNames_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // A negative row index means the header was clicked, so there is no row to confirm.
            if (e.RowIndex < 0 || this.dgvNames.SelectedRows.Count <= 0) return;

            ConfirmSelect();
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
            System.Windows.Forms.DataGridViewCellStyle cellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            this.btnConfirm = new DevComponents.DotNetBar.ButtonX();
            this.txtKeyword = new DevComponents.DotNetBar.Controls.TextBoxX();
            this.dgvNames = new DevComponents.DotNetBar.Controls.DataGridViewX();
            this.chName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.chTitle = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dgvNames)).BeginInit();
            this.SuspendLayout();
            // 
            // btnConfirm
            // 
            this.btnConfirm.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnConfirm.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnConfirm.BackColor = System.Drawing.Color.Transparent;
            this.btnConfirm.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueWithBackground;
            this.btnConfirm.Location = new System.Drawing.Point(503, 301);
            this.btnConfirm.Name = "btnConfirm";
            this.btnConfirm.Size = new System.Drawing.Size(78, 23);
            this.btnConfirm.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
            this.btnConfirm.TabIndex = 2;
            this.btnConfirm.Text = "選擇";
            this.btnConfirm.Click += new EventHandler(this.btnConfirm_Click);
            // 
            // txtKeyword
            // 
            this.txtKeyword.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            // 
            // 
            // 
            this.txtKeyword.Border.Class = "TextBoxBorder";
            this.txtKeyword.Border.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.txtKeyword.Location = new System.Drawing.Point(12, 12);
            this.txtKeyword.Name = "txtKeyword";
            this.txtKeyword.Size = new System.Drawing.Size(569, 25);
            this.txtKeyword.TabIndex = 0;
            this.txtKeyword.WatermarkText = "輸入關鍵字";
            this.txtKeyword.TextChanged += new EventHandler(this.txtKeyword_TextChanged);
            // 
            // dgvNames
            // 
            this.dgvNames.AllowUserToAddRows = false;
            this.dgvNames.AllowUserToDeleteRows = false;
            this.dgvNames.AllowUserToResizeRows = false;
            this.dgvNames.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.dgvNames.BackgroundColor = System.Drawing.Color.White;
            this.dgvNames.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvNames.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.chName,
            this.chTitle});
            cellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            cellStyle.BackColor = System.Drawing.SystemColors.Window;
            cellStyle.Font = new System.Drawing.Font("微軟正黑體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            cellStyle.ForeColor = System.Drawing.SystemColors.ControlText;
            cellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            cellStyle.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            cellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvNames.DefaultCellStyle = cellStyle;
            this.dgvNames.GridColor = System.Drawing.Color.FromArgb(170, 170, 170);
            this.dgvNames.HighlightSelectedColumnHeaders = false;
            this.dgvNames.Location = new System.Drawing.Point(12, 43);
            this.dgvNames.MultiSelect = false;
            this.dgvNames.Name = "dgvNames";
            this.dgvNames.ReadOnly = true;
            this.dgvNames.RowHeadersVisible = false;
            this.dgvNames.RowTemplate.Height = 24;
            this.dgvNames.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvNames.Size = new System.Drawing.Size(569, 252);
            this.dgvNames.StandardTab = true;
            this.dgvNames.TabIndex = 1;
            this.dgvNames.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvNames_CellMouseDoubleClick);
            // 
            // chName
            // 
            this.chName.HeaderText = "主機位置";
            this.chName.Name = "chName";
            this.chName.ReadOnly = true;
            this.chName.Width = 200;
            // 
            // chTitle
            // 
            this.chTitle.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.chTitle.HeaderText = "名稱";
            this.chTitle.Name = "chTitle";
            this.chTitle.ReadOnly = true;
            // 
            // DSNameQuery
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(597, 336);
            this.Controls.Add(this.dgvNames);
            this.Controls.Add(this.txtKeyword);
            this.Controls.Add(this.btnConfirm);
            this.DoubleBuffered = true;
            this.Name = "DSNameQuery";
            this.Text = "主機位置查詢";
            ((System.ComponentModel.ISupportInitialize)(this.dgvNames)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
