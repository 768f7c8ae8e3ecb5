using System;
using System.Linq;
using System.Windows.Forms;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters;

namespace ZalreTix.Explorer.ViewLoader
{
    /// <summary>
    /// Loads the views of the main window (SEUIMain in SESrv's window) through its ViewManager,
    /// on the window's thread, and keeps the navigation menu's back/next/parent entries current.
    /// </summary>
    public static class Loader
    {
        private static ISEItemNode[] menuNodes = new ISEItemNode[0];

        private static SEUIMain Main
        {
            get
            {
                Form form = SESrv.Instance == null ? null : SESrv.Instance.ZalreTixForm;
                if (form == null || form.IsDisposed)
                    return null;
                return form.Controls.OfType<SEUIMain>().FirstOrDefault();
            }
        }

        /// <summary>The nodes whose menus the window shows (the item last selected).</summary>
        public static ISEItemNode[] MenuNodes
        {
            get { return menuNodes; }
        }

        public static void LoadView(SEViewProperty viewProperty)
        {
            SEUIMain main = Main;
            if (main == null || viewProperty == null)
                return;
            if (main.InvokeRequired)
            {
                main.Invoke((MethodInvoker)(() => LoadView(viewProperty)));
                return;
            }
            main.ViewManager.Load(viewProperty, PMZalreTix.Root.PromptFactory);
            RefreshNavigationMenu();
        }

        public static void MoveToPreviousView()
        {
            SEUIMain main = Main;
            if (main != null && main.ViewManager.CanMoveBack)
                LoadView(SEViewProperty.Back);
        }

        public static void MoveToNextView()
        {
            SEUIMain main = Main;
            if (main != null && main.ViewManager.CanMoveNext)
                LoadView(SEViewProperty.Next);
        }

        public static void SetMenus(ISEItemNode[] itemNodes)
        {
            menuNodes = itemNodes ?? new ISEItemNode[0];
        }

        /// <summary>Enables the back and next entries of the navigation menu as the history allows.</summary>
        public static void RefreshNavigationMenu()
        {
            SEUIMain main = Main;
            if (main == null || main.NavigationMenu == null)
                return;
            ToolStripItem back = main.NavigationMenu.GetMenu("nav_back");
            if (back != null) back.Enabled = main.ViewManager.CanMoveBack;
            ToolStripItem next = main.NavigationMenu.GetMenu("nav_next");
            if (next != null) next.Enabled = main.ViewManager.CanMoveNext;
        }

        public static void Dispose()
        {
            menuNodes = new ISEItemNode[0];
        }
    }
}
