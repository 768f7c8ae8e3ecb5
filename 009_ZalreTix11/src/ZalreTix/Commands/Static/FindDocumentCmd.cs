/*
 * Opens the document search view in the viewer pane, passing the command parameter unchanged as
 * the view's data, with ForceReload set.
 */
using ZalreTix.Client.Commands;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Client.Windows;
using ZalreTix.Explorer.Grp;
using ZalreTix.Explorer.ViewLoader;
using ZalreTix.Explorer.Views;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;

namespace ZalreTix.Commands.Static
{
    ///<summary>Command to load the Find Document View in SEViewerPane.</summary>
    public class FindDocumentCmd : ISECommand
    {
        public void Execute(object param)
        {
            // FindDocumentResultCmd loads the same view type but wraps its parameter in a pair;
            // this command hands the view whatever the caller supplied.
            Loader.LoadView(new SEViewProperty(typeof(SEFindDocument), null, param, LocalizedString.Get("Menu.Find.File"),
                                              ImageHelper.GetBitmap("image.AdvancedSearch"), ViewType.FindFileView) { ForceReload = true });
        }
    }
}
