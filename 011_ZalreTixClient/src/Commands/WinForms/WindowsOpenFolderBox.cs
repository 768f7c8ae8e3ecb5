/*
 * Folder-picker version built on FolderBrowserDialog. InitialDirectory becomes the preselected
 * path and Title becomes the description. On OK the chosen folder goes into FileName and the
 * method returns 0; otherwise it returns 1.
 */
using System.Windows.Forms;

namespace ZalreTix.Client.Commands.WinForms
{
internal class WindowsOpenFolderBox : SelectFileBox
{
#region Constructors

/// <summary>
/// defaultExt must still be non-empty for the base constructor, though this class never reads it.
/// </summary>
public WindowsOpenFolderBox(string defaultExt, string description)
    : base(defaultExt, description)
{
}

#endregion


#region FileBox Members

public override int ShowDialog(object state)
{
    using (var dialog = new FolderBrowserDialog())
    {
        if (!string.IsNullOrEmpty(InitialDirectory))
            dialog.SelectedPath = InitialDirectory;

        if (!string.IsNullOrEmpty(Title))
            dialog.Description = Title;

        if (dialog.ShowDialog() == DialogResult.OK)
        {
            // With Multiselect on, the single chosen folder is wrapped in a one-element array.
            if (Multiselect)
                this.fileNames = new[] { dialog.SelectedPath };

            this.FileName = dialog.SelectedPath;
            return 0; //OK
        }

        return 1;
    }
}

#endregion
}
}
