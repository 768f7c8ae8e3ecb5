/*
 * Wraps a RenameForm as a RenameBox. The form is built once in the constructor from the base path,
 * folder and document flag, and Text and Message pass straight through to it. ShowDialog copies
 * the chosen file name back on OK.
 */
using ZalreTix.Client.Windows;
using ZalreTix.Client.Commands;
using System.Windows.Forms;
using ZalreTix.Client.PM;

namespace ZalreTix.Client.Commands.WinForms
{
    /// <summary>
    /// Rename box
    /// </summary>
    public class WindowsRenameBox : RenameBox
    {
        readonly RenameForm rf;

        public WindowsRenameBox(string fullPath, Remote.Dto.XFolder destinationFolder, bool isDocument)
            : base(fullPath,destinationFolder,isDocument)
        {
            this.rf = new RenameForm(this.FullPath, this.DestinationFolder, this.IsDocument);
        }

        #region RenameBox Members

        public override string Text
        {
            get
            {
                return this.rf.Text;
            }
            set
            {
                this.rf.Text = value;
            }
        }

        public override string Message
        {
            get
            {
                return this.rf.Message;
            }
            set
            {
                this.rf.Message = value;
            }
        }

        #endregion

        #region CustomizableMessageBox Members

        public override int ShowDialog(object state)
        {
            // Starts as Cancel, so any result other than OK returns 1 and leaves FileName
            // unchanged.
            DialogResult dialogRes = DialogResult.Cancel;
            Control ctrl = PMZalreTix.Root.PromptFactory.Container;
            // Only the invoked path passes the container as owner; on the UI thread the form is
            // shown without one.
            if (ctrl != null && ctrl.InvokeRequired)
                ctrl.Invoke((MethodInvoker)delegate { dialogRes = this.rf.ShowDialog(ctrl); });
            else
                dialogRes = this.rf.ShowDialog(); 

            if (dialogRes == DialogResult.OK)
            {
                this.FileName = this.rf.FileName;
                return 0;
            }
            return 1;
        }

        #endregion
    }
}
