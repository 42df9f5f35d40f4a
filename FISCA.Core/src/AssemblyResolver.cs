using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace FISCA
{
	[Serializable]
	internal class AssemblyResolver
	{
		public AssemblyResolver()
		{
			this.SearchPaths = new List<string>();
		}

		public AssemblyResolver(string[] searchPaths): this()
		{
			this.SearchPaths = new List<string>(searchPaths);
		}

		public List<string> SearchPaths { get; set; }

		/// <summary>
		/// Libraries already loaded in this domain are reused before any folder is searched.
		/// Folders are tried in list order, and the first match wins.
		/// </summary>
		public Assembly Resolve(string assemblyName)
		{
			AssemblyName name = new AssemblyName(assemblyName);
			
			//檢查此 domain 所有已載入的 assemblies
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
				if (IsSameName(name, asm.GetName())) return asm;
			//檢查指定的路徑
			foreach(string path in this.SearchPaths)
			{
				Assembly asmLoaded = FindInPath(path, name);
				if (asmLoaded != null) return asmLoaded;
			}
            return null;
        }

		public Assembly Resolve(object sender, ResolveEventArgs args)
		{
			return Resolve(args.Name);
		}

		private Assembly FindInPath(string path, AssemblyName findTarget)
		{
			List<string> paths = new List<string>();
			// Only the top level of each folder is searched, with .dll files before .exe files.
			paths.AddRange(Directory.EnumerateFiles(path, "*.dll", SearchOption.TopDirectoryOnly));
			paths.AddRange(Directory.EnumerateFiles(path, "*.exe", SearchOption.TopDirectoryOnly));
			foreach (string pathFile in paths)
			{
				//test if %path%\% the Assembly iff the names match
				Assembly asmLoaded = IfEqualAssemblyToLoad(findTarget, pathFile);
				if (asmLoaded != null) return asmLoaded;
			}
			return null;
		}

		private Assembly IfEqualAssemblyToLoad(AssemblyName findTarget, string source)
		{
			// Reads the file's identity without loading it. Only a file whose name matches is
			// loaded; a file that is no managed library is skipped.
			AssemblyName name;
			try { name = AssemblyName.GetAssemblyName(source); }
			catch (BadImageFormatException) { return null; }
			if (IsSameName(name, findTarget))
				return Assembly.LoadFrom(source);
			return null;
		}

		/// <summary>
		/// Compares only the simple name and the public key token, so a different version or
		/// culture still counts as the same library.
		/// </summary>
		public static bool IsSameName(AssemblyName asm1, AssemblyName asm2)
		{
			if (asm1.Name == asm2.Name)
			{
				byte[] k1 = asm1.GetPublicKeyToken();
				byte[] k2 = asm2.GetPublicKeyToken();
				// A name given without a token (a simple name) matches by name alone.
				if (k1 == null || k2 == null) return true;
				if (k1.Length == k2.Length)
				{
					for (int i = 0; i < k1.Length; i++)
						if (k1[i] != k2[i]) return false;
					return true;
				}
			}
			return false;
		}
	}
}
