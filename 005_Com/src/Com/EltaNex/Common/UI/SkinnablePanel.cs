/*
 * Panel that draws its own one-pixel solid border in a chosen color instead of a standard border
 * style. The native border is switched off at construction and hidden as a property. After each
 * paint or text-setting message, the border is drawn over the client area, but only when
 * BorderColor is something other than Color.Empty.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing;

namespace Com.EltaNex.Common.UI
{
    public class SkinnablePanel : Panel
    {

        private Color _borderColor = System.Drawing.Color.Empty;

        public SkinnablePanel()
        {
            base.BorderStyle = BorderStyle.None;
        }

        protected override void WndProc(ref Message m)
        {
            // Base handling runs first so the border is drawn on top of the painted content.
            base.WndProc(ref m);
            if (m.Msg == 0xF /*WM_PAINT*/ || m.Msg == 0xA /*WM_SETTEXT*/)
            {
                if (_borderColor != Color.Empty)
                {
                    Rectangle rect = this.ClientRectangle;
                    int borderWidth = 1;
                    using (Graphics g = this.CreateGraphics())
                    {
                        ControlPaint.DrawBorder(g, rect,
                                _borderColor, borderWidth, ButtonBorderStyle.Solid, //left
                                _borderColor, borderWidth, ButtonBorderStyle.Solid, //top
                                _borderColor, borderWidth, ButtonBorderStyle.Solid, //right
                                _borderColor, borderWidth, ButtonBorderStyle.Solid);//bottom 
                    }
                }
            }
        }

        [Browsable(false)]
        public new BorderStyle BorderStyle
        {
            get { return BorderStyle.None; }
        }


        public Color BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; }
        }

    }
}
