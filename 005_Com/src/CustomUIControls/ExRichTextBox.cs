/*
 * Appends text to a rich text box in a chosen font and colour over the current highlight colour,
 * and saves the contents as RTF. Each RtfColor value is turned into a Color through Color.FromName
 * on its member name.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CustomUIControls
{
    /// <summary>
    /// A rich text box that appends text in a font and one of the RTF colours, on a highlight
    /// (background) colour, and saves itself as RTF.
    /// </summary>
    public class ExRichTextBox : RichTextBox
    {
        private RtfColor textColor = RtfColor.Black;
        private RtfColor highlightColor = RtfColor.White;

        public RtfColor TextColor
        {
            get { return this.textColor; }
            set { this.textColor = value; this.ForeColor = Color.FromName(value.ToString()); }
        }

        public RtfColor HiglightColor
        {
            get { return this.highlightColor; }
            set { this.highlightColor = value; this.BackColor = Color.FromName(value.ToString()); }
        }

        public void AppendTextAsRtf(string text, Font font, RtfColor color)
        {
            // Putting an empty selection at the end makes the font and colours set next apply only
            // to the appended text, not to existing text.
            this.SelectionStart = this.TextLength;
            this.SelectionLength = 0;
            this.SelectionFont = font;
            this.SelectionColor = Color.FromName(color.ToString());
            // The highlight is read at append time, so changing HiglightColor later leaves earlier
            // text as it was.
            this.SelectionBackColor = Color.FromName(this.highlightColor.ToString());
            this.AppendText(text);
        }

        public void ScrollToEnd()
        {
            // ScrollToCaret scrolls to the caret, so the caret is first moved to the end.
            this.SelectionStart = this.TextLength;
            this.SelectionLength = 0;
            this.ScrollToCaret();
        }

        public void SaveTextFile(string path)
        {
            this.SaveFile(path, RichTextBoxStreamType.RichText);
        }
    }
}
