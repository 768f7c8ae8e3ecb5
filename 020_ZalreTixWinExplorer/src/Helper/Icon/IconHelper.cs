/*
 * Provides file paths for icon lookup. CreateFakeFileForIcon keeps empty files named after an
 * extension in an "__Explorer" folder under the Internet cache. GetIconPath builds a path beside
 * the executing assembly.
 */
using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ZalreTixWinExplorer.Helper.Icon
{
    public class IconHelper
    {
        private static readonly string fakeFile;
        private static readonly string tmpDirectory;

        static IconHelper()
        {
            tmpDirectory = Path.Combine(
                System.Environment.GetFolderPath(Environment.SpecialFolder.InternetCache),
                "__Explorer");

            fakeFile = Path.Combine(tmpDirectory, "__fakefile");
        }

        /// <summary>
        /// The method is synchronized, so concurrent callers cannot race on creating the directory
        /// or file. For "report.docx" it returns "__fakefile.docx", created empty once and reused
        /// afterwards. A name without an extension gives plain "__fakefile".
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static string CreateFakeFileForIcon(string fileName)
        {
            if (!Directory.Exists(tmpDirectory))
                Directory.CreateDirectory(tmpDirectory);

            string ext = Path.GetExtension(fileName);
            string file = fakeFile + ext;
            if (!File.Exists(file))
            {
                StreamWriter sw = File.CreateText(file);
                sw.Close();
            }

            return file;
        }

        public static string GetIconPath(string iconName)
        {
            // The result is the assembly folder, then Helper, then Icon, then the icon name; the
            // method does not check that the file exists.
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            dir = Path.Combine(dir, "Helper");
            dir = Path.Combine(dir, "Icon");
            dir = Path.Combine(dir, iconName);
            return dir;
        }
    }//class
}
