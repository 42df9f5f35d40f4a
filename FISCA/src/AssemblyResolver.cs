/*
 * Resolves assembly requests against the assemblies already in the AppDomain and a name-to-file
 * map built from the modules' assembly files. PreloadAssemblies must run first to fill
 * AssemblyMap. It only reads names from the files, records full name → path, and marks each module
 * it scans, so each module is scanned once. Get prefers an exact full-name match among loaded
 * assemblies, then an exact map entry, then a loaded assembly with the same simple name, and last
 * a mapped file with the same simple name. Files are loaded with Assembly.LoadFrom.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace FISCA
{
    internal class AssemblyResolver
    {
        /// <summary>
        /// Maps an assembly's full display name to the first file found for it; later files with
        /// the same full name are ignored.
        /// </summary>
        private Dictionary<string, string> AssemblyMap { get; set; }

        internal IList<Module> Modules { get; private set; }

        public AssemblyResolver(List<Module> modules)
        {
            Modules = modules.AsReadOnly();
            AssemblyMap = new Dictionary<string, string>();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "不知道會有哪些類別的 Exception 及其必要性")]
        public void PreloadAssemblies()
        {
            #region 建立 assemblymap
            foreach (Module module in Modules)
            {
                // Unavailable modules are skipped and stay unmarked, and marked modules are
                // skipped too, so a repeated call scans only modules that have not been scanned
                // before and are now available.
                if (module.IsAvailable && module.IsLoaded == false)
                {
                    IEnumerable<string> asmFiles = module.AssemblyProber.GetFiles();
                    foreach (string asmFile in asmFiles)
                    {
                        // ContainsValue scans the whole map; it stops a file path that several
                        // modules list from being read more than once.
                        if (!AssemblyMap.ContainsValue(asmFile))
                        {
                            AssemblyName assemblyName = ReadAssemblyName(asmFile);
                            // Files whose name could not be read are left out of the map.
                            if (assemblyName != null)
                            {
                                string asmName = assemblyName.FullName;
                                if (!AssemblyMap.ContainsKey(asmName))
                                    AssemblyMap.Add(asmName, asmFile);
                            }
                        }
                    }
                    module.IsLoaded = true;
                }
            }
            #endregion
        }

        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "非預期的例外")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "不知道會有哪些類別的 Exception 及其必要性")]
        public Assembly Get(string name)
        {
            // Requests for this exact name are replaced before any search, so the loaded-assembly
            // search, the map lookup and the fallback all use the replacement name.
            if (name == "Campus.Configuration, Version=1.0.0.1, Culture=neutral, PublicKeyToken=null")
                name = "Campus, Version=1.0.0.1, Culture=neutral, PublicKeyToken=null";

            #region 搜尋目前 AppDomain 所有 Assembly 與名稱符合時回傳
            AssemblyName requestName = new AssemblyName(name);
            Assembly loadedAsm = null;

            #region weak name
            // Example: a request for version 2 while version 1 is loaded yields version 1 here,
            // which is not returned yet because the full names differ.
            loadedAsm = SearchAssembly(
                requestName,
                AppDomain.CurrentDomain.GetAssemblies()
            );

            if (loadedAsm != null && loadedAsm.FullName == name)
                return loadedAsm;
            #endregion

            #region strong name
            Assembly strongname = null;

            // An exact map entry ends the search. Its file is loaded and returned; if loading
            // fails, the error is logged and null is returned without falling back to a loaded
            // assembly of the same simple name.
            if (AssemblyMap.ContainsKey(name))
            {
                try
                {
                    strongname = LoadAssemblyFromFile(AssemblyMap[name]);
                }
                catch (Exception ex)
                {
                    RTOut.WriteLine(ErrorReport.Generate(ex));
                    strongname = null;
                }

                return strongname;
            }
            #endregion

            // With no exact match anywhere, a loaded assembly with the same simple name is chosen
            // before any mapped file.
            if (loadedAsm != null)
                return loadedAsm;
            #endregion

            #region 如果不存在，搜尋模組內的 assembly 
            // Exceptions thrown by LoadFrom on this path are not caught here and reach the caller;
            // the result is null when no key has the same simple name.
            return SearchAssembly(requestName, AssemblyMap);
            #endregion
        }

        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Internal only")]
        private Assembly SearchAssembly(AssemblyName asmName, IEnumerable<Assembly> searchBase)
        {
            Assembly loadedAsm = null;

            foreach (Assembly asm in searchBase)
            {
                if (asm.GetName().Name == asmName.Name)
                    loadedAsm = asm;
                if (loadedAsm != null)
                    if (loadedAsm.GetName().FullName == asmName.FullName)
                        return loadedAsm;
            }

            return loadedAsm;
        }

        private Assembly SearchAssembly(AssemblyName requestName, Dictionary<string, string> searchBase)
        {
            // Applies the same rule to the map keys, parsing each key back into an AssemblyName.
            // The chosen file is loaded only after the scan, and dictionary enumeration order
            // decides which simple-name match counts as last.
            KeyValuePair<string, string>? result = null;

            #region weak name
            foreach (KeyValuePair<string, string> asm in searchBase)
            {
                AssemblyName asmName = new AssemblyName(asm.Key);
                if (asmName.Name == requestName.Name)
                    result = asm;

                if (result != null && result.Value.Key == requestName.FullName)
                    break;

            }
            #endregion

            if (result != null)
                return LoadAssemblyFromFile(result.Value.Value);
            else
                return null;
        }

        private Assembly LoadAssemblyFromFile(string asmFile)
        {
            return Assembly.LoadFrom(asmFile);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "不知道會有哪些類別的 Exception 及其必要性")]
        internal static AssemblyName ReadAssemblyName(string assemblyFile)
        {
            try
            {
                return AssemblyName.GetAssemblyName(assemblyFile);
            }
            catch (Exception ex)
            {
                RTOut.WriteLine(ErrorReport.Generate(ex));
                return null;
            }
        }
    }
}
