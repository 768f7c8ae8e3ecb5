/*
 * Opens the find-group view in the viewer pane, passing true as its data, with a localized title
 * and the group search menu image.
 */
using ZalreTix.Client.Commands;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Explorer.ViewLoader;
using ZalreTix.Explorer.Views;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;

namespace ZalreTix.Commands.Static
{
    ///<summary>Command to load the Find Group View in SEViewerPane.</summary>
    internal class FindWorkGroupCmd : ISECommand
    {
        public void Execute(object param)
        {
            Loader.LoadView(new SEViewProperty(typeof(SEFindGroupView), null, true, LocalizedString.Get("Menu.Find.Group"),
                                              ImageHelper.GetBitmap("Menu.Find.Group"), ViewType.FindUsersView));
        }
    }
}
