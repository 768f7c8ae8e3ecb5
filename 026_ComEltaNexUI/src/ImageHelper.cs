/*
 * Loads images and icons from an embedded resource set through one lazily created shared instance,
 * and turns them into bitmaps, icons, image lists and button images for Windows Forms controls.
 * Every lookup goes through GetObject, which creates that instance on first use; FreeResources
 * disposes it, and the next GetObject builds a fresh one. The static constructor extends the key
 * table to one key per ZalteVanImageIndex member, so the common image list built from it is
 * indexed by that enum. Native calls fetch the shell icon of a file extension and copy bitmaps
 * into a native image list as 32-bit DIB sections.
 */
using System;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

using Com.EltaNex.Common.ToolBox;
using System.Reflection;

namespace Com.EltaNex.UI {
	/// <summary>
	/// Callers use only the static members; the single instance exists to own the ResourceManager
	/// and release it on Dispose.
	/// </summary>
	public class ImageHelper : IDisposable {
        #region Images are in Memory

        /// <summary>
        /// Appends a bitmap to the native list behind an ImageList handle; AddImageToList passes a
        /// zero mask handle.
        /// </summary>
        [DllImport("comctl32.dll")]
        private static extern bool ImageList_Add(IntPtr hImageList, IntPtr hBitmap, IntPtr hMask);

        [DllImport("kernel32.dll")]
        private static extern bool RtlMoveMemory(IntPtr dest,IntPtr source, int dwcount);

        /// <summary>
        /// Returns the new bitmap handle and, through ppvBits, a pointer to its pixel memory, which
        /// AddImageToList then fills.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateDIBSection(IntPtr hdc, [In(), MarshalAs(UnmanagedType.LPStruct)] BITMAPINFO pbmi, uint iUsage, out IntPtr ppvBits, IntPtr hSection, uint dwOffset);

        /// <summary>
        /// Sequential layout keeps the BITMAPINFOHEADER field order for marshaling; the eleven
        /// header fields total 40 bytes, the value given to biSize, and colors follows them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class BITMAPINFO
        {
            public Int32 biSize;
            public Int32 biWidth;
            public Int32 biHeight;
            public Int16 biPlanes;
            public Int16 biBitCount;
            public Int32 biCompression;
            public Int32 biSizeImage;
            public Int32 biXPelsPerMeter;
            public Int32 biYPelsPerMeter;
            public Int32 biClrUsed;
            public Int32 biClrImportant;
            public Int32 colors;
        }

        #endregion

        #region Icon of file extension

        /// <summary>
        /// With USEFILEATTRIBUTES the path need not exist, so a bare extension resolves to its file
        /// type's icon.
        /// </summary>
        [DllImport("shell32.dll")]
        private static extern IntPtr SHGetFileInfo(string pszPath, UInt32 dwFileAttributes, ref SHFILEINFO psfi, UInt32 cbSizeFileInfo, UInt32 uFlags);

