// Stand-in for GalleNia.EZNamespaceExtensions: columns, menus, file descriptors, categorizers and
// the icon helpers, with the members the callers use.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace GalleNia.EZNamespaceExtensions
{
    public class ShellColumn
    {
        public ShellColumn(string name)
        {
            Name = name;
            Width = 20;
            DefaultVisible = true;
        }

        public string Name { get; private set; }
        /// <summary>The column's position in its folder's GetColumns.</summary>
        public int Index { get; set; }
        public int Width { get; set; }
        public bool DefaultVisible { get; set; }
        public ShellColumnDataType DataType { get; set; }
        public ShellColumnFormat Format { get; set; }
        public CategorizerType CategorizerType { get; set; }
        public Guid FormatIdentifier { get; set; }
        public int PropertyIdentifier { get; set; }
    }

    public class ShellMenu
    {
        readonly List<ShellMenuItem> items = new List<ShellMenuItem>();

        public IList<ShellMenuItem> Items { get { return items.AsReadOnly(); } }

        public ShellMenuItem AddItem(string caption)
        {
            return AddItem(caption, string.Empty, string.Empty);
        }

        public ShellMenuItem AddItem(string caption, string verb, string helpString)
        {
            var item = new ShellMenuItem(caption, verb, helpString);
            items.Add(item);
            return item;
        }

        public void RemoveAll()
        {
            items.Clear();
        }
    }

    public class ShellMenuItem
    {
        internal ShellMenuItem(string caption, string verb, string helpString)
        {
            Caption = caption;
            Verb = verb;
            HelpString = helpString;
            Enabled = true;
        }

        public string Caption { get; set; }
        public string Verb { get; set; }
        public string HelpString { get; set; }
        public bool Enabled { get; set; }
        public bool OwnerDraw { get; set; }
        public bool Separator { get; set; }
    }

    /// <summary>What the shell shows of an item as a file (name, size, times, attributes).</summary>
    public class FileDescriptor
    {
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public FileAttributes Attributes { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime LastAccessTime { get; set; }
        public DateTime LastWriteTime { get; set; }
    }

    /// <summary>Groups a folder's items by the values of one column.</summary>
    public class Categorizer
    {
        public Categorizer(NSEFolder parent, ShellColumn column)
        {
            Parent = parent;
            Column = column;
        }

        public NSEFolder Parent { get; private set; }
        public ShellColumn Column { get; private set; }
    }

    public static class Utils
    {
        static readonly List<Icon> loaded = new List<Icon>();
        static readonly Dictionary<string, int> systemIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The handle of the icon in the .ico file at the size asked; zero when it cannot be read.</summary>
        public static IntPtr LoadIconFromFile(string file, int cx, int cy)
        {
            try
            {
                var icon = new Icon(file, cx, cy);
                lock (loaded)
                    loaded.Add(icon);
                return icon.Handle;
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// The index of the extension's icon in the system image list: each extension gets the next
        /// free index the first time it is asked, and keeps it (both sizes share one index).
        /// </summary>
        public static int GetSystemIconIndexFromExtension(string extension, GetSystemIconIndexFlags flags)
        {
            lock (systemIndex)
            {
                int index;
                if (!systemIndex.TryGetValue(extension ?? string.Empty, out index))
                    systemIndex[extension ?? string.Empty] = index = systemIndex.Count;
                return index;
            }
        }
    }
}
