namespace FISCA
{
    partial class NotificationForm
    {
        /// <summary>
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置 Managed 資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 設計工具產生的程式碼

        /// <summary>
        /// 此為 Designer 支援所需的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            this.dgvNotifyList = new DevComponents.DotNetBar.Controls.DataGridViewX();
            this.chTitle = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.chDesc = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.chTimestamp = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dgvNotifyList)).BeginInit();
            this.SuspendLayout();
            // 
            // dgvNotifyList
            // 
            this.dgvNotifyList.AllowUserToAddRows = false;
            this.dgvNotifyList.AllowUserToDeleteRows = false;
            this.dgvNotifyList.BackgroundColor = System.Drawing.Color.White;
            this.dgvNotifyList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvNotifyList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.chTitle,
            this.chDesc,
            this.chTimestamp});
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle5.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle5.Font = new System.Drawing.Font("微軟正黑體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            dataGridViewCellStyle5.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle5.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle5.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvNotifyList.DefaultCellStyle = dataGridViewCellStyle5;
            this.dgvNotifyList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvNotifyList.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(208)))), ((int)(((byte)(215)))), ((int)(((byte)(229)))));
            this.dgvNotifyList.Location = new System.Drawing.Point(0, 0);
            this.dgvNotifyList.Margin = new System.Windows.Forms.Padding(4);
            this.dgvNotifyList.Name = "dgvNotifyList";
            this.dgvNotifyList.ReadOnly = true;
            this.dgvNotifyList.RowHeadersVisible = false;
            this.dgvNotifyList.RowTemplate.Height = 24;
            this.dgvNotifyList.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvNotifyList.Size = new System.Drawing.Size(861, 385);
            this.dgvNotifyList.TabIndex = 0;
            this.dgvNotifyList.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvNotifyList_CellMouseDoubleClick);
            // 
            // chTitle
            // 
            this.chTitle.DataPropertyName = "Title";
            this.chTitle.HeaderText = "標題";
            this.chTitle.Name = "chTitle";
            this.chTitle.ReadOnly = true;
            this.chTitle.Width = 200;
            // 
            // chDesc
            // 
            this.chDesc.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.chDesc.DataPropertyName = "Description";
            this.chDesc.HeaderText = "說明";
            this.chDesc.Name = "chDesc";
            this.chDesc.ReadOnly = true;
            // 
            // chTimestamp
            // 
            this.chTimestamp.DataPropertyName = "Timestamp";
            this.chTimestamp.HeaderText = "日期時間";
            this.chTimestamp.Name = "chTimestamp";
            this.chTimestamp.ReadOnly = true;
            this.chTimestamp.Width = 180;
            // 
            // NotificationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(861, 385);
            this.Controls.Add(this.dgvNotifyList);
            this.DoubleBuffered = true;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "NotificationForm";
            this.Text = "drarelix 通知中心";
            this.Load += new System.EventHandler(this.NotificationForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgvNotifyList)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private DevComponents.DotNetBar.Controls.DataGridViewX dgvNotifyList;
        private System.Windows.Forms.DataGridViewTextBoxColumn chTitle;
        private System.Windows.Forms.DataGridViewTextBoxColumn chDesc;
        private System.Windows.Forms.DataGridViewTextBoxColumn chTimestamp;
    }
}
