/*
 * Configures a dialog through text and key properties and write-only icon and buttons, and exposes
 * its Form.
 */
using System.Windows.Forms;

namespace SEInterfaces
{
    public interface IDialogBoxForm
    {
        string Message { get; set; }
        MessageBoxIcon MessageIcon { set; }
        MessageBoxButtons MessageButtons { set; }
        bool DisplayAskLater { get; set; }
        string Key { get; set; }
        Form Form {get;}
    }
}
