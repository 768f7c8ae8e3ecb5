/*
 * Asks the main window's service to show the configuration.
 */
namespace ZalreTix1_1.UI.Command
{
	internal class ShowConfigurationCmd : SEUICommand
	{
		private readonly SEUIMain seMain;
		public ShowConfigurationCmd(SEUIMain seMain)
		{
			this.seMain = seMain;
		}

		public override void Execute()
		{
			seMain.Service.ShowConfiguration();
		}
	}
}
