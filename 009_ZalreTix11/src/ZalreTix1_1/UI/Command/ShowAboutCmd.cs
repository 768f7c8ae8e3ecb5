/*
 * Loads the about view through the explorer manager, with a localized title, the logo icon as a
 * bitmap and the about view name.
 */
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.UI.NextUI;
using ZalreTix1_1.Explorer;
using ZalreTix1_1.UI.Views;

namespace ZalreTix1_1.UI.Command
{
	internal class ShowAboutCmd : SEUICommand
	{
		private readonly ExplorerManager m_explorerManager;
		public ShowAboutCmd(ExplorerManager explorerManager)
		{
			m_explorerManager = explorerManager;
		}
		public override void Execute()
		{
			// The node and data slots are both null because the about view is built from its type
			// alone.
			m_explorerManager.LoadView(new UIViewProperty(
				typeof(SEAboutView),
				null,
				null, LocalizedString.Get("Title.About"),
                Com.EltaNex.UI.ImageHelper.GetIcon("image.LogoSE").ToBitmap(),
				ViewNames.ABOUT_VIEW));
		}
	}
}
