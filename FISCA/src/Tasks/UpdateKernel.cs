/*
 * Checks for and applies updates to the core program from a URL. It skips the work when no URL is
 * given or when running under the Visual Studio hosting process. It records the kernel as a Module
 * in RTContext and, in diagnostics mode, takes the release channel from the arguments. With
 * auto-update on, a pending update is committed and the app exits. Otherwise an asynchronous
 * update starts and the queue waits on a progress screen.
 */
using System;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using FISCA.Deployment;

namespace FISCA.Tasks
{
    class UpdateKernel : FiscaTask
    {
        private string KernelUrl { get; set; }

        public UpdateKernel(String kernelUrl)
        {
            KernelUrl = kernelUrl;
        }

        public override void Execute()
        {
            if (string.IsNullOrWhiteSpace(KernelUrl))
                return;

            if (AppDomain.CurrentDomain.FriendlyName.IndexOf("vshost.exe") >= 0)
                return;
                        
            string baseFolder = AppDomain.CurrentDomain.BaseDirectory;
            Module kmodule = new Module(KernelUrl);
            RTContext.Kernel = kmodule;//kernel
            kmodule.IsAutoUpdate = true;
            kmodule.IsAddition = false;
            kmodule.InstallFolder = baseFolder;
			kmodule.VersionOption = VersionOption.Stable;

			if (RTContext.IsDiagMode)
			{
				// ALPHA, BETA or STABLE, in any case, sets the channel. Any other value gives null, which keeps
				// Stable and turns auto-update off.
				var option = GetVersionOption();

				if (option.HasValue)
					kmodule.VersionOption = option.Value;
				else
					kmodule.VersionOption = VersionOption.Stable;

				kmodule.IsAutoUpdate = option.HasValue;
			}
				
			if (kmodule.IsAutoUpdate)
                CheckUpdate(baseFolder, kmodule);
        }

        private void CheckUpdate(String baseFolder, Module kmodule)
        {
            // A previously downloaded update is committed here. Success false keeps the queue from
            // moving on while the application exits.
            if (kmodule.IsCommitUpdatePadding)
            {
                kmodule.CommitUpdate(true);
                Success = false;
                Application.Exit();
                return;
            }

            UpdateRequest ureq = new UpdateRequest(KernelUrl, baseFolder, kmodule.VersionOption);            
            ureq.WaitRelease = Assembly.GetExecutingAssembly().Location;
			ureq.StartProcess = Application.ExecutablePath;
            kmodule.IsDownloading = true;
            UpdateManager.UpdateAsync(ureq);

            // Success false holds the queue. It resumes only when the wait screen closes without
            // needing a restart.
            Success = false;

            Internal.WaitKernelUpdating waitscreen = new Internal.WaitKernelUpdating(ureq);
            waitscreen.FormClosed += delegate(Object sender, FormClosedEventArgs e)
            {
                if (waitscreen.RestartRequired == false)
                    Success = true;
            };

            waitscreen.UpdateComplete += delegate(Object sender, EventArgs e)
            {
                kmodule.IsDownloading = false;
            };

            waitscreen.Show();
        }

		private static VersionOption? GetVersionOption()
		{
			// Starts as Stable, which is returned unchanged outside diagnostics mode.
			VersionOption? option = VersionOption.Stable;

			if (RTContext.IsDiagMode)
			{
				// ToUpper makes the match case-insensitive; for example, "beta" selects Beta.
				string release = RTContext.DiagArgs.GetString("FISCAKernelRelease", "").ToUpper();

				switch (release)
				{
					case "ALPHA":
						option = VersionOption.Alpha;
						break;
					case "BETA":
						option = VersionOption.Beta;
						break;
					case "STABLE":
						option = VersionOption.Stable;
						break;
					default:
						option = null;
						break;
				}
			}

			return option;
		}
    }
}
