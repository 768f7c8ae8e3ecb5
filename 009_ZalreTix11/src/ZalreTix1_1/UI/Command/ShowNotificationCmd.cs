/*
 * Asks the main window's service to show the notification configuration.
 */
namespace ZalreTix1_1.UI.Command
{
	internal class ShowNotificationCmd : SEUICommand
	{
		private readonly SEUIMain seMain;

		public ShowNotificationCmd(SEUIMain seMain)
		{
			this.seMain = seMain;
		}

		public override void Execute()
		{
			seMain.Service.ShowNotificationConfiguration();
		}
	}
}
