/*
 * Opens the group creation panel in the viewer pane with no node and no data, setting ForceReload
 * on the view property before handing it to the loader.
 */
using ZalreTix.Client.Commands;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Explorer.ViewLoader;
using ZalreTix.Explorer.Views;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;

namespace ZalreTix.Commands.Static
{
    ///<summary>Command to load the Create Group View in SEViewerPane.</summary>
    internal class CreateWorkGroupCmd : ISECommand
    {
        public void Execute(object param)
        {
            SEViewProperty viewProperty = new SEViewProperty(typeof(SEGroupPanelView), null, null, LocalizedString.Get("Title.CreateGroup"), ImageHelper.GetBitmap("image.Groups"), ViewType.ZalreTixWorkGroupView);
            viewProperty.ForceReload = true;
            Loader.LoadView(viewProperty);
        }
    }
}
