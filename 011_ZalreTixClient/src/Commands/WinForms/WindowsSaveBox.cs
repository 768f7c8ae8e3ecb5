/*
 * Asks the user for a save path in a Windows save dialog limited to one extension, with a
 * localized title. The chosen path is stored in FileName, and a status code is returned.
 */
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;

namespace ZalreTix.Client.Commands.WinForms
{
    class WindowsSaveBox : FileBox
    {
        public WindowsSaveBox(string defaultExt, string title)
            : base(defaultExt, title)
        {

        }

        public override int ShowDialog(object state)
        {
            FileDialog fd = new SaveFileDialog();
            fd.AddExtension = true;
            fd.DefaultExt = DefaultExt;
            fd.CheckPathExists = true;
            // The label from Filter is followed by the pattern, so with DefaultExt ".zip" the
            // filter reads "label(*.zip)|*.zip".
            fd.Filter = string.Format("{1}(*{0})|*{0}", DefaultExt, Filter);
            if (string.IsNullOrEmpty(Title))
                fd.Title = LocalizedString.Get("Title.Archive");
            else
                fd.Title = LocalizedString.Get(Title);
            // Returns 0 only on OK. Cancel or any other result returns 1 and leaves FileName as it
            // was.
            if (fd.ShowDialog() == DialogResult.OK)
            {
                this.FileName = fd.FileName;
                return 0;
            }
            return 1;
        }
    }
}
