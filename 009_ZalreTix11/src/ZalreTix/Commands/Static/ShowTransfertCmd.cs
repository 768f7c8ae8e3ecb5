/*
 * Opens the transfer window through TransfertForm.Show, passing the file transfer and document
 * services of the current SESrv instance.
 */
using System.Windows.Forms;
using ZalreTix.Client.Commands;
using ZalreTix.Forms.Transfert;
using Com.EltaNex.Common.Localization;

namespace ZalreTix.Commands.Static
{
    /// <summary>Command to display the transfert window.</summary>
    internal class ShowTransfertCmd : ISECommand
    {
        public ShowTransfertCmd(SESrv sesrv)
        {
            // The constructor keeps the SESrv main form as it is at the moment the command is
            // built.
            parentForm = sesrv.ZalreTixForm;
        }

        public void Execute(object param)
        {
            TransfertForm.Show(SESrv.Instance.FileTransfertService, SESrv.Instance.DocumentService);
        }

        #region Fields (1)

        readonly Form parentForm;

        #endregion Fields
    }
}
