/*
 * Shows the list of documents that are not in sync by loading a view for a fresh
 * NotSyncDocumentNode into the main window.
 */
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.UI.NextUI;
using ZalreTix1_1.Explorer;
using ZalreTix1_1.Explorer.Nodes.Grp;
using ZalreTix1_1.UI.Views;

namespace ZalreTix1_1.UI.Command
{
	internal class ShowCheckOutFilesCmd : SEUICommand
	{
		private readonly SEUIMain seMain;
		public ShowCheckOutFilesCmd(SEUIMain seMain)
		{
			this.seMain = seMain;
		}
		public override void Execute()
		{
			NotSyncDocumentNode node = new NotSyncDocumentNode();
			// The new node is attached under the working groups root before the view receives it,
			// so the view sees it inside that tree.
			node.Parent = ExplorerManager.WorkingGroups;
			UIViewProperty uiViewProp = new UIViewProperty(typeof(SENotSyncDocumentView),
				node, null,
				LocalizedString.Get("Menu.ChkOutFiles"),
                Com.EltaNex.UI.ImageHelper.GetBitmap("image.Box4"),
                ViewNames.FILE_CHECKED_OUT);
			seMain.LoadView(uiViewProp);
		}
	}
}
