/*
 * Startup step whose empty Execute leaves Success true, so the queue advances at once.
 */
namespace FISCA.Tasks
{
	class InitChromeEmbed : FiscaTask
	{
		public InitChromeEmbed()
		{
		}

		public override void Execute()
		{			
		}
	}
}
