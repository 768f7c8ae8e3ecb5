/*
 * Opens the about view in the viewer pane with a localized title, using as its image the logo icon
 * at a requested 16x16 size, converted to a bitmap.
 */
using System.Drawing;
using ZalreTix.Client.Commands;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Explorer.ViewLoader;
using ZalreTix.Explorer.Views;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;

namespace ZalreTix.Commands.Static
{
    ///<summary>Command to load the about page in SEViewerPane.</summary>
    internal class ShowAboutCmd : ISECommand
    {
        public void Execute(object param)
        {
            Icon icon = new Icon(ImageHelper.GetIcon("image.LogoSE"), 16, 16);
            Loader.LoadView(new SEViewProperty(typeof(SEAboutView),null, null, LocalizedString.Get("Title.About"), icon.ToBitmap(), ViewType.AboutView));
        }
    }
}
