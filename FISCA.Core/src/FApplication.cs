/*
 * Defines the base class an application's entry type derives from, and the exception used for
 * failed startup. Subclasses supply Run, Activate and Shutdown. Initialize makes the instance
 * current, sets the working directory to the base directory, and adds a domain-wide
 * AssemblyResolve handler. That handler asks the given AssemblyResolver first and falls back to
 * the instance's own AssemblyResolve event.
 */
using System;
using System.Reflection;

namespace FISCA
{
	/// <summary>
	/// 應用程式啟動時發生的例外錯誤。
	/// </summary>
	[Serializable]
	public class ApplicationStartupException : Exception
	{
		public ApplicationStartupException() : base() { }

		public ApplicationStartupException(string message) : base(message) { }

		public ApplicationStartupException(string message, Exception ex) : base(message, ex) { }

		/// <summary>
		/// Serialization constructor, needed by the Serializable attribute when the exception
		/// crosses an AppDomain boundary.
		/// </summary>
		public ApplicationStartupException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctx) : base(info, ctx) { }
	}

	/// <summary>
	/// 提圖應為所有的應用程式實作通用的啟動、關閉、啟動多個執行個體的操作。
	/// </summary>
	public abstract class FApplication : MarshalByRefObject
	{
        /// <summary>
        /// 啟動應用程式實作的類型。
        /// </summary>
        protected internal abstract void Run();

        /// <summary>
        /// 啟動應用程式的實作類型。
        /// </summary>
        protected internal abstract void Activate();

        /// <summary>
        /// 關閉應用程式的實作類型。
        /// </summary>
        protected internal abstract void Shutdown();

		/// <summary>
		/// 當前應用程式。
		/// </summary>
		public static FApplication Current { get; internal set; }

		/// <summary>
		/// 應用程式服務的提供者，可協助跨 AppDomain 讀取應用程式服務。
		/// </summary>
		public InteropServiceProvider ServiceProvider { get; internal set; }

		/// <summary>
		/// 傳回主要的執行路徑。
		/// </summary>
		public static string StartupPath { get { return AppDomain.CurrentDomain.BaseDirectory; } }

		/// <summary>
		/// 當發生相依性組件無法解析時，此事件會被觸發。
		/// </summary>
		public event ResolveEventHandler AssemblyResolve;

		internal void Initialize(AssemblyResolver asmresolver)
		{
			// Makes relative file paths resolve against the application's base directory.
			Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
			CorAsmResolver = asmresolver;
			FApplication.Current = this;
		}

		/// <summary>
		/// When several handlers are subscribed to AssemblyResolve, the multicast call returns only
		/// the last handler's result.
		/// </summary>
		Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			Assembly asm = CorAsmResolver.Resolve(args.Name);
			if (asm != null) return asm;
			else if (AssemblyResolve != null) return AssemblyResolve(this, args);
			return null;
		}

		AssemblyResolver CorAsmResolver { get; set; }
	}
}
