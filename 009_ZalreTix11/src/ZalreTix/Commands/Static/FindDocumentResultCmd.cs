/*
 * Opens the document search view with a search already filled in: the parameter, taken as the
 * search text, is paired with true and passed as view data, with ForceReload set.
 */
using ZalreTix.Client.Commands;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Client.Windows;
using ZalreTix.Explorer.Grp;
using ZalreTix.Explorer.ViewLoader;
using ZalreTix.Explorer.Views;
using ZalreTix.Remote;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;

namespace ZalreTix.Commands.Static
{
    ///<summary>Command to load the Find Document View in SEViewerPane.</summary>
    public class FindDocumentResultCmd : ISECommand
    {
        public void Execute(object param)
        {
            // A parameter that is not a string becomes null through the as cast, so the pair then
            // holds null text and true.
            ZalreTixPair<string, bool> searchCriteria = new ZalreTixPair<string, bool>(param as string, true);

            Loader.LoadView(new SEViewProperty(typeof(SEFindDocument), null, searchCriteria, LocalizedString.Get("Menu.Find.File"),
                                              ImageHelper.GetBitmap("image.AdvancedSearch"), ViewType.FindFileView) { ForceReload = true });
        }
    }
}
