/*
 * Shows the monitoring pane through SESrv.
 */
using ZalreTix1_1.ServerForms;

namespace ZalreTix1_1.UI.Command
{
	internal class ShowMonitoringCmd : SEUICommand
	{
		public override void Execute()
		{
			SESrv.ShowMonitoringPane();
		}
	}
}
