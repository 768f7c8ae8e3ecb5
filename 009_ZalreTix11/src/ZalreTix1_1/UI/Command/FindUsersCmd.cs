/*
 * Menu command opening the shared find view for users through SEUIMain.
 */
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.UI.NextUI;
using ZalreTix1_1.UI.Views;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;

namespace ZalreTix1_1.UI.Command
{
    class FindUsersCmd : SEUICommand
    {
        private readonly SEUIMain seMain;

        public FindUsersCmd(SEUIMain seMain)
        {
            this.seMain = seMain;
        }

        public override void Execute()
        {
            // Same view and view name as FindGroupsCmd, differing only in the false flag, title
            // and icon.
            UIViewProperty vp = new UIViewProperty(typeof(SEFindView), null, false, LocalizedString.Get("Menu.Find.User"), ImageHelper.GetBitmap("Menu.Find.User"), ViewNames.FIND_VIEW);

            seMain.LoadView(vp);
        }
    }
}
