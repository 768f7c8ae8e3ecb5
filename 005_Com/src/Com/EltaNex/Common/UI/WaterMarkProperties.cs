/*
 * Holds the settings for drawing a text watermark: its text, font, colour, opacity, area size,
 * placement and a font-size floor. Each constructor fills a chosen subset of these, and every
 * field it skips keeps its initializer default. After construction, all settings except the font
 * can be changed through the properties.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Com.EltaNex.Common.UI
{
	public class WaterMarkProperties
	{
		/// <summary>
		/// Sets every field except alpha, auto-size and the minimal font size, which keep their
		/// defaults.
		/// </summary>
		public WaterMarkProperties(string text, Font font, Color color, Size areaSize, Point location, DockStyle dock, AnchorStyles anchor)
		{
			this.text = text;
			this.font = font;
			this.color = color;
			this.areaSize = areaSize;
			this.location = location;
			this.dock = dock;
			this.anchor = anchor;
		}
		public WaterMarkProperties(string text, Font font, Color color, Size areaSize, Point location)
		{
			this.text = text;
			this.font = font;
			this.color = color;
			this.areaSize = areaSize;
			this.location = location;
		}
		public WaterMarkProperties(string text, Font font, Color color)
		{
			this.text = text;
			this.font = font;
			this.color = color;
		}
		public WaterMarkProperties(string text, Font font)
		{
			this.text = text;
			this.font = font;
		}
		/// <summary>
		/// Text stays empty and the colour black, as set by the field initializers.
		/// </summary>
		public WaterMarkProperties(Font font)
		{
			this.font = font;
		}
		public bool AutoSize {
			get {
				return this.autoSize;
			}
			set {
				this.autoSize = value;
			}
		}
		/// <summary>
		/// Values above 100 are stored as 100, so 150 becomes 100; the default is 100.
		/// </summary>
		public byte Alpha {
			get {
				return this.alpha;
			}
			set {
				if (value < 0)
					this.alpha = 0;
				else if (value > 100)
					this.alpha = 100;
				else
					this.alpha = value;
			}
		}
		public Font Font {
			get {
				return this.font;
			}
		}
		public string Text {
			get {
				return this.text;
			}
			set {
				this.text = value;
			}
		}
		public Color Color {
			get {
				return this.color;
			}
			set {
				this.color = value;
			}
		}
		public Size AreaSize {
			get {
				return this.areaSize;
			}
			set {
				this.areaSize = value;
			}
		}
		public Point Location {
			get {
				return this.location;
			}
			set {
				this.location = value;
			}
		}
		public DockStyle Dock {
			get {
				return this.dock;
			}
			set {
				this.dock = value;
			}
		}
		public AnchorStyles Anchor {
			get {
				return this.anchor;
			}
			set {
				this.anchor = value;
			}
		}
		/// <summary>
		/// Values below 1 are stored as 1, so 0 or -5 becomes 1; the default is 30.
		/// </summary>
		public int MinimalFontSize {
			get {
				return minimalFontSize;
			}
			set {
				if (value < 1)
					this.minimalFontSize = 1;
				else
					this.minimalFontSize = value;
			}
		}
		
		/// <summary>
		/// Readonly, so the font can only be given through a constructor and the Font property has
		/// no setter.
		/// </summary>
		readonly Font font;
		string text = string.Empty;
		byte alpha = 100;
		bool autoSize = true;
		int minimalFontSize = 30;
		Color color = Color.Black;
		Size areaSize = new Size(10, 10);
		Point location = new Point(0, 0);
		DockStyle dock = DockStyle.None;
		AnchorStyles anchor = AnchorStyles.Top | AnchorStyles.Left;
	}
}
