/*
 * A minimized form holding one button that fills it and closes itself as soon as it loads.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;
namespace drarelix
{
	public class InitStyle : DevComponents.DotNetBar.Office2007Form
	{
        private ButtonX buttonX1;
		private System.ComponentModel.IContainer components = null;
		
		public InitStyle()
		{
			//
			// 為了能夠使用 Windows Form 設計工具，此為必要的設計工作
			//
			InitializeComponent();

            // Placed off screen at (-200, -200), so the brief showing before Load closes it stays
            // out of view.
            this.Left = -200 ;
            this.Top = -200;
        }


		#region Windows Form 設計工具產生的程式碼

		/// <summary>
		/// 清除任何使用中的資源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// 此為設計工具支援所必須的方法 - 請勿使用程式碼編輯器修改
		/// 這個方法的內容。
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InitStyle));
            this.buttonX1 = new DevComponents.DotNetBar.ButtonX();
            this.SuspendLayout();
            // 
            // buttonX1
            // 
            this.buttonX1.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.buttonX1.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.buttonX1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonX1.Location = new System.Drawing.Point(0, 0);
            this.buttonX1.Name = "buttonX1";
            this.buttonX1.Size = new System.Drawing.Size(220, 45);
            this.buttonX1.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2010;
            this.buttonX1.TabIndex = 0;
            this.buttonX1.Text = "Init Style";
            // 
            // InitStyle
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(220, 45);
            this.ControlBox = false;
            this.Controls.Add(this.buttonX1);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("微軟正黑體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "InitStyle";
            this.Text = "Init Style";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.InitStyle_Load);
            this.ResumeLayout(false);

        }
		#endregion

        /// <summary>
        /// Closing in Load removes the form right after Show; Program.Main shows it once before
        /// starting the system.
        /// </summary>
        private void InitStyle_Load(object sender, EventArgs e)
        {
            this.Close();
        }

	
	}
}
