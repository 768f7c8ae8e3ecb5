/*
 * WinForms open-file version that copies the base settings into an OpenFileDialog and shows it
 * modally. On OK it stores the chosen path, plus every chosen path when Multiselect is on, and
 * returns 0; otherwise it returns 1.
 */
using System.Windows.Forms;

namespace ZalreTix.Client.Commands.WinForms
{
internal class WindowsOpenFileBox : SelectFileBox
{
#region Constructors

public WindowsOpenFileBox(string defaultExt, string title)
    : base(defaultExt, title)
{
}

#endregion

#region FileBox Members

public override int ShowDialog(object state)
{
    using (var dialog = new OpenFileDialog())
    {
        dialog.AddExtension = true;
        dialog.DefaultExt = DefaultExt;
        dialog.CheckPathExists = true;
        dialog.RestoreDirectory = true;
        dialog.Multiselect = this.Multiselect;
        if (!string.IsNullOrEmpty(InitialDirectory))
            dialog.InitialDirectory = InitialDirectory;

        // Builds one filter entry with Filter as its label. DefaultExt ".txt" and Filter "Text"
        // give "Text(*.txt)|*.txt"; an empty Filter gives "(*.txt)|*.txt".
        dialog.Filter = string.Format("{1}(*{0})|*{0}",
                                      DefaultExt,
                                      Filter);

        if (!string.IsNullOrEmpty(Title))
            dialog.Title = Title;

        if (dialog.ShowDialog() == DialogResult.OK)
        {
            // fileNames is written only when Multiselect is on, but FileName is always set, to the
            // first selected file.
            if (Multiselect)
                this.fileNames = dialog.FileNames;

            this.FileName = dialog.FileName;
            return 0; //OK
        }

        return 1;
    }
}

#endregion
}
}
