using ZalreTix.Client.Commands;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Explorer.Grp;
using ZalreTix.Explorer.ViewLoader;
using ZalreTix.Explorer.Views;
using Com.EltaNex.Common.Localization;

namespace ZalreTix.Commands.Static
{
    ///<summary>Command to load the Check Out Document View in SEViewerPane.</summary>
    public class FileCheckedOutCmd : ISECommand
    {
        public void Execute(object param)
        {
            // A node built with a null parent stands for no particular folder, so the view lists
            // checked-out files across all groups (the cast picks the parent constructor).
            NotSyncDocumentNode node = new NotSyncDocumentNode((ZalreTix.Client.PM.IPMObject)null);

            // Create view property
            SEViewProperty viewProperty = new SEViewProperty(typeof(SEFileCheckedOut), node, null, LocalizedString.Get("Menu.ChkOutFiles"), null, ViewType.CheckoutView);
            Loader.LoadView(viewProperty);
        }
    }
}
