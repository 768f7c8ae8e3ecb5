using System;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using ZalreTix.Client.Commands;
using ZalreTix.Commands.Static;

namespace ZalreTix.Menus
{
    /// <summary>
    /// The main window's menu: the navigation entries (nav_back, nav_next, nav_parent) the view loader and
    /// SEUIMain keep current, then the window's commands under the names and texts of the desktop's menu
    /// (menus.xml). One line an entry: name, text (a message key), command.
    /// </summary>
    public class WindowMenu : MenuStrip, IMenu
    {
        public WindowMenu(SESrv seSrv)
        {
            Name = "windowMenu";
            // entries the window's width does not hold go to a next row (a menu strip hides them)
            LayoutStyle = ToolStripLayoutStyle.Flow;
            Add(Items, "nav_back", "Menu.Back.Document", new BackCmd());
            Add(Items, "nav_next", "Button.Next", new NextCmd());
            Add(Items, "nav_parent", "Menu.ParentFolder", new ParentFolderCmd());

            ToolStripItemCollection grp = AddMenu("grp", "Menu.Groups");
            Add(grp, "grp_new", "Menu.New.Group", new CreateWorkGroupCmd());
            Add(grp, "grp_find", "Menu.Find.Group", new FindWorkGroupCmd());
            Add(grp, "grp_find_file", "Menu.Find.File", new FindDocumentCmd());
            Add(grp, "grp_chk_out_file", "Menu.ChkOutFiles", new FileCheckedOutCmd());

            ToolStripItemCollection contact = AddMenu("contact", "Menu.Contacts");
            Add(contact, "contact_find", "Menu.Find.User", new FindContactCmd());
            Add(contact, "contact_conference", "Menu.Conference", new ChatCmd());

            ToolStripItemCollection tools = AddMenu("tools", "Menu.Tools");
            Add(tools, "tools_configuration", "Menu.Configuration", new ShowConfigCmd("ShowConfigCmd"));
            Add(tools, "tools_configuration_notif", "Menu.Notifications", new ShowConfigNotifCmd());
            Add(tools, "tools_log_notif", "Menu.NotificationsLog", new ShowNotifListCmd());
            Add(tools, "tools_transfer", "Menu.Transfert", new ShowTransfertCmd(seSrv));
            Add(tools, "tools_monitor", "Menu.Monitoring", new ShowMonitoringCmd());
            Add(tools, "tools_report", "Menu.BugReport", new ShowBugReportCmd());

            ToolStripItemCollection help = AddMenu("help", "Menu.Help");
            Add(help, "help_user_guide", "Menu.UserGuide", new ShowPdfCmd(seSrv.ZalreTixForm, "UserGuide.pdf", "getSHA.php", "getUserGuide.php"));
            Add(help, "help_quick_start", "Menu.QuickStart", new ShowPdfCmd(seSrv.ZalreTixForm, "Quick_Guide.pdf", "getQSSHA.php", "getQS.php"));
            Add(help, "help_tips", "Menu.Tips", new ShowTipsCmd(seSrv));
            Add(help, "help_find_update", "Menu.Update", new ShowUpdaterCmd());
            Add(help, "help_upgrade", "Menu.Upgrade", new ShowUpgrade2ProCmd());
            Add(help, "help_license", "Menu.License", new ShowLicenseCmd(seSrv.ZalreTixForm));
            Add(help, "help_about", "Menu.About", new ShowAboutCmd());
        }

        /// <summary>
        /// A menu entry named <paramref name="name"/> running the command when clicked; an error it raises is
        /// shown to the user.
        /// </summary>
        public static ToolStripItem Add(ToolStripItemCollection items, string name, string text, ISECommand command)
        {
            ToolStripItem item = items.Add(LocalizedString.Get(text), null, delegate
            {
                try
                {
                    command.Execute(null);
                }
                catch (Exception ex)
                {
                    SESrv.Instance.Prompt.ShowError(ex, false);
                }
            });
            item.Name = name;
            return item;
        }

        private ToolStripItemCollection AddMenu(string name, string text)
        {
            ToolStripMenuItem menu = new ToolStripMenuItem(LocalizedString.Get(text)) { Name = name };
            AddItem(menu);
            return menu.DropDownItems;
        }

        #region IMenu
        public void Invoke(MethodInvoker method)
        {
            base.Invoke(method);
        }

        public void AddItem(ToolStripItem item)
        {
            Items.Add(item);
        }

        /// <summary>The menu opens (one of its entries is activated).</summary>
        public event EventHandler Opening
        {
            add { MenuActivate += value; }
            remove { MenuActivate -= value; }
        }
        #endregion
    }
}
