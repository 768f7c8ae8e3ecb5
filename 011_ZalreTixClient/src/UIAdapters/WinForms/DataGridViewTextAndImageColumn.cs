using System.Drawing;
using System.Windows.Forms;

namespace ZalreTix.Client.UIAdapters.WinForms
{
    /// <summary>
    /// A text column whose cells draw an image before their text (the users list: state icon and name).
    /// </summary>
    public class DataGridViewTextAndImageColumn : DataGridViewTextBoxColumn
    {
        public DataGridViewTextAndImageColumn()
        {
            CellTemplate = new DataGridViewTextAndImageCell();
        }

        /// <summary>The image of the cells that have none of their own.</summary>
        public Image Image { get; set; }
    }

    /// <summary>A text cell drawing its image (or its column's) at its left, the text after it.</summary>
    public class DataGridViewTextAndImageCell : DataGridViewTextBoxCell
    {
        private Image image;

        public Image Image
        {
            get
            {
                var column = OwningColumn as DataGridViewTextAndImageColumn;
                return image ?? (column == null ? null : column.Image);
            }
            set { image = value; }
        }

        /// <summary>Draws the image before the text (else the cell draws as a plain text cell).</summary>
        public bool UseNewDraw { get; set; }

        public override object Clone()
        {
            var cell = (DataGridViewTextAndImageCell)base.Clone();
            cell.image = image;
            cell.UseNewDraw = UseNewDraw;
            return cell;
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            Image shown = UseNewDraw ? Image : null;
            if (shown != null)
                cellStyle.Padding = new Padding(shown.Width + 4, cellStyle.Padding.Top, cellStyle.Padding.Right, cellStyle.Padding.Bottom);
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
            if (shown != null)
                graphics.DrawImage(shown, cellBounds.Left + 2, cellBounds.Top + (cellBounds.Height - shown.Height) / 2, shown.Width, shown.Height);
        }
    }
}
