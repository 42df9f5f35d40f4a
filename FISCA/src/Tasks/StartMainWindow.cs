/*
 * Final startup step that closes the init message form and then takes one of two paths. If
 * main.action exists, it runs the custom entry point named there on a separate STA thread and then
 * exits. Otherwise it shows the shared main form with the app icon. On closing, the main form
 * saves user preferences and asks for confirmation if module updates are still running.
 */
using System;
using System.Linq;


using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using FISCA.Presentation;
using FISCA.Authentication;
using FISCA.Internal;

namespace FISCA.Tasks
{
	class StartMainWindow : FiscaTask
	{
		private AppInfo Info { get; set; }

		private FiscaAppContext Context { get; set; }

		public StartMainWindow(AppInfo info, FiscaAppContext context)
		{
			Context = context;
			Info = info;
		}

		public override void Execute()
		{
			ApplicationStarter.CloseInitMessageForm();

			//如果有提供action檔，就不執行MotherForm.
			string actionfile = System.IO.Path.Combine(RTContext.BaseDirectory, RTContext.OptionsPath, "main.action");

			if (System.IO.File.Exists(actionfile))
			{
				// STA is the apartment Windows Forms requires. Join blocks until the custom method
				// returns, so Application.Exit runs only after it ends. A failure there is kept and
				// shown here, before the exit.
				Exception error = null;
				System.Threading.Thread th = new Thread(file => { try { StartCustomSystem(file); } catch (Exception ex) { error = ex; } });
				th.SetApartmentState(ApartmentState.STA);
				th.Start(actionfile);
				th.Join();

				if (error != null)
					MessageBox.Show((error.InnerException ?? error).Message, Application.ProductName);

				Application.Exit();
			}
			else
			{
				Form mainForm = FISCA.Presentation.MotherForm.Form;

				if (Info.DisplayLoadingMessage)
					DSAServices.AutoDisplayLoadingMessageOnMotherForm();

				Context.MainForm = mainForm;
				mainForm.Icon = Info.Icon;

				mainForm.FormClosing += new System.Windows.Forms.FormClosingEventHandler(mform_FormClosing);
				mainForm.Show();
			}
		}

		private static void StartCustomSystem(object actionfile)
		{
			// The file holds assembly, type and method separated by commas, with empty parts
			// dropped. For example, "Asm, Ns.Entry, Main" resolves Asm through the module
			// resolver, then Ns.Entry, then invokes Main.
			string[] custom = System.IO.File.ReadAllText(actionfile.ToString()).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			Assembly asm = RTContext.AssemblyResolver.Get(custom[0].Trim());

			if (asm == null)
				throw new ArgumentException("找不到組件：" + custom[0].Trim());

			Type type = asm.GetType(custom[1].Trim());

			if (type == null)
				throw new ArgumentException("找不到型別：" + custom[1].Trim());

			MethodInfo method = type.GetMethod(custom[2].Trim());

			if (method == null)
				throw new ArgumentException("找不到方法：" + custom[2].Trim());
			
			// A null target and null arguments allow only a static method with no parameters.
			method.Invoke(null, null);
		}

		void mform_FormClosing(object sender, FormClosingEventArgs e)
		{
			//系統開始關閉前，要把一些資訊寫回檔案。
			Internal.UserPreferenceProvider preferenceProvider = FISCA.Presentation.MotherForm.XPreferenceProvider as Internal.UserPreferenceProvider;

			if (preferenceProvider != null)
				preferenceProvider.Save();

			try
			{
				ShutdownChrome();
			}
			catch { }

			// The prompt appears only when updates are pending and the user closed the window.
			// Other close reasons, such as Windows shutting down, close without asking.
			if (UpdateManager.UpdatingList.Count() <= 0)
				return;

			if (e.CloseReason != CloseReason.UserClosing)
				return;

			if (System.Windows.Forms.MessageBox.Show("目前仍有些模組正在更新中，將會在下次啟動系統時重新下載，您確定要關閉系統？",
				Application.ProductName, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
				e.Cancel = true;
		}

		private void ShutdownChrome()
		{
		}
	}
}
