/*
 * A DataGrid text column that stores an optional width percentage and overrides Edit with an empty
 * body, so its cells are never edited in place.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZalreTix.Client.UIAdapters.WinForms
{
    public class DataGridTextColumn : DataGridTextBoxColumn
    {
        private short m_percentage = -1;

        public short WidthPercentage
        {
            get { return m_percentage; }
            set
            {
                // Values outside 0 to 100 are stored as -1, so 150 reads back as -1.
                if (value >= 0 && value <= 100)
                    m_percentage = value;
                else
                    m_percentage = -1; //-1 equals 'no width percentage'.
            }
        }

        protected override void Edit(System.Windows.Forms.CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
        {
        }

    }
}
