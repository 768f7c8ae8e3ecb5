using System.Drawing;

namespace ZalreTix.Properties
{
    /// <summary>
    /// The program's own pictures; the art is not in the tree, each is a blank placeholder of its size.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap SE_48x48
        {
            get { return new Bitmap(48, 48); }
        }
    }
}
