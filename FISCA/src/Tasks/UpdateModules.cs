/*
 * Updates every add-on module before it loads. It commits pending updates, checks each module's
 * local files and starts all updates asynchronously. It then holds the task queue until the
 * progress window closes. At that point, pending updates are committed again and the queue resumes
 * with Success true.
 */
using System.Windows.Forms;
using FISCA.Deployment;
using FISCA.Authentication;

namespace FISCA.Tasks
{
	class UpdateModules : FiscaTask
	{        
		private AppInfo Info { get; set; }

		public UpdateModules(AppInfo info)
		{
			Info = info;
		}

		public override void Execute()
		{
			ApplicationStarter.SetInitStepDescription("更新加值模組...");            

            CommitAllModuleUpdatePadding();

            foreach (Module mod in RTContext.Modules)
                mod.IsLocalFileConsistency();
                        
            RTContext.Modules.UdpateAllAsync();                                 

            WaitModulesUpdateComplete();
		}

		private void WaitModulesUpdateComplete()
		{
			Success = false;

			Internal.UpdatingListForm progress = new Internal.UpdatingListForm();
			// Without a control box, the window shows no title-bar close button while updates run.
			progress.ControlBox = false;

			progress.FormClosed += delegate(object sender, FormClosedEventArgs e)
			{
				// Updates downloaded during the wait are committed before the queue moves on to
				// loading.
				CommitAllModuleUpdatePadding();
				Success = true;
			};

			progress.Show();
		}

        private static void CommitAllModuleUpdatePadding()
        {
            foreach (Module mod in RTContext.Modules)
            {
				ApplicationStarter.SetInitMessage(mod.InstallFolder);
                mod.CommitUpdate();            
            }

			// Clears the last folder name from the init message once every module has been
			// processed.
			ApplicationStarter.SetInitMessage("");
        }
	}
}
