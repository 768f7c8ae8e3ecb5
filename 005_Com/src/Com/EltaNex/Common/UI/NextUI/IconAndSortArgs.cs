/*
 * Holds the small argument objects a node fills in to describe its icon and default sort, and
 * turns an icon description into an ImageList entry. AddIcon derives a key from the icon kind and
 * argument, loads the image under that key if it is not already there, and returns the key for use
 * as an item's image key. SetOverlay then combines two loaded images into a third entry keyed by
 * both keys. Because the key is checked before loading, repeated calls with the same description
 * reuse the stored image.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;

namespace Com.EltaNex.Common.UI.NextUI
{
    /// <summary>
    /// Describes one icon: IconType selects how Argument is read, either as a shell icon index, a
    /// file name beside the executing assembly, a file extension, or an embedded image reference.
    /// </summary>
    public class GetIconArgs
    {        
        #region Fields

        private IconType iconType;
        private Object argument;
        #endregion

        #region Embeded Methods

        /// <summary>
        /// Two instances are equal when IconType matches and the Arguments compare equal; any
        /// object that is not a GetIconArgs is unequal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null)
                return false;
            else
            {
                GetIconArgs iconArgs = obj as GetIconArgs;
                if (iconArgs == null)
                    return false;
                else if (Object.ReferenceEquals(this, obj))
                    return true;
                else if (this.iconType == iconArgs.IconType && this.argument.Equals(iconArgs.Argument))
                {
                    return true;
                }
                else
                    return false;
            }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// The parameterless form points at the embedded bitmap reference image.Error, so an
        /// instance left unchanged still describes an image.
        /// </summary>
        public GetIconArgs()
        {
            this.IconType = IconType.EmbededBitmap;
            this.Argument = "image.Error";
        }

        /// <summary>
        /// Only Argument is set; IconType keeps the enum's default value until it is assigned.
        /// </summary>
        public GetIconArgs(string argument)
        {
            this.Argument = argument;
        }
        #endregion


        /// <summary>
        /// Gets or sets the type of the icon.
        /// </summary>
        /// <value>The type of the icon.</value>
        public IconType IconType
        {
            get { return iconType; }
            set { iconType = value; }
        }

        /// <summary>
        /// Gets or sets the icon as argument.
        /// </summary>
        /// <value>The icon as arg.</value>
        public object Argument
        {
            get { return argument; }
            set { argument = value; }
        }
    }

    /// <summary>
    /// Carries a sort order and column index that a node can adjust in GetDefaultSorting.
    /// </summary>
    public class GetSortArgs
    {
        #region Fields
        private SortOrder sorting;
        private int columnIndex;
        #endregion


        #region Propery

        /// <summary>
        /// Gets or sets the sorting.
        /// </summary>
        /// <value>The sorting.</value>
        public SortOrder Sorting
        {
            get { return sorting; }
            set { sorting = value; }
        }

        /// <summary>
        /// Gets or sets the index of the column.
        /// </summary>
        /// <value>The index of the column.</value>
        public int ColumnIndex
        {
            get { return columnIndex; }
            set { columnIndex = value; }
        }
        #endregion

        /// <summary>
        /// Defaults to ascending order on the first column.
        /// </summary>
        public GetSortArgs()
        {
            sorting = SortOrder.Ascending;
            columnIndex = 0; // Colonne Name
            
        }
    }

    /// <devdoc>
    /// An image list Helper
    /// </devdoc>
    public class ImageListHelper
    {
        /// <summary>
        /// Adds the icon.
        /// </summary>
        /// <param name="iconArgs">The icon args.</param>
        /// <param name="imgList">The img list.</param>
        /// <returns>The key used</returns>
        public static string AddIcon(GetIconArgs iconArgs, ImageList imgList)
        {
            // An empty key is returned when Argument is null or the chosen case cannot form a key.
            // Otherwise the key is returned even when no image could be added, so a caller may get
            // a key that is absent from the list.
            string key = String.Empty;
            if (iconArgs.Argument != null)
            {
                switch (iconArgs.IconType)
                {
                    case IconType.SystemIcon:
                        string iconIndex = iconArgs.Argument.ToString();
                        int index;
                        // Argument's text must parse as an integer index. For 5 the key is
                        // system_5, and a list wider than 16 pixels takes the large shell icon,
                        // otherwise the small one.
                        if (!String.IsNullOrEmpty(iconIndex) && int.TryParse(iconIndex, out index))
                        {
                            key = "system_" + iconIndex;
                            if (!imgList.Images.ContainsKey(key))
                            {
                                System.Drawing.Icon bigIcon;
                                System.Drawing.Icon smallIcon;
                                Windows.FileAssociationHelper.GetShellIcons(index, out bigIcon, out smallIcon);
                                if (imgList.ImageSize.Width > 16) imgList.Images.Add(key, bigIcon);
                                else imgList.Images.Add(key, smallIcon);
                            }
                        }
                        break;
                    case IconType.IconFile:
                        string iconFileName = iconArgs.Argument.ToString();
                        if(!String.IsNullOrEmpty(iconFileName))
                        {
                            key = "IconFile_" + iconFileName;
                            if (!imgList.Images.ContainsKey(key))
                            {
                                // The file is looked up in the directory of the executing
                                // assembly. For tools.ico the key is IconFile_tools.ico, and the
                                // icon is read at the list's image size only if the file exists.
                                string assemblyFile = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                                assemblyFile = System.IO.Path.Combine(assemblyFile, iconArgs.Argument.ToString());
                                if (System.IO.File.Exists(assemblyFile))
                                {
                                    System.Drawing.Icon icon = new System.Drawing.Icon(assemblyFile, imgList.ImageSize);
                                    imgList.Images.Add(key, icon);
                                }
                            }
                        }
                        break;
                    case IconType.Extension:
                        string extFileName = iconArgs.Argument.ToString();
                        // An empty extension falls back to .afg when the key is formed.
                        if (String.IsNullOrEmpty(extFileName)) extFileName = ".afg";    // HDEX : The Horrible Default EXtension
                        if (!String.IsNullOrEmpty(extFileName))
                        {
                            key = "EXT_" + extFileName;
                            if (!imgList.Images.ContainsKey(key))
                            {
                                    Com.EltaNex.UI.ImageHelper.IconSize iSize = Com.EltaNex.UI.ImageHelper.IconSize.Large; ;
                                    // Uses the same 16-pixel threshold as the system icon case: a
                                    // width of 16 or less takes the small icon, anything wider the
                                    // large one.
                                    if (imgList.ImageSize.Width <= 16)
                                    {
                                       iSize =  Com.EltaNex.UI.ImageHelper.IconSize.Small;
                                    }
                                    Icon icon = Com.EltaNex.UI.ImageHelper.GetIconOfFileExt(iconArgs.Argument.ToString(),iSize);
                                    imgList.Images.Add(key, icon);
                               
                            }
                        }
                        break; case IconType.EmbededBitmap:
                        case IconType.EmbededIcon:
                        string imageReference = iconArgs.Argument.ToString();
                        
                        if (!String.IsNullOrEmpty(imageReference))
                        {
                            // Embedded bitmaps and icons read the same reference but use different
                            // key prefixes, eBitmap_ and eIcon_, so one reference can be stored in
                            // both forms; results that come back null are not added.
                            if (iconArgs.IconType == IconType.EmbededBitmap)
                            {
                                key = "eBitmap_" + imageReference;
                                if (!imgList.Images.ContainsKey(key))
                                {
                                    // The bitmap is requested at the list's own image width and
                                    // height.
                                    System.Drawing.Bitmap bitmap = Com.EltaNex.UI.ImageHelper.GetBitmap(imageReference,imgList.ImageSize.Width,imgList.ImageSize.Height);
                                    if (bitmap != null)
                                        imgList.Images.Add(key, bitmap);
                                }
                            }
                            else if (iconArgs.IconType == IconType.EmbededIcon)
                            {
                                key = "eIcon_" + imageReference;
                                if (!imgList.Images.ContainsKey(key))
                                {
                                    System.Drawing.Icon icon = Com.EltaNex.UI.ImageHelper.GetIcon(imageReference);
                                    if(icon != null)
                                        imgList.Images.Add(key, icon);
                                }
                            }

                        }
                        break;
                    default:
                        break;
                }
            }
            return key;
        }

        /// <summary>
        /// Draws overlayKey's image over key's image and stores the result as key#overlayKey, for
        /// example EXT_.txt#eIcon_link. When the list is null, overlayKey is empty or either image
        /// is missing, the original key is returned unchanged.
        /// </summary>
        public static string SetOverlay(String key, String overlayKey, ImageList imageList)
        {
            string resultKey = key;
            if ((imageList != null) && !String.IsNullOrEmpty(overlayKey))
            {
                if (imageList.Images.ContainsKey(key) && imageList.Images.ContainsKey(overlayKey))
                {
                    resultKey = key + "#" + overlayKey;
                    // The combined image is built only once per pair of keys.
                    if (!imageList.Images.ContainsKey(resultKey))
                    {
                        Image image = imageList.Images[key];
                        Image overlay = imageList.Images[overlayKey];
                        Com.EltaNex.UI.ImageHelper.SetOverlay(image, overlay, imageList.ImageSize);
                        imageList.Images.Add(resultKey, image);
                    }
                }
            }
            return resultKey;
        }
    }
}
