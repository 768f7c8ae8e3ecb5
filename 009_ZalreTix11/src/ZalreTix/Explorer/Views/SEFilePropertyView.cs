using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters.WinForms;

namespace ZalreTix.Explorer.Views
{
    /// <summary>
    /// A document's properties as its panel (011's DocumentPanelInfo, PMDocument.PanelInfo) gives
    /// them: name, state, check-outs, location, comment, validated release, size, versions and the
    /// space its releases take.
    /// </summary>
    public class SEFilePropertyView : SEItemView
    {
        private readonly TableLayoutPanel table = new TableLayoutPanel();

        public SEFilePropertyView()
        {
            table.Dock = DockStyle.Fill;
            table.ColumnCount = 2;
            table.AutoScroll = true;
            Controls.Add(table);
        }

        public override void UpdateView(bool force)
        {
            // The node must be a PMDocument, or this cast throws InvalidCastException.
            PMDocument document = (PMDocument)Properties.PMObject;
            DocumentPanelInfo info = document.PanelInfo;
            table.Controls.Clear();
            Row("Label.FileName", document.Name);
            Row("Label.State", info.FileState);
            Row("Label.ChkOutBy", info.CheckOutText);
            Row("Label.Location", info.RealPath);
            Row("Label.File.Comment", info.Comment);
            Row("Label.File.Validated", info.OriginalRelease);
            Row("Label.Size", info.DocumentSize);
            Row("Label.NbVersion", info.NumberOfVersions);
            // This last row has no label. Both sizes are formatted before being filled into the
            // localized text.
            Row(null, LocalizedString.Get("Label.SumDeltaSize", FileHelper.GetSizeUFDisplay(info.DeltaSizeOnDisk), FileHelper.GetSizeUFDisplay(info.SpaceGain)));
        }

        private void Row(string label, string value)
        {
            // A null label still adds an empty cell, so each value stays in the second column.
            table.Controls.Add(new Label { Text = label == null ? string.Empty : LocalizedString.Get(label), AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
            // A null value shows as an empty cell.
            table.Controls.Add(new Label { Text = value ?? string.Empty, AutoSize = true });
        }
    }
}
