/*
 * Asks the main window's service to show the notification logs.
 */
namespace ZalreTix1_1.UI.Command
{
	internal class ShowNotifLogCmd : SEUICommand
	{
		private readonly SEUIMain seMain;

		public ShowNotifLogCmd(SEUIMain seMain)
		{
			this.seMain = seMain;
		}

		public override void Execute()
		{
			seMain.Service.ShowNotifLogs();
		}
	}
}
