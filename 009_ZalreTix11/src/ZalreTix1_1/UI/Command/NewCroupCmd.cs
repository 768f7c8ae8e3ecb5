/*
 * Menu command that opens the group panel view titled for creating a group.
 */
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.UI;
using ZalreTix1_1.UI.Views;

namespace ZalreTix1_1.UI.Command
{
    class NewCroupCmd : SEUICommand
    {
        private readonly SEUIMain seMain;

        public NewCroupCmd(SEUIMain seMain)
        {
            this.seMain = seMain;
        }

        public override void Execute()
        {
            // Both data arguments are null, and the view is loaded under ViewNames.GROUP_VIEW.
            UIViewProperty vp = new UIViewProperty(typeof(SEGroupPanelView),
                null,
               null,
                LocalizedString.Get("Title.CreateGroup"),
                ImageHelper.GetBitmap("image.Groups"), ViewNames.GROUP_VIEW);

            seMain.LoadView(vp);
        }
    }
}
