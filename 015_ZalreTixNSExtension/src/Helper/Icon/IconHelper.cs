/*
 * Builds an icon's path under Helper\Icon beside the executing assembly, e.g. assembly in C:\App
 * plus x.ico gives C:\App\Helper\Icon\x.ico.
 */
using System.IO;
using System.Reflection;

namespace ZalreTix.NSExtension.Helper.Icon
{
    public static class IconHelper
    {
        public static string GetIconPath(string iconName)
        {
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            path = Path.Combine(path, "Helper");
            path = Path.Combine(path, "Icon");
            path = Path.Combine(path, iconName);
            return path;
        }
    }
}
