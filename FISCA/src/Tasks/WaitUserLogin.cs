/*
 * Shows a login screen and holds the task queue until sign-in. The screen comes from a discovered
 * ILoginScreenFactory, or else the built-in form. Success stays false while the screen is open.
 * Closing it shows the init message form and resumes the queue, or exits the application if no one
 * is signed in.
 */
using System.Windows.Forms;
using FISCA.Authentication;

namespace FISCA.Tasks
{
	class WaitUserLogin : FiscaTask
	{
		private AppInfo Info { get; set; }

		public WaitUserLogin(AppInfo info)
		{
			Info = info;
		}

		public override void Execute()
		{
			ILoginScreenFactory factory = CustomizationService.Discover<ILoginScreenFactory>();

			Form screen = null;

			if (factory == null)
			{
				screen = NewLoginForm();
			}
			else
			{
				screen = factory.Create();
			}

			screen.FormClosed += new FormClosedEventHandler(
				(sender,e)=> {
					if (DSAServices.IsLogined)
					{
						ApplicationStarter.ShowInitMessageForm();
						// Setting Success true signals this task's event, which releases the
						// manager's waiting worker to run the next task.
						Success = true;
					}
					else
					{
						Application.Exit();
					}
				});

			if (DSAServices.IsLogined)
			{
				ApplicationStarter.ShowInitMessageForm();
				Success = true;
			}
			else
			{
				screen.Show();
				screen.Activate();
				Application.DoEvents();
				Success = false;
			}
		}

		private Internal.LoginForm NewLoginForm()
		{
			Internal.LoginForm form = new Internal.LoginForm();
			form.Icon = Info.Icon;

			if (Info.LoginFormLogo != null)
				form.SetPicture(Info.LoginFormLogo);

			return form;
		}
	}
}
