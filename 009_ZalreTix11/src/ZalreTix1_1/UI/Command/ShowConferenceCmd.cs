/*
 * Opens the conference view in the main window and passes it the peers that the peer service
 * currently knows.
 */
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.UI.NextUI;
using ZalreTix1_1.UI.Views;
using ZalreTix1_1.Explorer;

namespace ZalreTix1_1.UI.Command
{
	internal class ShowConferenceCmd : SEUICommand
	{
		private readonly SEUIMain seMain;

		public ShowConferenceCmd(SEUIMain seMain)
		{
			this.seMain = seMain;
		}

		public override void Execute()
		{
			// The known peers are read once, here, and handed to the view as its data.
			UIViewProperty uiViewProp = new UIViewProperty(typeof(SEConferenceView),
																null,
																ExplorerManager.PeerService.GetKnownPeers(),
																LocalizedString.Get("Menu.Conference"),
																Com.EltaNex.UI.ImageHelper.GetBitmap("Menu.Conference"),
																ViewNames.CONFERENCE_VIEW);
			seMain.LoadView(uiViewProp);
		}
	}
}
