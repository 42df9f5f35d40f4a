/*
 * Starts every module's entry points after scanning their startup info. Points are sorted by name,
 * then grouped by priority. First-async points run in parallel and first-required points run in
 * order. Named middle points run after their dependencies, and the remaining middle points follow.
 * Last-async points are fired as background tasks. Around this, it installs the user preference
 * provider, registers the built-in start-menu tools and applies an optional layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml.Linq;
using System.IO;
using System.Threading.Tasks;
using FISCA.Presentation;
using FISCA.Authentication;

namespace FISCA.Tasks
{
	class InitModules : FiscaTask
	{		
		public InitModules()
		{			
		}

		public override void Execute()
		{		
			// Installed before any entry point runs. StartMainWindow's close handler later saves
			// this same provider.
			InitializePresentationPreference();
		
			ApplicationStarter.SetInitStepDescription("掃描加值模組啟動資訊...");

			Permission.RoleAclSource.Instance.SetModulesPath(RTContext.Modules.Select(mod => mod.InstallFolder));

			foreach (Module module in RTContext.Modules)
			{
				ApplicationStarter.SetInitMessage(module.InstallFolder);
				module.ScanStartup(RTContext.AssemblyResolver);
			}

			ApplicationStarter.SetInitStepDescription("啟動加值模組...");
			ApplicationStarter.SetInitMessage("進行 Just-in-Time 編譯...");

			List<StartupPoint> startups = new List<StartupPoint>();

			foreach (Module module in RTContext.Modules)
				startups.AddRange(module.Startups);

			// The later Where filters keep list order, so sorting by ToString fixes the start
			// order within each group.
			startups.Sort((x, y) => { return x.ToString().CompareTo(y.ToString()); });

			//找到不需要dependency，可以以非同步的方式執行的進入點。
			var firstAsync = startups.Where(each => each.Priority == StartupPriority.FirstAsynchronized);
            // These are deferred LINQ queries over the sorted list, evaluated each time they are
            // enumerated.
            var lastAsync = startups.Where(each => each.Priority == StartupPriority.LastAsynchronized);
            var middleSync = startups.Where(each => each.Priority == StartupPriority.MiddleSynchronized);
            var prudentSync = middleSync.Where(each => each.IsFirstRequired);
            // First-required points are excluded here, so a point that is both named and
            // first-required starts in the prudent loop, not the dependency walk.
            var namedSync = middleSync.Where(each => !string.IsNullOrWhiteSpace(each.Name)).Except(prudentSync);
            var anonymousSync = middleSync.Except(namedSync);

            // Name-to-point map for dependency lookup. Duplicate names leave it empty, as
            // ToDictionary below shows.
            var dependencyMap = ToDictionary(namedSync);

			String layoutFile = Path.Combine(RTContext.OptionsPath, "LayoutDescription.xml");

			// When a saved layout file exists, layout is suspended while modules add their UI,
			// then resumed with a layout description at the end.
			if (File.Exists(layoutFile))
				MotherForm.SuspendLayout();

			// Built-in start-menu items are registered before any module entry point runs.
			RegisterCoreFunction();

			//先執行第一批不需要管dependency，可以以非同步的方式執行的進入點。
			Parallel.ForEach(firstAsync, (StartupPoint each) => 
			{
				// Parallel.ForEach returns only after every first-async point finishes, so they
				// all complete before any synchronous point starts.
				each.Start();
			});

			//需要依序啟動的進入點
			foreach (StartupPoint each in prudentSync)
			{
				ApplicationStarter.SetInitMessage(each.ToString());
                each.Start();
            }

			// One counter shared by reference across the whole dependency walk.
			int recursive = 0;

			InvokeStartupPoints(namedSync, dependencyMap, ref recursive);

			foreach (StartupPoint each in anonymousSync)
			{
				ApplicationStarter.SetInitMessage(each.ToString());
				each.Start();
			}

			//以非同步的方式呼叫最後的進入點
			foreach (StartupPoint each in lastAsync)
			{
				// Each last-async point runs as a task that Execute does not wait for.
				Task.Factory.StartNew(() => 
				{
					each.Start();
				});				
			}

			//將啟動完的模組，生成的GUI佈局輸入到MotherForm裡面
			ILayoutProvider provider = CustomizationService.Discover<ILayoutProvider>();

			// A discovered layout provider takes precedence over the layout file.
			if (provider != null)
				MotherForm.ResumeLayout(provider.LayoutDescription);
			else
				if (File.Exists(layoutFile))
					MotherForm.ResumeLayout(XElement.Load(layoutFile));
		}

		private static Dictionary<string, StartupPoint> ToDictionary(IEnumerable<StartupPoint> namedlist)
		{
			try
			{
				// ToDictionary throws on a duplicate name. The catch logs every named point with
				// its assembly location and returns an empty map, so no named dependency can then
				// be found.
				return namedlist.ToDictionary<StartupPoint, string>(x => x.Name);
			}
			catch (Exception) 
			{
				RTOut.WriteLine("模組包含了相同的「進入點名稱」，下列模組無法載入，系統可能無法正常運作。");
				RTOut.WriteLine("包含衝突的組件清單：");
				foreach (var x in namedlist)
					RTOut.WriteLine(string.Format("({0}){1}",x.Name,x.Assembly.Location));
				return new Dictionary<string, StartupPoint>();
			}
		}

		private static void InitializePresentationPreference()
		{
			FISCA.Presentation.MotherForm.XPreferenceProvider = 
				new Internal.UserPreferenceProvider(FISCA.Authentication.DSAServices.UserAccount);
		}

		/// <summary>
		/// 依照進入點彼此間的相依性，遞迴地啟動所有的進入點
		/// </summary>
		/// <param name="startups">要啟動的進入點</param>
		/// <param name="dependencyMap">名稱對應表</param>
		/// <param name="recursive">遞迴計數器</param>
		private void InvokeStartupPoints(IEnumerable<StartupPoint> startups, Dictionary<string, StartupPoint> dependencyMap, ref int recursive)
		{
			// The counter is the depth of the current dependency chain: it goes back down when a
			// call returns, so only a chain deeper than 16, as a circular reference makes, throws.
			recursive++;

			if (recursive > 16)
			{
				RTOut.WriteLine("模組循環參照!!!");

				// Before throwing, it logs every "name REQUIRED dependency" pair in the map.
				foreach (var item in dependencyMap)
					foreach (var r in item.Value.Dependencies)
						RTOut.WriteLine(string.Format("{0} REQUIRED {1}", item.Key, r));
				
				throw new ModuleStartupException("模組有循環參照，系統無法啟動。", null, null);
			}

			// Each point starts after its known dependencies. For example, if A requires B,
			// visiting A recurses into B and starts it, then starts A. A dependency missing from
			// the map is only logged.
			foreach (StartupPoint each in startups)
			{
				foreach (string required in each.Dependencies)
				{
					if (dependencyMap.ContainsKey(required))
					{
						StartupPoint reqmodule = dependencyMap[required];
						InvokeStartupPoints(new StartupPoint[]{ reqmodule }, dependencyMap, ref recursive);
					}
					else
						RTOut.WriteLine(string.Format("找不到相依的模組，模組識別：{0}", required));
				}

				ApplicationStarter.SetInitMessage(each.ToString());
				each.Start();
			}

			recursive--;
		}

		private void RegisterCoreFunction()
		{
			// License management is enabled only for system admins, and its click handler is
			// attached for everyone.
			MotherForm.StartMenu["安全性"]["電腦授權管理"].Enable = DSAServices.IsSysAdmin;
            MotherForm.StartMenu["安全性"]["電腦授權管理"].Click += delegate { SystemForm.PopupLicenseManager(); };

			// The rest of the advanced tools menu is built only in diagnostics mode.
			if (RTContext.IsDiagMode == false)
				return;

			string item = "進階工具";
			// Enabled if the user may execute the feature registered by InitBuildInPermission, or
			// is a system admin.
			bool enable = Permission.UserAcl.Current[InitBuildInPermission.AdvToolSetCode].Executable ||
				DSAServices.IsSysAdmin;

			MotherForm.StartMenu[item].Enable = enable;

            MotherForm.StartMenu[item]["關於"].Click += delegate { SystemForm.PopupAbout(); };

            MotherForm.StartMenu[item]["管理加值模組"].Click += delegate
                {
                    // Most tool handlers catch exceptions and show them in an ErrorBox. The about
                    // and update-history handlers do not.
                    try
                    {
                        SystemForm.PopupModuleManager();
                    }
                    catch (Exception ex)
                    {
                        ErrorBox.Show(ex.Message, ex);
                    }
                };

            MotherForm.StartMenu[item]["UDT 安裝工具"].Click += delegate
                {
                    try
                    {
                        new FISCA.Internal.UDTInstaller().ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        ErrorBox.Show(ex.Message, ex);
                    }
                };

            MotherForm.StartMenu[item]["UDS 安裝工具"].Click += delegate
                {
                    try
                    {
                        new FISCA.Internal.UDSInstaller().ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        ErrorBox.Show(ex.Message, ex);
                    }
                };

			MotherForm.StartMenu[item]["更新歷程"].Click += delegate
				{
					SystemForm.PopupUpdateHistory();
				};

            MotherForm.StartMenu[item]["診斷視窗"].Click += delegate
                {
                    try
                    {
                        SystemForm.PopupConsole();
                    }
                    catch (Exception ex)
                    {
                        ErrorBox.Show(ex.Message, ex);
                    }
                };

            MotherForm.StartMenu[item]["網路監視器"].Click += delegate
                {
                    try
                    {
                        SystemForm.PopupServiceTracer();
                    }
                    catch (Exception ex)
                    {
                        ErrorBox.Show(ex.Message, ex);
                    }
                };


            MotherForm.StartMenu[item]["權限代碼診斷器"].Click += delegate 
                {
                    try
                    {
                        SystemForm.PopupFeatureCodeViewer();
                    }
                    catch (Exception ex)
                    {
                        ErrorBox.Show(ex.Message, ex);
                    }
                };
		}
	}
}
