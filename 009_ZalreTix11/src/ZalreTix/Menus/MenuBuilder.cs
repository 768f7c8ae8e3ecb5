using System.Windows.Forms;

namespace ZalreTix.Menus
{
    /// <summary>
    /// A menu of the window whose entries are found by name ("nav_parent", "nav_back"...).
    /// </summary>
    public class MenuBuilder
    {
        private readonly IMenu menu;

        public MenuBuilder(IMenu menu)
        {
            this.menu = menu;
        }

        public ToolStripItem GetMenu(string name)
        {
            ToolStripItem[] found = menu.Items.Find(name, true);
            return found.Length > 0 ? found[0] : null;
        }
    }
}
