/*
 * Opens the conference view in the viewer pane with a localized title and menu image, handing it
 * the known peers list, which is fetched from PeerService on each run.
 */
using ZalreTix.Client.Commands;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Explorer.ViewLoader;
using ZalreTix.Explorer.Views;
using ZalreTix.Remote;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;

namespace ZalreTix.Commands.Static
{
    internal class ChatCmd : ISECommand
    {
        public void Execute(object param)
        {
            Loader.LoadView(new SEViewProperty(typeof(SEConferenceView), null, SESrv.Instance.PeerService.GetKnownPeers(),
                    LocalizedString.Get("Menu.Conference"), ImageHelper.GetBitmap("Menu.Conference"), ViewType.ConferenceView));
        }
    }
}
