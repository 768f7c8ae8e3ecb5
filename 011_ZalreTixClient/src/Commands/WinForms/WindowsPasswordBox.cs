/*
 * Asks for a password in a PasswordDialogBox and copies the typed text back into Password,
 * returning 0 when it is accepted and 1 otherwise.
 */
using Com.EltaNex.Common.UI;
using System.Windows.Forms;
using ZalreTix.Client.Windows;

namespace ZalreTix.Client.Commands.WinForms
{
    /// <summary>
    /// Windows Password Box
    /// </summary>
    class WindowsPasswordBox : PasswordBox
    {
        public override int ShowDialog(object state)
        {
            PasswordDialogBox pdb = new PasswordDialogBox();
            pdb.Message = this.Message;
            pdb.HashedPassword = this.Password;
            // A non-empty stored hash turns on verification; with an empty or null Password, any
            // text the user confirms with OK is accepted.
            pdb.VerifyPassword = !string.IsNullOrEmpty(pdb.HashedPassword);

            if (pdb.ShowDialog(state as Control) == DialogResult.OK)
            {
                if (pdb.PasswordFound)
                {
                    this.Password = pdb.getPass();
                    return 0;
                }
                else
                    if (!pdb.VerifyPassword)
                    {
                        this.Password = pdb.getPass();
                        return 0;
                    }
            }
            return 1;
        }

        /// <summary>
        /// Asks for a new password without checking it against a stored value; Password is
        /// overwritten only when the user confirms.
        /// </summary>
        public override int ShowNewPasswordDialog(object state)
        {
            PasswordDialogBox pdb = new PasswordDialogBox();
            pdb.Message = this.Message;
            pdb.VerifyPassword = false;

            if (pdb.ShowDialog(state as Control) == DialogResult.OK)
            {
                this.Password = pdb.getPass();
                return 0;
            }
            return 1;
        }
    }
}
