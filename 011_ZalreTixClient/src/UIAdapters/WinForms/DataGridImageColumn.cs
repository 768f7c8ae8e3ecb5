/*
 * A DataGrid column style that shows an image instead of text. Each cell's value is read as an
 * image resource name, loaded as a bitmap and drawn over the cell background, horizontally centred
 * and top-aligned. Abort, Commit and Edit do nothing, so the column never enters edit mode and
 * always reports a successful commit.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.UI;
using SEInterfaces.MsgBox;

namespace ZalreTix.Client.UIAdapters.WinForms
{
    public class DataGridImageColumn : DataGridColumnStyle
    {
        protected override void Abort(int RowNum)
        {
        }

        protected override bool Commit
            (CurrencyManager DataSource, int RowNum)
        {
            return true;
        }

        protected override void Edit
            (CurrencyManager Source, int Rownum,
             Rectangle Bounds, bool readOnly, string InstantText,
             bool CellIsVisible)
        {
        }

        protected override int GetMinimumHeight()
        {
            // Rows are at least 16 pixels high, the same as the preferred height for any value.
            return 16;
        }

        protected override int GetPreferredHeight(Graphics g, object Value)
        {
            return 16;
        }

        protected override Size GetPreferredSize(Graphics g, object Value)
        {
            var Size = new Size(100, 60);
            return Size;
        }

        protected override void Paint(
            Graphics g, Rectangle Bounds, CurrencyManager Source,
            int RowNum)
        {
            var brush = new SolidBrush(Color.White);
            var iconId = (string)GetColumnValueAtRow(Source, RowNum);
            // An empty or invalid name returns before anything is painted, leaving the cell
            // untouched.
            if (!StringUtilities.IsValid(iconId)) return;
            var bitmap = ImageHelper.GetBitmap(iconId);

            g.FillRectangle(brush, Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);
            // The shift applies after the subtraction, so the offset is half the spare width: a
            // 100-pixel cell and a 16-pixel bitmap give X + 42.
            g.DrawImage(bitmap, (Bounds.X + (Bounds.Width - bitmap.Width >> 1)), Bounds.Y, bitmap.Width, bitmap.Height);
            
        }

        protected override void Paint(
            Graphics g, Rectangle Bounds, CurrencyManager Source,
            int RowNum, bool AlignToRight)
        {
            var brush = new SolidBrush(Color.White);
            var iconId = (string)GetColumnValueAtRow(Source, RowNum);
            if (!StringUtilities.IsValid(iconId)) return;
            var bitmap = ImageHelper.GetBitmap(iconId);

            g.FillRectangle(brush, Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);
            g.DrawImage(bitmap, (Bounds.X + (Bounds.Width - bitmap.Width >> 1)), Bounds.Y, bitmap.Width, bitmap.Height);

        }

        protected override void Paint(
            Graphics g, Rectangle Bounds, CurrencyManager Source,
            int RowNum, Brush BackBrush, Brush ForeBrush,
            bool AlignToRight)
        {
            try
            {
                var args = GetColumnValueAtRow(Source, RowNum);
                // Unlike the other overloads, this one checks that the value is a string before
                // casting it. It paints with the grid's background brush instead of white, and it
                // shows any error in a message box instead of letting the error escape painting.
                if (!(args is string) || !StringUtilities.IsValid((string)args)) return;
                var bitmap = ImageHelper.GetBitmap((string)args);

                g.FillRectangle(BackBrush, Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);
                g.DrawImage(bitmap, (Bounds.X + (Bounds.Width - bitmap.Width >> 1)), Bounds.Y, bitmap.Width, bitmap.Height);

            } catch(Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex);
            }

        }

       
    }
}
