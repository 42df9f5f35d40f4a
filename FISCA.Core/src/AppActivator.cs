/*
 * Finds and creates the application's entry object, a subclass of FApplication, inside the current
 * AppDomain. GetAppObject hooks a conflict detector to AssemblyLoad and a resolver that searches
 * KernelPath to AssemblyResolve, calls CreateAppObject, and unhooks both afterwards even if
 * creation throws. CreateAppObject takes the entry assembly and type from app.xml in the base
 * directory. If that file is absent, it scans the base directory for the first exported
 * FApplication subclass. When the detector has seen an assembly name loaded twice, it shows the
 * conflict and returns null instead of an instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Xml;

namespace FISCA
{
	/// <summary>
	/// Derives from MarshalByRefObject so a caller in another AppDomain can hold a proxy and run
	/// GetAppObject inside this domain.
	/// </summary>
	internal class AppActivator : MarshalByRefObject
	{
		internal string KernelPath {get;set;}

		internal AssemblyResolver KernelResolver { get; set; }

		/// <summary>
		/// Created anew on each GetAppObject call and read by CreateAppObject, so CreateAppObject
		/// needs GetAppObject to have run first.
		/// </summary>
		internal AssemblyConflictDetector Detector { get; set; }

		public AppActivator(string kernelPath)
		{
			this.KernelPath = kernelPath;
		}

		public object GetAppObject()
		{
			AppDomain domain = AppDomain.CurrentDomain;
			//Enable remoting eternal lease.
			System.Runtime.Remoting.Lifetime.LifetimeServices.LeaseTime = TimeSpan.Zero;
			//resolver for kernel assemblies
			this.KernelResolver = new AssemblyResolver(new string[] {
				this.KernelPath
			});
			this.Detector = new AssemblyConflictDetector();
			//bind detector for conflict detect will bind AssemblyLoad of AppDomain
			AssemblyLoadEventHandler detectBinding = new AssemblyLoadEventHandler(this.Detector.Detect);
			//bind kernel resolver for kernel assemblies will bind on AssemblyResolve of AppDomain
			ResolveEventHandler resolverBinding = new ResolveEventHandler(this.KernelResolver.Resolve);

			// Attached before CreateAppObject so that every load it triggers, including the entry
			// assembly and scanned files, is checked for conflicts.
			domain.AssemblyLoad += detectBinding;
			domain.AssemblyResolve += resolverBinding;

			object app;
			try
			{
				app = this.CreateAppObject();
			}
			finally
			{
				// Detached in finally so neither handler outlives the creation step, whether it
				// succeeds or throws.
				domain.AssemblyResolve -= resolverBinding;
				domain.AssemblyLoad -= detectBinding;
			}
			return app;
		}

		public object CreateAppObject()
		{
			//get base path and app declaration configuartion path
			string basefoldr = AppDomain.CurrentDomain.BaseDirectory;
			string decPath = Path.Combine(basefoldr, "app.xml");

			Type targetType = null;
			if (File.Exists(decPath))
			{
				XmlDocument dec = new XmlDocument();
				dec.Load(decPath);
				XmlElement root = dec.DocumentElement;
				// Both EntryPoint attributes must be present: SelectSingleNode returns null
				// otherwise, and reading InnerText then throws. AssemblyFile is relative to the
				// base directory.
				string entryAssembly = Path.Combine(basefoldr, root.SelectSingleNode("EntryPoint/@AssemblyFile").InnerText);
				string entryType = root.SelectSingleNode("EntryPoint/@Type").InnerText;
				// Loads by the identity read from the file rather than by its path; GetType
				// returns null for an unknown type name, which the next line turns into a startup
				// error.
				targetType = Assembly.Load(AssemblyName.GetAssemblyName(entryAssembly)).GetType(entryType);

				if (targetType == null) throw new ApplicationStartupException(string.Format("找不到 EntryPoint 所指定的類別({0})。",entryType));

				//check duplicate-load.
				if (this.Detector.HasConflict)
				{
					this.Detector.DisplayConflictMessage();
					return null;
				}

				if (!targetType.IsSubclassOf(typeof(FApplication))) throw new ApplicationStartupException(string.Format("找不到繼承自 FISCA.Application 的類別。"));
			}
			else
			{
				//scan executable files
				targetType = ScanAssemblies(basefoldr);
				//check duplicate-load.
				if (this.Detector.HasConflict)
				{
					this.Detector.DisplayConflictMessage();
					return null;
				}

				//check app type
				if (targetType == null) throw new ApplicationStartupException(string.Format("找不到繼承自 FISCA.Application 的類別。"));
			}
			try
			{
				// A throwing constructor surfaces as TargetInvocationException; a missing public
				// parameterless constructor surfaces as MissingMethodException.
				return Activator.CreateInstance(targetType);
			}
			catch (TargetInvocationException ex)
			{
				throw new ApplicationStartupException(string.Format("呼叫「{0}」類別的建構式發生例外狀況。\n\n{1}", targetType.FullName, ex.InnerException.Message), ex);
			}
			catch (MissingMethodException ex)
			{
				throw new ApplicationStartupException("請檢查應用程式是否包含繼承自 FISCA.Application 的子型別，該型別必須是公開的，並且提供無參數建構式。", ex);
			}
		}

		/// <summary>
		/// All .dll files are tried before any .exe file, in enumeration order, and the first
		/// exported type deriving directly or indirectly from FApplication wins. Each file loaded
		/// along the way raises AssemblyLoad, so the detector also sees it.
		/// </summary>
		private Type ScanAssemblies(string basefolder)
		{
			List<string> files = new List<string>();
			files.AddRange(Directory.EnumerateFiles(basefolder, "*.dll"));
			files.AddRange(Directory.EnumerateFiles(basefolder, "*.exe"));

			foreach (string f in files)
			{
				// A file that is no managed library (e.g. a native DLL) is skipped.
				Assembly asm;
				try { asm = Assembly.LoadFrom(f); }
				catch (BadImageFormatException) { continue; }
				foreach (Type t in asm.GetExportedTypes())
					if (t.IsSubclassOf(typeof(FApplication))) return t;
			}
			return null;
        }
	}
}
