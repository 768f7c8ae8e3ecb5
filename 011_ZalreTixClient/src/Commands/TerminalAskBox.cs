/*
 * Console form of the ask box: it prints the localized message and returns 0 at once, without
 * reading input or consulting the config manager it receives.
 */
using System;
using ZalreTix.Remote.Server;
namespace ZalreTix.Client.Commands
{
    class TerminalAskBox : AskBox
    {
        public TerminalAskBox(string key, string title, string message, IXAppConfigManager appConfigManager)
            : base(key, title, message) { }
        public override int ShowDialog(object state)
        {
            Console.WriteLine(Com.EltaNex.Common.Localization.LocalizedString.Get(this.Message));
            return 0;
        }
    }
}
