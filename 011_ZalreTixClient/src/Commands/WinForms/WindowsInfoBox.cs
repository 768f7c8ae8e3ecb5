/*
 * Shows an InfoBox as a modal InfoBoxForm with a localized title and message, the icon and the
 * buttons, and returns the value the form reports. The form is built and shown on the UI thread:
 * through the prompt factory's container when that container needs invoking, else through the
 * Control given as state, else directly.
 */
using System.Collections.Generic;
using ZalreTix.Client.Windows;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using ZalreTix.Client.PM;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Client.Commands.WinForms
{
    public class WindowsInfoBox : InfoBox
    {
        public WindowsInfoBox(IList<UIButton> buttons, string message, string title, MessageBoxIcon icon)
            : base(buttons, message, title, icon)
        {

        }

        public override int ShowDialog(object state)
        {
            InfoBoxForm ibf = null;

            // Only a Control state is used as the owner; any other state leaves the dialog without
            // one.
            Control ctr = null;
            if (state != null && state is Control)
                ctr = (Control)state;

            MethodInvoker doEvents = delegate
            {
                ibf = new InfoBoxForm()
                {
                    Text = LocalizedString.Get(this.Title),
                    MessageIcon = this.Icon,
                    Message = LocalizedString.Get(this.Message)
                };

                ibf.SetButtons(this.Buttons);
                    ibf.ShowDialog(ctr);
            };

            // Invoke waits until the delegate has run, so ibf is already set when the return value
            // is read below.
            if (PMZalreTix.Root != null && PMZalreTix.Root.PromptFactory != null && PMZalreTix.Root.PromptFactory.Container != null && PMZalreTix.Root.PromptFactory.Container.InvokeRequired)
                PMZalreTix.Root.PromptFactory.Container.Invoke(doEvents);
            else
                if (ctr != null && ctr.InvokeRequired)
                    ctr.Invoke(doEvents);
                else
                    doEvents();

            if (ibf != null)
                return ibf.ReturnValue;
            return 0;
        }
    }
}
