/*
 * Wraps a folder browser dialog: ShowDialog runs it and records the chosen path as info, and
 * Dispose releases the dialog.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Com.EltaNex.Applications.Configuration
{
    /// <summary>
    /// Asks the user for a folder; info is the folder chosen.
    /// </summary>
    public class FolderSelect : IDisposable
    {
        public DirectoryInfo info;

        private readonly FolderBrowserDialog dialog = new FolderBrowserDialog();

        public DialogResult ShowDialog()
        {
            DialogResult result = this.dialog.ShowDialog();
            // Any result but OK, such as Cancel, clears info to null, so a folder from an earlier
            // call never survives.
            this.info = result == DialogResult.OK ? new DirectoryInfo(this.dialog.SelectedPath) : null;
            return result;
        }

        public void Dispose()
        {
            this.dialog.Dispose();
        }
    }
}
