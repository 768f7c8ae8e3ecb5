using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using Microsoft.Win32;

namespace Windows
{
    public class ShellItemCreatedArgs : EventArgs
    {
        private readonly string m_path;
        private readonly bool m_is_document;

        public ShellItemCreatedArgs(string path, bool isDocument)
        {
            m_path = path;
            m_is_document = isDocument;
        }

        /// <summary>
        /// False for a folder.
        /// </summary>
        public bool IsDocument
        {
            get { return m_is_document; }
        }

        public string Path
        {
            get { return m_path; }
        }
    }

    /// <summary>
    /// The shell's "New" menu over a folder: a new folder, and a new file of each type the
    /// registry gives a ShellNew key (HKEY_CLASSES_ROOT\.ext[\ProgId]\ShellNew: NullFile, Data or
    /// FileName). The item chosen is made in the folder and reported by ShellItemCreated.
    /// </summary>
    public class SHContextMenu : IDisposable
    {
        private readonly string m_directory;
        private ContextMenuStrip m_menu;
        private object m_tag;

        public event EventHandler<ShellItemCreatedArgs> ShellItemCreated;

        public SHContextMenu(string directory)
            : this(directory, false)
        {
        }

        /// <summary>
        /// With createDirectory, a missing folder is made.
        /// </summary>
        public SHContextMenu(string directory, bool createDirectory)
        {
            m_directory = directory;
            if (createDirectory && !Directory.Exists(directory)) Directory.CreateDirectory(directory);
        }

        public object Tag
        {
            get { return m_tag; }
            set { m_tag = value; }
        }

        public bool IsDisposed
        {
            get { return m_menu != null && m_menu.IsDisposed; }
        }

        /// <summary>
        /// Shows the menu at the screen point and waits until it closes; 0 when nothing was
        /// chosen, else 1 after the item is made and ShellItemCreated raised.
        /// </summary>
        public int ShowNewContextMenu(int x, int y)
        {
            RegistryKey chosen = null;
            string chosenExt = null;
            bool folder = false;
            if (m_menu != null) m_menu.Dispose();
            m_menu = new ContextMenuStrip();
            m_menu.Items.Add(LocalizedString.Get("Folder"), null, delegate { folder = true; });
            foreach (KeyValuePair<string, KeyValuePair<string, RegistryKey>> type in GetShellNewTypes())
            {
                KeyValuePair<string, RegistryKey> t = type.Value;
                m_menu.Items.Add(type.Key, null, delegate { chosenExt = t.Key; chosen = t.Value; });
            }
            m_menu.Show(x, y);
            while (m_menu.Visible)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            string path;
            if (folder)
            {
                path = NewName(LocalizedString.Get("New Folder"), string.Empty);
                Directory.CreateDirectory(path);
            }
            else if (chosen != null) path = CreateFile(chosen, chosenExt);
            else return 0;
            if (ShellItemCreated != null) ShellItemCreated(this, new ShellItemCreatedArgs(path, !folder));
            return 1;
        }

        public void Dispose()
        {
            if (m_menu != null) m_menu.Dispose();
        }

        /// <summary>
        /// Menu text (the type's registered name and its extension), extension and ShellNew key
        /// of each type.
        /// </summary>
        private static SortedList<string, KeyValuePair<string, RegistryKey>> GetShellNewTypes()
        {
            SortedList<string, KeyValuePair<string, RegistryKey>> types = new SortedList<string, KeyValuePair<string, RegistryKey>>();
            foreach (string ext in Registry.ClassesRoot.GetSubKeyNames())
            {
                if (!ext.StartsWith(".")) continue;
                using (RegistryKey extKey = Registry.ClassesRoot.OpenSubKey(ext))
                {
                    string progId = extKey == null ? null : extKey.GetValue(null) as string;
                    RegistryKey shellNew = extKey == null ? null : extKey.OpenSubKey("ShellNew");
                    if (shellNew == null && !string.IsNullOrEmpty(progId)) shellNew = extKey.OpenSubKey(progId + "\\ShellNew");
                    if (shellNew == null) continue;
                    string name = null;
                    if (!string.IsNullOrEmpty(progId))
                        using (RegistryKey p = Registry.ClassesRoot.OpenSubKey(progId)) name = p == null ? null : p.GetValue(null) as string;
                    types[(string.IsNullOrEmpty(name) ? LocalizedString.Get("New Document") : name) + " (" + ext + ")"] = new KeyValuePair<string, RegistryKey>(ext, shellNew);
                }
            }
            return types;
        }

        private string CreateFile(RegistryKey shellNew, string ext)
        {
            string path = NewName(LocalizedString.Get("New Document"), ext);
            byte[] data = shellNew.GetValue("Data") as byte[];
            string template = shellNew.GetValue("FileName") as string;
            if (template != null && !Path.IsPathRooted(template))
                template = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "ShellNew"), template);
            if (data != null) File.WriteAllBytes(path, data);
            else if (template != null && File.Exists(template)) File.Copy(template, path);
            else File.WriteAllBytes(path, new byte[0]);
            return path;
        }

        /// <summary>
        /// "name.ext" in the folder, or "name (2).ext" and so on when taken.
        /// </summary>
        private string NewName(string name, string ext)
        {
            string path = Path.Combine(m_directory, name + ext);
            for (int i = 2; File.Exists(path) || Directory.Exists(path); i++)
                path = Path.Combine(m_directory, name + " (" + i + ")" + ext);
            return path;
        }
    }
}
