/*
 * Starts a WPF Application for the concrete FApplication subclass and lets other threads raise or
 * close it. By default, GetWpfApplication creates the first exported Application subclass found in
 * that subclass's assembly. Run sets the resource assembly and calls InitializeComponent when one
 * exists, then requires a StartupUri before running. Activate and Shutdown marshal to the
 * Application's dispatcher thread when called from elsewhere.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Reflection;

namespace FISCA
{
	/// <summary>
	/// 實作 Wpf 的啟動類型。
	/// </summary>
	public abstract class WpfApplication : FApplication
	{
		/// <summary>
		/// 取得啟動的 Application 物件。
		/// </summary>
		/// <returns></returns>
		public virtual Application GetWpfApplication()
		{
			Type appType = null;
			// Takes the first match in GetExportedTypes order; indirect subclasses of Application
			// match as well.
			foreach (Type t in this.GetType().Assembly.GetExportedTypes())
				if (t.IsSubclassOf(typeof(Application)))
				{
					appType = t;
					break;
				}
			if (appType != null) return Activator.CreateInstance(appType) as Application;
			return null;
		}

		/// <summary>
		/// Wpf 應用程式物件。
		/// </summary>
		protected Application WpfApp { get; private set; }

		/// <summary>
		/// 啟動應用程式實作的類型。
		/// </summary>
		protected internal sealed override void Run()
		{
			Application app = GetWpfApplication();
			if (app == null) throw new ApplicationStartupException("您必須為 Wpf 應用程式指定主要 Application 物件，請實作 GetWpfApplication 方法。");
			// Makes pack resource lookups resolve against the assembly that holds the Application
			// type.
			Application.ResourceAssembly = app.GetType().Assembly;
			// GetMethod by name finds only a public InitializeComponent; if none exists, the
			// Application is run as constructed.
			MethodInfo initcomp = app.GetType().GetMethod("InitializeComponent");
			if (initcomp != null) initcomp.Invoke(app, null);
			// Checked after InitializeComponent because that call may be what sets StartupUri.
			if (app.StartupUri == null) throw new ApplicationStartupException("您必須為應用程式指定 StartupUri 屬性。");
			app.Run();
		}

		/// <summary>
		/// 啟動應用程式的實作類型。
		/// </summary>
		protected internal sealed override void Activate()
		{
			if (Application.Current == null) return;
			Dispatcher disp = Application.Current.Dispatcher;
			if (!disp.CheckAccess())
				disp.Invoke((Action)delegate { ShowWindow(); });
			else ShowWindow();
		}

		static void ShowWindow()
		{
			// Restores a minimized window to Normal, not to any earlier maximized state.
			if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
				Application.Current.MainWindow.WindowState = WindowState.Normal;
			Application.Current.MainWindow.Activate();
		}

		/// <summary>
		/// 關閉應用程式的實作類型。
		/// </summary>
		protected internal sealed override void Shutdown()
		{
			// Requires a running Application; if Application.Current is null, this line throws
			// NullReferenceException.
			Dispatcher disp = Application.Current.Dispatcher;
			if (!disp.CheckAccess())
				disp.Invoke((Action)delegate { Application.Current.Shutdown(); });
			else Application.Current.Shutdown();
		}
	}
}
