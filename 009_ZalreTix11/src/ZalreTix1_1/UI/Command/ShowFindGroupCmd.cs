/*
 * Opens the group search view in the main window with a localized title and icon.
 */
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.UI.NextUI;
using ZalreTix1_1.UI.Views;

namespace ZalreTix1_1.UI.Command
{
	internal class ShowFindGroupCmd : SEUICommand
	{
		private readonly SEUIMain seMain;
		public ShowFindGroupCmd(SEUIMain seMain)
		{
			this.seMain = seMain;
		}
		public override void Execute()
		{
			// The third argument is passed to the view as true; it is the data slot that other
			// commands fill with null or a peer list.
			UIViewProperty uiViewProp = new UIViewProperty(
				typeof(SEFindView),
				null,
				true,
				LocalizedString.Get("Menu.Find.Group"),
				Com.EltaNex.UI.ImageHelper.GetBitmap("Menu.Find.Group"),
				ViewNames.FIND_VIEW);
			seMain.LoadView(uiViewProp);
		}
	}
}
