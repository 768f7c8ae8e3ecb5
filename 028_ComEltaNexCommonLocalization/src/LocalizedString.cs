/*
 * Picks one UI culture when the type is first used and turns resource keys into text from an
 * embedded resource table. A key with no entry, or an empty one, is returned as is. The culture
 * comes from a registry value first, then from the entry program's "language" app setting, and
 * last from the thread's UI culture. The Windows Forms helpers treat each control's, node's or
 * menu item's current text (or name) as a key and write the result back. Every lookup uses the
 * same static resource manager and culture.
 */
namespace Com.EltaNex.Common.Localization
{
    using System;
    using System.ComponentModel;
    using System.Configuration;
    using System.Diagnostics;
    using System.Globalization;
    using System.Reflection;
    using System.Resources;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    public sealed class LocalizedString
    {
        /// <summary>
        /// Culture for every lookup that is not given one. The static constructor sets it, and
        /// CurrentCulture can replace it.
        /// </summary>
        private static CultureInfo m_hmi_culture = null;
        private static readonly ResourceManager m_manager;

        /// <summary>
        /// Each source is tried only while the culture is still null. A missing value or a name
        /// that CultureInfo rejects is traced, and the next source is tried.
        /// </summary>
        static LocalizedString()
        {
            try
            {
                // Returns null if none of the three registry hives has the key or if reading it
                // fails. An empty string is skipped like null.
                string path = SEConfiguration.GetStringFromRegistry("Software\\DrareNor\\ZalreTix", "Language");
                if (!string.IsNullOrEmpty(path))
                {
                    m_hmi_culture = new CultureInfo(path);
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("invalid_default_language: " + exception);
            }
            if (m_hmi_culture == null)
            {
                try
                {
                    // If GetEntryAssembly returns null, for example when the process was not
                    // started by a managed program, the exception is caught and traced, and the
                    // thread culture is used instead.
                    KeyValueConfigurationElement element = ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly().Location).AppSettings.Settings["language"];
                    if (element != null)
                    {
                        m_hmi_culture = new CultureInfo(element.Value);
                    }
                }
                catch (Exception exception2)
                {
                    Trace.WriteLine("invalid_default_language: " + exception2);
                }
            }
            if (m_hmi_culture == null)
            {
                m_hmi_culture = Thread.CurrentThread.CurrentUICulture;
            }
            // Loads resources under base name "messages" from this assembly. A missing resource
            // file does not fail here; it fails at the first GetString call.
            m_manager = new ResourceManager("Com.EltaNex.Common.Localization.messages", System.Reflection.Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// The setter ignores null, so the culture can never be cleared. A change affects only
        /// later lookups; controls already localized keep their text.
        /// </summary>
        public static CultureInfo CurrentCulture
        {
            get
            {
                return m_hmi_culture;
            }
            set
            {
                if (value != null)
                {
                    m_hmi_culture = value;
                }
            }
        }

        /// <summary>
        /// Falls back to the key, so text that was never translated shows up unchanged. With no
        /// entry for "Cancel", the result is "Cancel".
        /// </summary>
        public static string Get(string n)
        {
            if (n == null)
            {
                throw new ArgumentNullException("n", "invalid ressource string name");
            }
            string str = m_manager.GetString(n, m_hmi_culture);
            if ((str == null) || (str.Length <= 0))
            {
                return n;
            }
            return str;
        }

        /// <summary>
        /// Asks the OS for the message of the error code. If that throws, looks up a key instead,
        /// for example "SYSTEM_ERROR_5" for code 5.
        /// </summary>
        public static string GetSystemErrorMessage(int errorCode)
        {
            try
            {
                Win32Exception exception = new Win32Exception(errorCode);
                return exception.Message;
            }
            catch
            {
                return Get("SYSTEM_ERROR_" + errorCode);
            }
        }

        public static string Get(string n, ZalreTixCulture culture, params object[] args)
        {
            if (n == null)
            {
                throw new ArgumentNullException("n", "invalid ressource string name");
            }
            // Enum values outside the three cases leave info null. ResourceManager then uses the
            // thread's current UI culture, not m_hmi_culture.
            CultureInfo info = null;
            switch (culture)
            {
                case ZalreTixCulture.De:
                    info = new CultureInfo("de");
                    break;

                case ZalreTixCulture.En:
                    info = new CultureInfo("en");
                    break;

                case ZalreTixCulture.Fr:
                    info = new CultureInfo("fr");
                    break;
            }
            string str = m_manager.GetString(n, info);
            if ((str == null) || (str.Length <= 0))
            {
                // A missing key with arguments and no "{0}" in it gets the arguments appended
                // rather than formatted, and string.Format is skipped. Get("SAVED", "a.txt", 3)
                // with no entry returns "SAVED (a.txt, 3)". A key that contains "{0}" is used as
                // the format string itself.
                if ((args != null) && (args.Length > 0) && !n.Contains("{0}"))
                {
                    StringBuilder builder = new StringBuilder(n);
                    builder.AppendFormat(" ({0}", args[0]);
                    for (int i = 1; i < args.Length; i++)
                    {
                        builder.AppendFormat(", {0}", args[i]);
                    }
                    builder.Append(")");
                    return builder.ToString();
                }
                str = n;
            }
            if ((args != null) && (args.Length > 0))
            {
                // A placeholder index of args.Length or more in the text makes string.Format throw
                // FormatException.
                str = string.Format(str, args);
            }
            return str;
        }

        /// <summary>
        /// Same steps as the culture overload, but uses m_hmi_culture. Passing a ZalreTixCulture
        /// value as the second argument selects the other overload.
        /// </summary>
        public static string Get(string n, params object[] args)
        {
            if (n == null)
            {
                throw new ArgumentNullException("n", "invalid ressource string name");
            }
            string str = m_manager.GetString(n, m_hmi_culture);
            if ((str == null) || (str.Length <= 0))
            {
                if ((args != null) && (args.Length > 0) && !n.Contains("{0}"))
                {
                    StringBuilder builder = new StringBuilder(n);
                    builder.AppendFormat(" ({0}", args[0]);
                    for (int i = 1; i < args.Length; i++)
                    {
                        builder.AppendFormat(", {0}", args[i]);
                    }
                    builder.Append(")");
                    return builder.ToString();
                }
                str = n;
            }
            if ((args != null) && (args.Length > 0))
            {
                str = string.Format(str, args);
            }
            return str;
        }

        public static void LocalizeComponents(Control c)
        {
            LocalizeComponents(c, false);
        }

        /// <summary>
        /// Each text is looked up using the text it holds now, so a second call looks up the
        /// already translated text. Children of other controls are recursed with localizeMenus
        /// false. ListView and DataGridView only get their column headers translated; their own
        /// Text and their child controls are left alone.
        /// </summary>
        public static void LocalizeComponents(Control c, bool localizeMenus)
        {
            if (c != null)
            {
                c.Text = Get(c.Text);
                foreach (Control control in c.Controls)
                {
                    if (control is ListView)
                    {
                        foreach (ColumnHeader header in ((ListView) control).Columns)
                        {
                            header.Text = Get(header.Text);
                        }
                    }
                    else if (control is DataGridView)
                    {
                        foreach (DataGridViewColumn column in ((DataGridView) control).Columns)
                        {
                            column.HeaderText = Get(column.HeaderText);
                        }
                    }
                    else
                    {
                        control.Text = Get(control.Text);
                        LocalizeComponents(control, false);
                    }
                }
                if (localizeMenus)
                {
                    Type type = c.GetType();
                    // Finds designer-held menus through non-public instance fields of the runtime
                    // type. Private fields declared in base classes are not returned, so menus
                    // held there are missed.
                    FieldInfo[] fields = type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
                    foreach (FieldInfo info in fields)
                    {
                        object fieldValue = info.GetValue(c);
                        if (fieldValue is Menu)
                        {
                            // Menu items are keyed by their text. A ContextMenuStrip uses the
                            // default overload, which keys items by their Name.
                            LocalizeMenu((Menu) fieldValue);
                        }
                        else if (fieldValue is ContextMenuStrip)
                        {
                            LocalizeMenu((ContextMenuStrip) fieldValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Translates the tree's text, then every node depth-first through the TreeNode overload.
        /// </summary>
        public static void LocalizeComponents(TreeView tree)
        {
            if (tree != null)
            {
                tree.Text = Get(tree.Text);
                foreach (TreeNode node in tree.Nodes)
                {
                    LocalizeComponents(node);
                }
            }
        }

        public static void LocalizeComponents(TreeNode node)
        {
            if (node != null)
            {
                node.Text = Get(node.Text);
                foreach (TreeNode node2 in node.Nodes)
                {
                    LocalizeComponents(node2);
                }
            }
        }

        /// <summary>
        /// Only each menu's top-level items are translated; submenus are not walked. A null entry
        /// ends the loop, so menus after it are skipped.
        /// </summary>
        public static void LocalizeMenus(Menu[] menus)
        {
            if (menus != null)
            {
                foreach (Menu menu in menus)
                {
                    if (menu == null)
                    {
                        return;
                    }
                    foreach (MenuItem item in menu.MenuItems)
                    {
                        item.Text = Get(item.Text);
                    }
                }
            }
        }

        public static void LocalizeMenu(ContextMenuStrip menu)
        {
            // Items are keyed by Name, so an item with no translation shows its Name instead of
            // its designer text.
            LocalizeMenu(menu, true);
        }

        public static void LocalizeMenu(ContextMenuStrip menu, bool useName)
        {
            if (menu != null)
            {
                // Only top-level items are visited; drop-down children keep their text.
                foreach (ToolStripItem item in menu.Items)
                {
                    if (useName)
                    {
                        item.Text = Get(item.Name);
                    }
                    else
                    {
                        item.Text = Get(item.Text);
                    }
                }
            }
        }

        /// <summary>
        /// Translates only direct MenuItems, not nested submenu items.
        /// </summary>
        public static void LocalizeMenu(Menu menu)
        {
            if (menu != null)
            {
                foreach (MenuItem item in menu.MenuItems)
                {
                    item.Text = Get(item.Text);
                }
            }
        }
    }

    public class SEConfiguration
    {
        /// <summary>
        /// Opens the subkey read-only in HKEY_CURRENT_USER, then HKEY_USERS, then
        /// HKEY_LOCAL_MACHINE. The first hive that has the subkey is used even if the value is
        /// missing there, which gives null.
        /// </summary>
        public static string GetStringFromRegistry(string path, string value)
        {
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path, false);
                if (key == null)
                {
                    key = Microsoft.Win32.Registry.Users.OpenSubKey(path, false);
                }
                if (key == null)
                {
                    key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path, false);
                }
                if (key != null)
                {
                    // A non-string value makes the cast throw. The catch below traces that and
                    // returns null, like any other failure.
                    return (string) key.GetValue(value);
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("GStrFrmReg: " + exception);
            }
            return null;
        }
    }

    /// <summary>
    /// Get maps these to the neutral cultures "en", "fr" and "de".
    /// </summary>
    public enum ZalreTixCulture
    {
        En,
        Fr,
        De
    }
}
