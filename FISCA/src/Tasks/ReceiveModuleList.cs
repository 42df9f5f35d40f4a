/*
 * Builds the list of modules to install. In diagnostics mode it reads Url and Folder entries from
 * the Module and AddModule diagnostic arguments. Otherwise it takes Module.GetInstallModuleList.
 * In both modes a non-updating default-modules folder under the base directory is appended last,
 * and the result replaces RTContext.Modules.
 */
using System;
using System.Collections.Generic;

using System.IO;
using FISCA.Permission;
using System.Security.Cryptography.X509Certificates;
using FISCA.DSAUtil;
using System.Xml.Linq;
using FISCA.Authentication;
using DSA = FISCA.Authentication;
using FISCA.Deployment;

namespace FISCA.Tasks
{
	class ReceiveModuleList : FiscaTask
	{        
		const string DefaultModulesFolder = "defaultmodules";               

		public ReceiveModuleList()
		{
			
		}

		public override void Execute()
		{
            ApplicationStarter.SetInitStepDescription("正在下載模組清單...");            
            List<Module> installs = new List<Module>();

			if (RTContext.IsDiagMode)
			{
				AddModulesFromDiagConfig(installs);
			}
			else
			{
				installs.AddRange(Module.GetInstallModuleList());
			}
                     
            installs.Add(GetDefaultModules());
			
            RTContext.Modules = new ModuleCollection(installs);			
		}

		private Module GetDefaultModules()
		{
			// A local folder marked as an addition that is never auto-updated and uses the stable
			// channel.
			return new Module()
            {
                IsAutoUpdate = false,
                IsAddition = true,
				VersionOption = VersionOption.Stable,
                InstallFolder = Path.Combine(
				  RTContext.BaseDirectory,					
				  DefaultModulesFolder),
            };
		}

		private static void AddModulesFromDiagConfig(List<Module> installs)
		{
			XElement modules = RTContext.DiagArgs.GetArgument("Module");
			XElement addmodules = RTContext.DiagArgs.GetArgument("AddModule");

			// Module Urls are filtered by access point and AddModule Urls are not. Folder entries
			// are read only from AddModule.
			CreateModules(installs, modules, false);
			CreateModules(installs, addmodules, true);

			// Only Folder elements with Enabled true are added. Each becomes a local addition
			// under AddModulesPath that never auto-updates.
			foreach (XElement folder in addmodules.Elements("Folder"))
			{
				if (folder.AttributeBool("Enabled", false) == true)
				{
					Module mod = new Module()
					{
						IsAutoUpdate = false,
						IsAddition = true,
						VersionOption = VersionOption.Stable,
						InstallFolder = Path.Combine(RTContext.AddModulesPath, folder.Value),
					};

					installs.Add(mod);
				}
			}
		}

		private static void CreateModules(List<Module> installs, XElement source, bool isAddModule)
		{
			foreach (XElement url in source.Elements("Url"))
			{
				// For base modules, a Url whose AccessPoint attribute differs from the signed-in
				// access point is skipped.
				if (!isAddModule && url.AttributeText("AccessPoint") != DSAServices.AccessPoint)
					continue;

				if (url.AttributeBool("Enabled", false) == true)
				{
					Module m = new Module(url.Value);
					// AutoUpdate defaults to true when the attribute is absent, while Enabled
					// defaults to false.
					m.IsAutoUpdate = url.AttributeBool("AutoUpdate", true);
					m.IsAddition = isAddModule;

					// The folder name is derived from the URI. Additions go under AddModulesPath
					// and base modules under ModulesPath.
					if (isAddModule)
						m.InstallFolder = Path.Combine(RTContext.AddModulesPath, Module.ParseFolderName(m.Uri));
					else
						m.InstallFolder = Path.Combine(RTContext.ModulesPath, Module.ParseFolderName(m.Uri));

					VersionOption option;

					// A missing or unrecognized VersionOption falls back to Stable. This TryParse
					// overload is case-sensitive, so "beta" does not match Beta.
					if (Enum.TryParse<VersionOption>(url.AttributeText("VersionOption"), out option))
						m.VersionOption = option;
					else
						m.VersionOption = VersionOption.Stable;

					installs.Add(m);
				}
			}
		}
	}
}
