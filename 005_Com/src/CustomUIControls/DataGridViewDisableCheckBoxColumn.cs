using System.Drawing;
using System.Windows.Forms;

namespace Com.EltaNex.Applications.Permissions
{
    /// <summary>
    /// A check box column whose cells can be disabled (greyed, not editable).
    /// </summary>
    public class DataGridViewDisableCheckBoxColumn : DataGridViewCheckBoxColumn
    {
        public DataGridViewDisableCheckBoxColumn()
        {
            this.CellTemplate = new DataGridViewDisableCheckBoxCell();
        }
    }

    public class DataGridViewDisableCheckBoxCell : DataGridViewCheckBoxCell
    {
        private bool enabled = true;

        public bool Enabled
        {
            get { return this.enabled; }
            // Disabling also makes the cell read-only so that it cannot be toggled. Setting
            // ReadOnly on its own leaves the cell drawn as enabled.
            set { this.enabled = value; this.ReadOnly = !value; }
        }

        public override object Clone()
        {
            DataGridViewDisableCheckBoxCell cell = (DataGridViewDisableCheckBoxCell)base.Clone();
            // The grid clones the template cell for each new row, and the base Clone does not copy
            // fields of a derived cell.
            cell.enabled = this.enabled;
            return cell;
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates elementState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            if (this.enabled)
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
                return;
            }
            // disabled: the background and an inactive check box
            using (SolidBrush back = new SolidBrush(cellStyle.BackColor))
                graphics.FillRectangle(back, cellBounds);
            this.PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            Size size = CheckBoxRenderer.GetGlyphSize(graphics, System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedDisabled);
            // This centres the glyph. A 13-pixel glyph in a 60-pixel-wide cell starts 23 pixels
            // in.
            Point at = new Point(cellBounds.X + (cellBounds.Width - size.Width) / 2, cellBounds.Y + (cellBounds.Height - size.Height) / 2);
            // A null, DBNull or other non-bool value is drawn unchecked.
            bool isChecked = value is bool && (bool)value;
            CheckBoxRenderer.DrawCheckBox(graphics, at, isChecked
                ? System.Windows.Forms.VisualStyles.CheckBoxState.CheckedDisabled
                : System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedDisabled);
        }
    }
}
