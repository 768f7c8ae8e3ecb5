using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using SEInterfaces.Remotable;

namespace ZalreTixWinExplorer.Helper.Forms
{
    /// <summary>
    /// Shows a document's properties (name, version, size, dates, path), one per line.
    /// </summary>
    public class DocumentProperties : Form
    {
        private readonly ListView lvProperties = new ListView();

        public DocumentProperties()
        {
            lvProperties.Dock = DockStyle.Fill;
            lvProperties.View = System.Windows.Forms.View.Details;
            lvProperties.Columns.Add(LocalizedString.Get("Column.Name"), 150);
            // The value column has no header; only the first column gets the localized name label.
            lvProperties.Columns.Add(string.Empty, 300);
            this.Controls.Add(lvProperties);
            this.Size = new System.Drawing.Size(480, 260);
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        public void UpdateData(IRemoteDocument document)
        {
            this.Text = document.Name;
            // Cleared first, so a second UpdateData replaces the rows instead of adding to them.
            lvProperties.Items.Clear();
            Add("Column.Name", document.Name);
            Add("Column.Version", document.Version);
            // The size is shown as the text SizeStrFromLength makes of the byte length, not as a
            // raw number.
            Add("Column.Size", SEDocument.SizeStrFromLength(document.Size));
            // ToLocalTime treats a date of Unspecified kind as UTC and leaves a Local one
            // unchanged.
            Add("Column.CreationDate", document.DateCreate.ToLocalTime());
            Add("Column.Date", document.DateUpdate.ToLocalTime());
            Add("Column.Path", document.SEFullPath);
        }

        private void Add(string key, object value)
        {
            // Convert.ToString turns a null value into an empty string, so a missing field gives
            // an empty cell.
            lvProperties.Items.Add(new ListViewItem(new string[] { LocalizedString.Get(key), System.Convert.ToString(value) }));
        }
    }
}
