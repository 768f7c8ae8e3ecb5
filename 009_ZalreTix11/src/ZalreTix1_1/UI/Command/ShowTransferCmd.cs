/*
 * Asks the main window to show the transfers in progress.
 */
namespace ZalreTix1_1.UI.Command
{
	internal class ShowTransferCmd : SEUICommand
	{
		private readonly SEUIMain seMain;

		public ShowTransferCmd(SEUIMain seMain)
		{
			this.seMain = seMain;
		}

		public override void Execute()
		{
			seMain.ShowTranfertInProgress();
		}
	}
}
