/*
 * Runs a Windows Forms message loop on the form from GetMainForm and can bring that form back
 * later. It records the last non-minimized window state, so Activate restores a minimized form to
 * normal or maximized as before, switching to the form's thread when needed. Closing the form
 * clears MainForm, after which Activate does nothing.
 */
using System;
using System.Windows.Forms;

namespace FISCA
{
	/// <summary>
	/// 實作 WindowForm 的啟動類型。
	/// </summary>
	public abstract class WinFormApplication : FApplication
	{
		/// <summary>
		/// 取得啟動的主窗體。
		/// </summary>
		/// <returns></returns>
		protected abstract Form GetMainForm();

		/// <summary>
		/// 主窗體物件。
		/// </summary>
		protected Form MainForm { get; private set; }

		/// <summary>
		/// 啟動應用程式實作的類型。
		/// </summary>
		protected internal sealed override void Run()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			MainForm = GetMainForm();
			if (MainForm == null) throw new ApplicationStartupException("MainForm 不可以為 Null。");
			// Seeds the restore state in case the form is minimized before any resize is seen.
			this.LastWindowState = MainForm.WindowState;
			MainForm.FormClosed += new FormClosedEventHandler(MainForm_FormClosed);
			MainForm.SizeChanged += new EventHandler(MainForm_SizeChanged);
			Application.Run(MainForm);
		}

		/// <summary>
		/// 啟動應用程式的實作類型。
		/// </summary>
		protected internal sealed override void Activate()
		{
			if (MainForm == null) return;
			// Invoke blocks until the UI thread has run ActivateForm.
			if (MainForm.InvokeRequired) MainForm.Invoke((Action)delegate { ActivateForm(); });
			else ActivateForm();
		}

		private void ActivateForm()
		{
			// Example: the form was maximized, then minimized; SizeChanged skipped Minimized, so
			// this sets Maximized again.
			MainForm.WindowState = LastWindowState;
			MainForm.Activate();
		}

		/// <summary>
		/// 關閉應用程式的實作類型。
		/// </summary>
		protected internal sealed override void Shutdown()
		{
			Application.Exit();
		}

		#region 支援應用程式的最小化與視窗化狀態

		FormWindowState LastWindowState { get; set; }

		void MainForm_SizeChanged(object sender, EventArgs e)
		{
			// Minimized is ignored so that restoring returns to the state from before minimizing.
			if (MainForm.WindowState != FormWindowState.Minimized)
				this.LastWindowState = MainForm.WindowState;
		}

		#endregion

		void MainForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			MainForm.FormClosed -= new FormClosedEventHandler(MainForm_FormClosed);
			MainForm = null;
		}
	}
}
