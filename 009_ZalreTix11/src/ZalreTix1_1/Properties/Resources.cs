using System.Drawing;

namespace ZalreTix1_1.Properties
{
    /// <summary>
    /// The program's images. The art is not in the tree: a blank placeholder stands for it.
    /// </summary>
    internal static class Resources
    {
        private static Bitmap iconthemesImage;

        /// <summary>
        /// The wizard's side picture (blank placeholder, 60 x 60).
        /// </summary>
        internal static Bitmap iconthemes
        {
            get { return iconthemesImage ?? (iconthemesImage = new Bitmap(60, 60)); }
        }
    }
}
