/*
 * Menu command opening the shared find view for groups through SEUIMain.
 */
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.UI.NextUI;
using ZalreTix1_1.UI.Views;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;

namespace ZalreTix1_1.UI.Command
{
    class FindGroupsCmd : SEUICommand
    {
        private readonly SEUIMain seMain;

        public FindGroupsCmd(SEUIMain seMain)
        {
            this.seMain = seMain;
        }

        public override void Execute()
        {
            // Passes true as the third argument, where FindUsersCmd passes false; both share
            // ViewNames.FIND_VIEW.
            UIViewProperty vp = new UIViewProperty(typeof(SEFindView), null, true, LocalizedString.Get("Menu.Find.Group"), ImageHelper.GetBitmap("Menu.Find.Group"), ViewNames.FIND_VIEW);

            seMain.LoadView(vp);
        }
    }
}
