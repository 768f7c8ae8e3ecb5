/*
 * Holds one column's display settings (text alignment, default left, and width, default 60),
 * stored exactly as set with no range checks.
 */
using System.Windows.Forms;

namespace Com.EltaNex.Common.UI.NextUI
{
    public class UIColumnProperty
    {
        public HorizontalAlignment TextAlign
        {
            get { return textAlign; }
            set { textAlign = value; }
        }

        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        private HorizontalAlignment textAlign = HorizontalAlignment.Left;
        private int width = 60;

        public UIColumnProperty()
        {
        }
    }
}