				/// <summary>
				/// The fixed sizes 260 and 80 marshal the strings inline, so Marshal.SizeOf of this
				/// struct is the buffer size passed to the shell.
				/// </summary>
				private struct SHFILEINFO {
						public IntPtr hIcon;
						public IntPtr iIcon;
						public uint dwAttributes;
						[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
						public string szDisplayName;
						[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
						public string szTypeName;
				}

				/// <summary>
				/// The values equal SHGFI.LARGEICON and SHGFI.SMALLICON, so GetIconOfFileExt casts
				/// this enum straight into the flag set.
				/// </summary>
				public enum IconSize : int {
					Large = 0, Small = 1
				}

				/// <summary>
				/// Icons of Shell32.dll; a negative index is the icon's resource id.
				/// </summary>
				public enum SystemIconType : int {
					DeletedFolder = -32
				}

				private enum SHGFI : int {
						LARGEICON = 0x00000000,
						SMALLICON = 0x00000001,
						OPENICON = 0x00000002,
						SHELLICONSIZE = 0x00000004,
						USEFILEATTRIBUTES = 0x00000010,
						ICON = 0x00000100,
						TYPENAME = 0x00000400,
						LINKOVERLAY = 0x00008000,
						SELECTED = 0x00010000,
				}

        /// <summary>
        /// Frees the shell's icon handle once GetIconOfFileExt has cloned it.
        /// </summary>
        [DllImport("user32.dll")]
        extern static IntPtr DestroyIcon(IntPtr hIcon);
        #endregion

        /// <summary>
        /// Set by the private constructor and nulled by Dispose, after which this instance can no
        /// longer look anything up.
        /// </summary>
        private ResourceManager m_resources = null;

    private ImageHelper(){
      m_resources = new ResourceManager("ImageHelper.AllImages",Assembly.GetExecutingAssembly());
    }

    #region Static

    /// <summary>
    /// Typed as object so the generic Interlocked calls can swap it; null means not yet loaded or
    /// freed.
    /// </summary>
    private static object m_ih = null;
    /// <summary>
    /// Built once from SEImageKeys and reused; FreeResources does not clear it.
    /// </summary>
    private static ImageList m_common_il = null;

    /// <summary>
    /// Order must match ZalteVanImageIndex, because buttons and GetCommonImage index the common
    /// list by that enum's value.
    /// </summary>
    private static readonly string []SEImageKeys = {
      "image.OK"       ,
      "image.Cancel"   ,
      "image.Save"     ,
      "image.Find"     ,
      "image.up"       ,
      "image.down"     ,
      "image.Back"     ,
      "image.Right"    ,
      "image.sync2-contBlanc",
      "image.history"  ,
      "image.Lock"     ,
      "image.Unlock"   ,
      "image.Add"      ,
      "image.Warning"  ,
      "image.Info"     ,
      "image.Question"
    };

    /// <summary>
    /// The members of ZalteVanImageIndex after Question take the keys "image." + their name, or
    /// the earlier key that differs from it only in case (resource names ignore case).
    /// </summary>
    static ImageHelper(){
      // Example: "Ok" becomes "image.Ok", matches "image.OK" at index 0 and takes that key;
      // "Accept" matches nothing and stays "image.Accept".
      string []names = Enum.GetNames(typeof(ZalteVanImageIndex));
      string []keys = new string[names.Length];
      Array.Copy(SEImageKeys, keys, SEImageKeys.Length);
      for(int i = SEImageKeys.Length; i < names.Length; i++){
        keys[i] = "image." + names[i];
        for(int j = 0; j < i; j++)
          if(String.Compare(keys[i], keys[j], StringComparison.OrdinalIgnoreCase) == 0) keys[i] = keys[j];
      }
      // A static readonly field may be reassigned here, so the extended table replaces the 16-key
      // one before any member reads it.
      SEImageKeys = keys;
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Exchange takes the instance and leaves null in one step, so a second call finds null and
    /// does nothing.
    /// </summary>
    public static void FreeResources(){
      object oh;
      lock(typeof(ImageHelper)){
        oh = Interlocked.Exchange<object>(ref ImageHelper.m_ih,null);
        if(oh!=null){
          ((ImageHelper)oh).Dispose();
        }
      }
    }

    /// <summary>
    /// Double-checked creation: CompareExchange stores the new instance only if the field is still
    /// null, so a thread that lost the race keeps the first one; ResourceManager returns null for
    /// an unknown key.
    /// </summary>
    public static object GetObject(string key){
      if(ImageHelper.m_ih == null){
        lock(typeof(ImageHelper)){
          Interlocked.CompareExchange(ref ImageHelper.m_ih,new ImageHelper(),null);
        }
      }
      return ((ImageHelper)ImageHelper.m_ih).m_resources.GetObject(key);
    }

    /// <summary>
    /// Draws into source itself, scaling the overlay into a rectangle of overlaySize at the
    /// top-left corner.
    /// </summary>
    public static void SetOverlay(Image source,Icon overlay,Size overlaySize){
      using(Graphics overlayG = Graphics.FromImage(source)){
        overlayG.DrawIcon(overlay,new Rectangle(0,0,overlaySize.Width,overlaySize.Height));
        overlayG.Flush();
      }
    }

    public static void SetOverlay(Image source,Image overlay,Size overlaySize){
      using(Graphics overlayG = Graphics.FromImage(source)){
        overlayG.DrawImage(overlay,new Rectangle(0,0,overlaySize.Width,overlaySize.Height));
        overlayG.Flush();
      }
    }

    /// <summary>
    /// Returns null for a missing key or any non-Bitmap resource, an Icon included; the height
    /// check only logs and never blocks the return.
    /// </summary>
    public static Bitmap TryGetBitmap(string _key){
      Assert.Argument(_key,"key");
      object o = GetObject(_key);
      if(o == null || !(o is Bitmap))return null;
      try { Assert.NaturalPositive(((Bitmap)o).Height); }
      catch(Exception exc) { Console.Out.WriteLine("{0}",exc); }
      return (Bitmap)o;
    }

    /// <summary>
    /// Wraps GetBitmap, so Icons are converted here; any exception turns into false with a null
    /// bitmap.
    /// </summary>
    public static bool TryGetBitmap(string _key,out Bitmap bitmap){
      try{
        bitmap = GetBitmap(_key);
        return true;
      }catch{
        bitmap = null;
        return false;
      }
    }

    /// <summary>
    /// An Icon resource becomes a new bitmap on each call; a missing key or other type throws, with
    /// the type shown as empty when missing.
    /// </summary>
    public static Bitmap GetBitmap(string _key){
      Assert.Argument(_key,"key");
      object o = GetObject(_key);
      if(o is Icon) o = ((Icon)o).ToBitmap();
      if(!(o is Bitmap)) throw new InvalidOperationException(
        String.Format("Key: {0}\nInvalid Type: {1} found while expecting System.Drawing.Bitmap",_key,o==null?null:o.GetType().FullName)
      );
      try { Assert.NaturalPositive(((Bitmap)o).Height); }
      catch(Exception exc) { Console.Out.WriteLine("{0}",exc); }
      return (Bitmap)o;
    }

    /// <summary>
    /// Only Bitmap resources are accepted. Example: a 32x32 resource asked for at 16x16 yields a
    /// new 16x16 copy, while a matching size returns the resource object itself.
    /// </summary>
    public static Bitmap GetBitmap(string _key,int _width,int _height){
      Assert.Argument(_key,"key");
      Assert.NaturalPositive(_width,"width");
      Assert.NaturalPositive(_height,"height");
      object o = GetObject(_key);
      if(!(o is Bitmap)) throw new InvalidOperationException(
            String.Format("Key: {0}\nInvalid Type: {1} found while expecting System.Drawing.Bitmap",_key,o==null?null:o.GetType().FullName)
          );

      Bitmap bm = (Bitmap)o;
      if(bm.Width!=_width || bm.Height!=_height)
        bm = new Bitmap(((Bitmap)o),_width,_height);
      return bm;
    }

    /// <summary>
    /// Null for a missing key; any non-Icon resource throws.
    /// </summary>
    public static Icon GetIcon(string _key){
      Assert.Argument(_key,"key");
      object o = GetObject(_key);
      if(o!=null){
        if(!(o is Icon)) throw new InvalidOperationException(
          String.Format("Key: {0}\nInvalid Type: {1} found while expecting System.Drawing.Bitmap",_key,o==null?null:o.GetType().FullName)
        );
        return (Icon)o;
      }else return null;
    }

    /// <summary>
    /// Size.Empty keeps the ImageList's default size. Icons are added without a key, bitmaps under
    /// their resource key and scaled when a size is given. Keys resolving to nothing or another
    /// type are skipped, so later images move up one position.
    /// </summary>
    public static ImageList GetImageList(string[] _keys,Size _size){
      Assert.Argument(_keys,"key");

      ImageList il = new ImageList();
      il.ColorDepth = ColorDepth.Depth32Bit;
      if(_size != Size.Empty)
        il.ImageSize = _size;
      il.TransparentColor = System.Drawing.Color.Transparent;

      string k;object o;
      foreach(string key in _keys){
        k=key;
        o = GetObject(k);
        if(o is Icon){
          il.Images.Add((Icon)o);
        }else if(o is Bitmap){
          if(!_size.Equals(Size.Empty) && !_size.Equals(((Bitmap)o).Size))
						il.Images.Add(k,new Bitmap((Bitmap)o,_size));
          else
						il.Images.Add(k,(Bitmap)o);
        }
      }
      return il;
    }

    /// <summary>
    /// Built without a lock; concurrent first callers may each build a list, and CompareExchange
    /// keeps whichever is stored first. Positions match enum values only while every key resolves.
    /// </summary>
    public static ImageList GetCommonImageList(){
      if(ImageHelper.m_common_il == null){
          Interlocked.CompareExchange<ImageList>(ref ImageHelper.m_common_il,ImageHelper.GetImageList(SEImageKeys,Size.Empty),null);
      }
      return ImageHelper.m_common_il;
    }

    public static Image GetCommonImage(ZalteVanImageIndex img) {
      return ImageHelper.GetCommonImageList().Images[(int)img];
    }

    public static void ResetButtonImage(Button b){
      b.ImageList = null;
      b.ImageIndex = -1;
    }

    /// <summary>
    /// An existing list on the button is kept, so the index then points into that list. MiddleLeft
    /// puts the image before centered text, MiddleRight puts right-aligned text before the image,
    /// and other values leave the layout unchanged.
    /// </summary>
    public static void SetImageToButton(Button b,ZalteVanImageIndex img, ContentAlignment align = ContentAlignment.MiddleCenter){
      if(b.ImageList == null)
        b.ImageList = GetCommonImageList();
      b.ImageIndex = (int)img;
      if(align == ContentAlignment.MiddleLeft){
        b.TextImageRelation = TextImageRelation.ImageBeforeText;
        b.TextAlign = ContentAlignment.MiddleCenter;
      }else if(align == ContentAlignment.MiddleRight){
        b.TextImageRelation = TextImageRelation.TextBeforeImage;
        b.TextAlign = ContentAlignment.MiddleRight;
      }
    }

		/// <summary>
		/// Shows the bitmap directly instead of a list entry; GetBitmap throws when the key does
		/// not resolve.
		/// </summary>
		public static void SetImageToButton(Button b, string key, ContentAlignment align) {
			if (b.ImageList != null) {
				b.ImageList = null;
				b.ImageIndex = 0;
			}
			b.Image = GetBitmap(key);
			if (align == ContentAlignment.MiddleLeft) {
				b.TextImageRelation = TextImageRelation.ImageBeforeText;
				b.TextAlign = ContentAlignment.MiddleCenter;
			} else if (align == ContentAlignment.MiddleRight) {
				b.TextImageRelation = TextImageRelation.TextBeforeImage;
				b.TextAlign = ContentAlignment.MiddleRight;
			}
		}


    /// <summary>
    /// The overlay icon is drawn unscaled at overlayPosition; a null or empty key, or no icon under
    /// it, returns the plain file icon.
    /// </summary>
    public static Image GetIconOfFileExt(string ext,IconSize iconSize,string overlayKey,Point overlayPosition){
      Icon fileIcon = GetIconOfFileExt (ext, iconSize);
      Bitmap bm = Bitmap.FromHicon(fileIcon.Handle);
      
      if((overlayKey != null && overlayKey != string.Empty)){
        Icon overlay = GetIcon (overlayKey);
        if(overlay != null){
          Graphics g = Graphics.FromImage(bm);
          g.DrawIcon(overlay,overlayPosition.X,overlayPosition.Y);
        }
      }
      return bm;
    }

    /// <summary>
    /// Example: a 64x32 image at size 32 keeps aspect 2, so w=32, h=16, x=0, y=8, centring it
    /// vertically. Returns a raw HICON the caller must destroy.
    /// </summary>
    public static IntPtr MakeIcon(Image img,int size,bool keepAspectRatio){
      Bitmap b =  new Bitmap(size,size);
      Graphics g = Graphics.FromImage(b);
      int x,y,w,h;
      if(keepAspectRatio && !(img.Height == img.Width)){
        float aspectRatio = (float)img.Width/(float)img.Height;
        if(aspectRatio > 1){
          w = size;
          h =(int)(size/aspectRatio);
          x = 0;
          y = (size - h)/2;
        }else{
          w = (int)(size * aspectRatio);
          h = size;
          y=0;
          x=(size-w)/2;
        }
      }else{
        x=y=0;
        w=h=size;
      }
      g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
      g.DrawImage (img,x , y , w, h);
      g.Flush();
      return b.GetHicon();
    }

    public static Icon GetIconOfFileExt(string _ext,IconSize iconSize){
      // Example: IconSize.Small gives 0x100|0x1|0x10|0x4 = 0x115.
      SHGFI size = SHGFI.ICON|(SHGFI)iconSize|SHGFI.USEFILEATTRIBUTES|SHGFI.SHELLICONSIZE;
			Icon smallIcon;

			SHFILEINFO info = new SHFILEINFO();

			try {
				SHGetFileInfo(_ext, 0, ref info,(uint) Marshal.SizeOf(info), (uint)size);
			} catch (DllNotFoundException) {
				// No Windows shell (Mono): the type's icon is a blank placeholder of the size asked.
				int side = iconSize == IconSize.Small ? 16 : 32;
				using (Bitmap blank = new Bitmap(side, side))
					return (Icon)Icon.FromHandle(blank.GetHicon()).Clone();
			}

			smallIcon = Icon.FromHandle(info.hIcon);
      // The clone is taken before DestroyIcon so the returned Icon outlives the shell's handle.
      Icon clone = (Icon)smallIcon.Clone();
      DestroyIcon(info.hIcon);
      return clone;
    }
    /// <summary>
    /// Reads the non-public instance fields of the control's runtime type, such as designer-made
    /// context menus; each item's image comes from its Name and is cleared when no bitmap exists
    /// under that key.
    /// </summary>
    public static void SetToolStripImages(Control c){
      Type t = c.GetType();
      FieldInfo []fis = t.GetFields(BindingFlags.NonPublic|BindingFlags.Instance);
      object o;
      foreach(FieldInfo fi in fis){
        o = fi.GetValue(c);
        if(o is ContextMenuStrip){
          foreach(System.Windows.Forms.ToolStripItem item in ((ContextMenuStrip)o).Items){
            item.Image = TryGetBitmap(item.Name) as Image;
          }
        }
      }
    }

    /// <summary>
    /// The bitmap is first scaled, or copied, to the list's ImageSize, so the source is never
    /// changed and the DIB matches the list's image size.
    /// </summary>
    public static void AddImageToList (Bitmap _bm, ImageList _il) {
      IntPtr ip,bits;
      BITMAPINFO bi = new BITMAPINFO();
      if(_bm.Size != _il.ImageSize){
        _bm = new Bitmap(_bm,_il.ImageSize.Width,_il.ImageSize.Height);
      }else{
        _bm = new Bitmap(_bm);
      }
      bi.biSize = 40;
      bi.biBitCount = 32;
      bi.biPlanes = 1;
      bi.biWidth=_bm.Width;
      bi.biHeight=_bm.Height;
      // Rotate180FlipX flips rows vertically, since a positive biHeight makes the DIB bottom-up.
      _bm.RotateFlip(RotateFlipType.Rotate180FlipX);
      // biCompression stays 0 and iUsage is 0, so the section holds plain 32-bit pixels; a 32bpp
      // lock has stride width*4, and Height*Stride bytes fill it exactly.
      ip = CreateDIBSection(new IntPtr(0),bi,0,out bits,new IntPtr(0),0);

      System.Drawing.Imaging.BitmapData bd = _bm.LockBits(new Rectangle(0,0,_bm.Width,_bm.Height),System.Drawing.Imaging.ImageLockMode.ReadOnly,System.Drawing.Imaging.PixelFormat.Format32bppArgb);
      RtlMoveMemory(bits,bd.Scan0 , _bm.Height*bd.Stride);

      _bm.UnlockBits(bd);
      ImageList_Add(_il.Handle,ip,new IntPtr(0));
    }

    #endregion


    #region IDisposable Members

    public void Dispose(){
      m_resources.ReleaseAllResources();
      m_resources = null;
    }

    #endregion

    /// <summary>
    /// Null or empty input returns null. Example: 16x16 and 32x24 images give a 48x24 result with
    /// the second drawn at x=16; space under shorter images stays transparent.
    /// </summary>
    public static Image AppendImages(params Image[] images) {
      Image res = null;
      if (images != null && images.Length > 0) {
        int width = 0, height = 0;
        foreach (Image img in images) {
          width += img.Width;
          if(height < img.Height)
            height = img.Height;
        }
        res = new Bitmap(width, height);
        Graphics g = Graphics.FromImage(res);
        int xpos = 0;
        foreach (Image img in images) {
          g.DrawImageUnscaledAndClipped(img, new Rectangle(xpos, 0, img.Width, img.Height));
          xpos += img.Width;
        }
      }

      return res;
    }
	}
}
