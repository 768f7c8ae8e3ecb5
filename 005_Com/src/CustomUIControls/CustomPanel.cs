using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CustomUIControls
{
    /// <summary>
    /// This control is very similar to a GroupBox control except it 
    /// allows you to customize the border and title, it can be 
    /// styled like a modern Office 2007 control, and it acts as a container for other controls.
    /// </summary>
    public class CustomPanel : Control
    {
        #region Member Variables

        int m_titleBarHeight = 25;
        Image m_titleImage;
        ContentAlignment m_titleContentAlign = ContentAlignment.MiddleLeft;
        Padding m_titlePadding;
        int m_titleRadius = 7;
        Font m_titleFont = new Font("Tahoma", 8.25f, FontStyle.Regular);
        Color m_titleFontColor = Color.Black;
        Color m_borderColor = Color.Empty;
        Color m_titleBackColor = Color.Blue;
        Color m_gradientEndColor = Color.Empty;
        float m_gradientOffset = 0.5f;
        int m_borderWidth = 0;
        bool m_titleShown = true;
        
        #endregion

        #region Constructors

        /// <summary>
        /// The default constructor for the CustomPanel class
        /// </summary>
        public CustomPanel()
        {
            // Double buffering, painting only in WM_PAINT and user painting together keep the
            // title bar and parent background from flickering as separate passes.
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            // The layout depends on Width and Height, so the whole control must repaint on resize,
            // not only the newly exposed strip.
            SetStyle(ControlStyles.ResizeRedraw, true);
            // Lets BackColor be Color.Transparent; the background pass then shows the parent
            // through it.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            // The control can take focus, which the focus rectangle in OnPaintTitleBar needs.
            SetStyle(ControlStyles.Selectable, true);

            // Clicking can focus the panel, but Tab never stops on it.
            this.TabStop = false;
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Raises the Dispose method
        /// </summary>
        /// <param name="disposing">
        /// Pass true if the class is being disposed normally, or false if
        /// the class is being disposed from the class' finalizor.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The panel takes ownership of the assigned TitleImage and disposes it with itself, so
            // a caller must not keep using that Image after disposal.
            if (m_titleImage != null)
                m_titleImage.Dispose();

            base.Dispose(disposing);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The Font used for the Title string
        /// </summary>
        public Font TitleFont
        {
            get { return m_titleFont; }
            // A null font is ignored and the previous font is kept.
            set { if (value != null) m_titleFont = value; }
        }

        /// <summary>
        /// The color of the Title font
        /// </summary>
        public Color TitleFontColor
        {
            get { return m_titleFontColor; }
            set { m_titleFontColor = value; }
        }

        /// <summary>
        /// The alignment for the Title displayed in the Title Bar
        /// </summary>
        protected ContentAlignment TitleAlignment
        {
            get { return m_titleContentAlign; }
            set { m_titleContentAlign = value; }
        }

        /// <summary>
        /// The width of the border in pixels.
        /// </summary>
        public int BorderWidth
        {
            get { return m_borderWidth; }
            // Negative widths are ignored. Zero means no border is drawn on the title bar.
            set { if (value >= 0) m_borderWidth = value; }
        }

        /// <summary>
        /// The color of the border
        /// </summary>
        public Color BorderColor
        {
            get { return m_borderColor; }
            set { m_borderColor = value; }
        }

        /// <summary>
        /// The color to start the gradient with for the Title Bar.
        /// </summary>
        public Color TitleBackColor
        {
            get
            {
                // Empty or Transparent falls back to the border color. The paint code reads the
                // field, not this property, so this fallback affects only callers.
                if (m_titleBackColor != Color.Empty && m_titleBackColor != Color.Transparent)
                    return m_titleBackColor;
                else
                    return m_borderColor;
            }
            set { m_titleBackColor = value; }
        }

        /// <summary>
        /// The color to end the gradient with for the Title Bar.
        /// </summary>
        public Color TitleGradientEndColor
        {
            get { return m_gradientEndColor; }
            set { m_gradientEndColor = value; }
        }

        /// <summary>
        /// The location of the second color used in the gradient color blend
        /// </summary>
        public float TitleGradientOffset
        {
            get { return m_gradientOffset; }
            set { m_gradientOffset = value; }
        }

        /// <summary>
        /// Gets whether any of the gradient color properties are empty (thus
        ///  indicating they have not been and should not be rendered)
        /// </summary>
        protected bool AnyCustomTitleGradientsEmpty
        {
            get
            {
                // True when either end color is Empty. The title bar is then filled with the solid
                // m_titleBackColor instead of a gradient.
                if (m_titleBackColor == Color.Empty)
                    return true;
                else if (m_gradientEndColor == Color.Empty)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Gets the display rectangle for the portion of the control which sits 
        /// within the title bar and displays it's child controls
        /// </summary>
        [Browsable(false)]
        public override Rectangle DisplayRectangle
        {
            get
            {
                // Hiding the title hands layout back to the base rectangle, with no border or
                // title offset.
                if (!m_titleShown)
                    return base.DisplayRectangle;
                else
                    return new Rectangle(m_borderWidth + this.Padding.Left,
                        this.TitleBarHeight + m_borderWidth + this.Padding.Top,
                        this.Width - (2 * m_borderWidth) - this.Padding.Left - this.Padding.Right,
                        this.Height - this.TitleBarHeight - (2 * m_borderWidth) - this.Padding.Top - this.Padding.Bottom);
            }
        }

        /// <summary>
        /// Gets the bounding rectangle for the Title Bar area 
        /// of the CustomPanel control
        /// </summary>
        protected Rectangle TitleBarRectangle
        {
            // Y is always 0, because the height is subtracted from itself.
            get { return new Rectangle(0, this.TitleBarHeight - this.TitleBarHeight, this.Width, this.TitleBarHeight); }
        }

        /// <summary>
        /// get/set the height of the Title Bar in pixels.
        /// </summary>
        public int TitleBarHeight
        {
            get
            {
                // The bar grows to fit a title image taller than the stored height. For example, a
                // 32-pixel image with the default 25 gives 32. The stored value is kept, so
                // removing the image restores it.
                if (m_titleImage == null || m_titleImage.Height <= m_titleBarHeight)
                    return m_titleBarHeight;
                else
                    return m_titleImage.Height;
            }
            set
            {
                // Negative heights are ignored.
                if (value >= 0)
                    m_titleBarHeight = value;
            }
        }

        /// <summary>
        /// Get/Set the text for the Title Bar area of the CustomPanel control.
        /// </summary>
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;

                InvalidateTitleBar();
            }
        }

        /// <summary>
        /// Forces a redraw of the titlebar area of the control
        /// </summary>
        protected void InvalidateTitleBar()
        {
            // Only the stored height is invalidated, not the height enlarged by the image.
            this.Invalidate(new Rectangle(0, 0, this.Width, m_titleBarHeight), false);
        }

        /// <summary>
        /// The Image to display at the left of the Title Bar
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(null)]
        [Description("The image used on the left side of the Title Bar.")]
        public Image TitleImage
        {
            get
            {
                return m_titleImage;
            }
            set
            {
                if (value != null)
                {
                    m_titleImage = value;
                    InvalidateTitleBar();
                }
                else
                    m_titleImage = null;
            }
        }

        /// <summary>
        /// Gets the width of the image in the Title area of the panel.  
        /// This will return 0 if there is no image.
        /// </summary>
        protected int TitleImageWidth
        {
            get
            {
                if (this.TitleImage == null)
                    return 0;
                else
                    return this.TitleImage.Width;
            }
        }

        /// <summary>
        /// Gets the height of the image in the Title area of the panel.  
        /// This will return 0 if there is no image.
        /// </summary>
        protected int TitleImageHeight
        {
            get
            {
                if (this.TitleImage == null)
                    return 0;
                else
                    return this.TitleImage.Height;
            }
        }

        /// <summary>
        /// Is the title shown
        /// </summary>
        public bool TitleShown
        {
            get { return m_titleShown; }
            set { m_titleShown = value; }
        }

        /// <summary>
        /// Gets or sets the padding around the text displayed in the 
        /// title bar (if there is any text).
        /// </summary>
        public Padding TitlePadding
        {
            get { return m_titlePadding; }
            set { m_titlePadding = value; }
        }

        /// <summary>
        /// Gets or sets the radius of the arcs used to draw the title bar's corners.
        /// </summary>
        public int TitleRadius
        {
            get { return m_titleRadius; }
            set { if (value >= 0) m_titleRadius = value; }
        }

        #endregion

        #region Intercepted Events / Event Overrides

        /// <summary>
        /// Raises the Paint event
        /// </summary>
        /// <param name="e">The PaintEventArgs for the Paint event</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Image, text and focus cue are drawn after the background pass. base.OnPaint comes
            // last, so Paint handlers draw on top of the title.
            if (this.m_titleShown && this.TitleBarRectangle.IntersectsWith(e.ClipRectangle))
            {
                this.OnPaintTitleBar(e.Graphics);
            }

            base.OnPaint(e);
        }

        /// <summary>
        /// Raises the PaintBackground event
        /// </summary>
        /// <param name="e">The PaintEventArgs for the PaintBackground event</param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // The parent is painted first, so transparent or antialiased corners of the title bar
            // show whatever lies behind the panel.
            this.PaintTransparentBackground(e.Graphics, e.ClipRectangle);

            if (this.TitleBarRectangle.IntersectsWith(e.ClipRectangle))
            {
                this.OnPaintTitleBarBackground(e.Graphics);
            }

            // The border and the children's area are painted only when the clip reaches the
            // display rectangle.
            if (this.DisplayRectangle.IntersectsWith(e.ClipRectangle))
            {
                this.OnPaintBorder(e.Graphics);

                this.OnPaintDisplayRect(e.Graphics);
            }
        }

        /// <summary>
        /// Paints the area of the CustomPanel using its parent control's background,
        /// or the system control color if there is no parent.
        /// </summary>
        /// <param name="g">
        /// The Graphics object to use to draw the custom panel
        /// </param>
        /// <param name="clipRect">
        /// The clipping rectangle for the control
        /// </param>
        protected void PaintTransparentBackground(Graphics g, Rectangle clipRect)
        {
            if (this.Parent != null)
            {
                // The clip is moved into parent coordinates so the parent repaints the matching
                // area.
                clipRect.Offset(this.Location);
                PaintEventArgs e = new PaintEventArgs(g, clipRect);
                GraphicsState state = g.Save();
                try
                {
                    // Shifts the origin so that parent drawing at its own coordinates lands at
                    // this control's (0, 0).
                    g.TranslateTransform(-this.Location.X, -this.Location.Y);
                    this.InvokePaintBackground(this.Parent, e);
                    this.InvokePaint(this.Parent, e);
                }
                finally
                {
                    // The transform is restored even if the parent's paint throws, so later
                    // drawing is not shifted.
                    g.Restore(state);
                    clipRect.Offset(-this.Location.X, -this.Location.Y);
                }
            }
            else
                g.FillRectangle(SystemBrushes.Control, clipRect);
        }

        /// <summary>
        /// Paints the Title Bar background of the CustomPanel.
        /// </summary>
        /// <param name="g">The Graphics object to use</param>
        protected void OnPaintTitleBarBackground(Graphics g)
        {
            int extention = 0;
            if (m_titleShown == false)
                return;

            if (!this.AnyCustomTitleGradientsEmpty)
            {
                Color colorBegin = this.m_titleBackColor;
                Color colorEnd = this.m_gradientEndColor;

                if (!this.Enabled)
                {
                    // When disabled, each color becomes a grey of its own brightness. For example,
                    // a brightness of 0.5 gives (127, 127, 127). Alpha becomes opaque.
                    colorBegin = Color.FromArgb(
                        (int)(colorBegin.GetBrightness() * 255),
                        (int)(colorBegin.GetBrightness() * 255),
                        (int)(colorBegin.GetBrightness() * 255));

                    colorEnd = Color.FromArgb(
                         (int)(colorEnd.GetBrightness() * 255),
                         (int)(colorEnd.GetBrightness() * 255),
                         (int)(colorEnd.GetBrightness() * 255));
                }

                using (LinearGradientBrush br = new LinearGradientBrush(
                    this.TitleBarRectangle,
                    colorBegin,
                    colorEnd,
                    LinearGradientMode.Horizontal))// Paint item using this brush
                {
                    // Outside the range (0, 1) the brush stays a plain two-color gradient. Inside
                    // it, the start color is held solid up to the offset. For example, 0.5 keeps
                    // the left half solid, then blends to the end color.
                    if (m_gradientOffset > 0f && m_gradientOffset < 1f)//if the offset is valid
                    {
                        ColorBlend blend = new ColorBlend();
                        // The start color is repeated so the first stop is flat.
                        blend.Colors = new Color[] { br.LinearColors[0], br.LinearColors[0], br.LinearColors[1] };
                        blend.Positions = new float[] { 0f, m_gradientOffset, 1.0f };
                        br.InterpolationColors = blend;
                    }

                    if (m_titleRadius > 0)
                    {
                        // Only the top corners are rounded; the bottom edge is square where it
                        // meets the border below. With radius 7, each corner arc sits in a 14x14
                        // box.
                        GraphicsPath path = new GraphicsPath();
                        path.AddArc(TitleBarRectangle.Left, TitleBarRectangle.Top, m_titleRadius * 2, m_titleRadius * 2, 180, 90);
                        // The right arc and edge are placed one pixel inside Right so the outline
                        // stays within the control's last column.
                        path.AddArc(TitleBarRectangle.Right - 2 * m_titleRadius - 1, TitleBarRectangle.Top, m_titleRadius * 2, m_titleRadius * 2, 270, 90);
                        path.AddLine(TitleBarRectangle.Right - 1, TitleBarRectangle.Top + m_titleRadius, TitleBarRectangle.Right - 1, TitleBarRectangle.Bottom);
                        path.AddLine(TitleBarRectangle.Right - 2, TitleBarRectangle.Bottom, TitleBarRectangle.Left, TitleBarRectangle.Bottom);
                        path.AddLine(TitleBarRectangle.Left, TitleBarRectangle.Bottom, TitleBarRectangle.Left, TitleBarRectangle.Top + m_titleRadius);
                        path.CloseFigure();
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        g.FillPath(br, path);
                        if (m_borderWidth > 0)
                        {
                            using (Pen borderPen = new Pen(m_borderColor, m_borderWidth))
                            {
                                // Inset keeps the whole pen width inside the path, so a wide
                                // border does not spill past the control.
                                borderPen.Alignment = PenAlignment.Inset;    
                                // Draw path to screen
                                g.DrawPath(borderPen, path);
                            }
                        }
                        // Antialiasing is turned off again so later drawing on this Graphics keeps
                        // the default mode.
                        g.SmoothingMode = SmoothingMode.Default;
                    }
                    else
                    {
                        g.FillRectangle(br, TitleBarRectangle);
                        if (m_borderWidth > 0)
                        {
                            using (Pen borderPen = new Pen(m_borderColor, m_borderWidth))
                            {
                                borderPen.Alignment = PenAlignment.Inset;
                                // The width is reduced by one so the right edge of the rectangle
                                // is still visible.
                                Rectangle rect = new Rectangle(0, 0, Width-1, TitleBarHeight);
                                g.DrawRectangle(borderPen, rect);
                            }
                        }
                    }
                }
            }
            else
            {
                using (SolidBrush tttleBackBrush = new SolidBrush(m_titleBackColor))
                {
                    // The raw field is used here, so an Empty or Transparent title color paints
                    // nothing visible over the parent.
                    g.FillRectangle(tttleBackBrush, 0, extention, this.Width, TitleBarHeight);
                }
            }
        }

        /// <summary>
        /// Paints the Title Bar of the CustomPanel.
        /// </summary>
        /// <param name="g">The Graphics object to use</param>
        protected void OnPaintTitleBar(Graphics g)
        {
            int extention = 0;
            if (m_titleShown == false)
                return;

            if (this.TitleImage != null)
            {
                if (this.Enabled)
                {
                    // The image is drawn at its native size with a 5-pixel margin. TitleBarHeight
                    // has already grown to fit it.
                    g.DrawImage(this.TitleImage, 5, 5, m_titleImage.Width, m_titleImage.Height);
                }
                else
                {
                    // The disabled image is rendered against the title back color.
                    ControlPaint.DrawImageDisabled(g, this.m_titleImage, 5, 5, this.m_titleBackColor);
                }
            }

            if (this.Text.Length > 0)
            {
                Rectangle textRect = new Rectangle();

                if (this.TitleImage == null)
                    textRect.X = this.m_borderWidth + this.TitlePadding.Left;
                else
                    textRect.X = this.TitleImage.Width + 10 + this.m_borderWidth;

                ContentAlignment textAlign = this.m_titleContentAlign;

                switch (textAlign)
                {
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.TopRight:
                        textRect.Y = this.m_borderWidth + this.TitlePadding.Top;
                        break;
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.MiddleRight:
                        // This centers the font line in the bar. For example, a bar of 25 with a
                        // font height of 13 gives 6, plus the border and top padding.
                        textRect.Y = ((this.TitleBarHeight - this.m_titleFont.Height) / 2) + this.m_borderWidth + this.TitlePadding.Top;
                        break;
                    case ContentAlignment.BottomLeft:
                    case ContentAlignment.BottomCenter:
                    case ContentAlignment.BottomRight:
                        textRect.Y = this.TitleBarHeight - this.m_titleFont.Height;
                        break;
                }

                textRect.Height = this.m_titleFont.Height;

                // Text that would run past the bar is pulled up to end at its bottom edge.
                // Otherwise the text is raised by one pixel.
                if (textRect.Bottom > this.TitleBarHeight)
                    textRect.Y -= (textRect.Bottom - this.TitleBarHeight);
                else
                    textRect.Y -= 1;

                textRect.Width = this.Width - this.m_borderWidth - this.TitlePadding.Right - textRect.X;

                // The title stays on one line, and overflowing text is cut with an ellipsis.
                StringFormat sf = new StringFormat();
                sf.FormatFlags = StringFormatFlags.NoWrap;
                sf.Trimming = StringTrimming.EllipsisCharacter;

                switch (textAlign)
                {
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.BottomLeft:
                        sf.Alignment = StringAlignment.Near;
                        break;
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.BottomCenter:
                        sf.Alignment = StringAlignment.Center;
                        break;
                    case ContentAlignment.TopRight:
                    case ContentAlignment.MiddleRight:
                    case ContentAlignment.BottomRight:
                        sf.Alignment = StringAlignment.Far;
                        break;
                }

                using (SolidBrush titleFontBrush = new SolidBrush(this.m_titleFontColor))
                {
                    if (this.Enabled)
                    {
                        g.DrawString(this.Text, this.m_titleFont, titleFontBrush, textRect, sf);
                    }
                    else
                    {
                        // Disabled text uses the system disabled look and ignores TitleFontColor.
                        ControlPaint.DrawStringDisabled(g, this.Text, this.m_titleFont, SystemColors.ControlLightLight, textRect, sf);
                    }
                }
            }

            // The focus cue is drawn only when the panel is focused and Windows wants focus cues
            // shown, for example after keyboard use.
            if (this.Focused && this.ShowFocusCues)
            {
                if (this.ShowFocusCues)
                {
                    ControlPaint.DrawFocusRectangle(g,new Rectangle(2, extention, this.Width - 4, this.TitleBarHeight - 3));
                }
            }
        }

        /// <summary>
        /// Paints the background of the display rectangle contained within the title bar
        /// and displaying it's child controls.
        /// </summary>
        /// <param name="g">The Graphics object to use</param>
        protected void OnPaintDisplayRect(Graphics g)
        {
            using (SolidBrush backBrush = new SolidBrush(this.BackColor))
            {
                // The children's area gets BackColor over the parent background painted earlier.
                g.FillRectangle(backBrush, DisplayRectangle);
            }
        }

        /// <summary>
        /// Paints the border of the CustomPanel
        /// </summary>
        /// <param name="g">The Graphics object to use</param>
        protected void OnPaintBorder(Graphics g)
        {
            // With no title bar, no border is drawn.
            if (m_titleShown == false)
                return;
            using (SolidBrush borderBrush = new SolidBrush(this.m_borderColor))
            {
                // The border is drawn as four strips below the title bar: under the bar, left,
                // right and bottom. For example, Width 200, Height 100 and border 2 give a left
                // strip of (0, 25, 2, 75).
                g.FillRectangle(borderBrush, m_borderWidth, TitleBarHeight, this.Width - 2 * m_borderWidth, m_borderWidth);
                g.FillRectangle(borderBrush, 0, TitleBarHeight, m_borderWidth, Height - TitleBarHeight);
                g.FillRectangle(borderBrush, Width - m_borderWidth, TitleBarHeight, m_borderWidth, Height - TitleBarHeight);
                g.FillRectangle(borderBrush, m_borderWidth, this.Height - m_borderWidth, this.Width - 2 * m_borderWidth, m_borderWidth);
            }
        }

        #endregion
    }
}
