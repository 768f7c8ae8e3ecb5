/*
 * Draws an overlay icon over the top-left corner of a base icon and returns a handle to the
 * combined image as a new icon. Apply loads both images from files at the requested size;
 * ApplyToExtension takes the base from the system icon for a file extension instead.
 */
using System;
using System.Drawing;
using GalleNia.EZNamespaceExtensions;

namespace ZalreTix.NSExtension.Helper
{
    class IconOverlay
    {
        public static IntPtr Apply(string iconFile,string overlayFile,int cx, int cy)
        {
            System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(Utils.LoadIconFromFile(iconFile, cx, cy));
            System.Drawing.Icon overlay = System.Drawing.Icon.FromHandle(Utils.LoadIconFromFile(overlayFile, cx, cy));

            // Drawing happens on a bitmap copy, so the loaded base icon itself is left unchanged.
            Bitmap b = icon.ToBitmap();

            Graphics g = Graphics.FromImage(b);
            g.DrawIcon(overlay, 0, 0);
            g.Dispose();

            return b.GetHicon();
        }

        public static IntPtr ApplyToExtension(string extension, string overlayFile, int cx, int cy)
        {
            Com.EltaNex.UI.ImageHelper.IconSize size = Com.EltaNex.UI.ImageHelper.IconSize.Large;
            // Example: cx 16 selects the small extension icon, while cx 32 or 48 keeps the large
            // one.
            if (cx < 32)
                size = Com.EltaNex.UI.ImageHelper.IconSize.Small;
            System.Drawing.Icon icon = Com.EltaNex.UI.ImageHelper.GetIconOfFileExt(extension,size );
            System.Drawing.Icon overlay = System.Drawing.Icon.FromHandle(Utils.LoadIconFromFile(overlayFile,cx,cy ));

            Bitmap b = icon.ToBitmap();

            Graphics g = Graphics.FromImage(b);
            g.DrawIcon(overlay, 0, 0);
            g.Dispose();

            return b.GetHicon();

        }
    }
}
