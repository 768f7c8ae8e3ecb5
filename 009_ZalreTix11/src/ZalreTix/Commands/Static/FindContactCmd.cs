/*
 * Opens the find-contact view in the viewer pane, passing false as its data, while the find-group
 * command passes true to its group search view.
 */
using ZalreTix.Client.Commands;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Explorer.ViewLoader;
using ZalreTix.Explorer.Views;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;

namespace ZalreTix.Commands.Static
{
    ///<summary>Command to load the Find Contact View in SEViewerPane.</summary>
    internal class FindContactCmd : ISECommand
    {
        public void Execute(object param)
        {
            Loader.LoadView(new SEViewProperty(typeof(SEFindPeerView), null, false, LocalizedString.Get("Menu.Find.User"),
                                               ImageHelper.GetBitmap("Menu.Find.User"), ViewType.FindUsersView));
        }
    }
}
