using System.Windows.Forms;

namespace ZalreTix1_1.UI.Command
{
    /// <summary>
    /// A utility class to create commands
    /// </summary>
    public class SEUICommandFactory
    {
        /// <summary>
        /// Created once when the type is initialised and shared through Instance.
        /// </summary>
        private static readonly SEUICommandFactory instance = new SEUICommandFactory();
        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static SEUICommandFactory Instance
        {
            get { return instance; }
        }
        /// <summary>
        /// Creates the command.
        /// </summary>
        /// <param name="commandName">Name of the command.</param>
        /// <param name="uiMain">The ui main.</param>
        /// <returns></returns>
        public SEUICommand CreateCommand(string commandName, SEUIMain uiMain, Form parentForm)
        {
            // Names are matched exactly and case-sensitively. A menu name with no case here gets
            // an EmptyCommand, never null.
            switch (commandName)
            {
                //On the document items
                case "grp_chk_out_file":
                    return new ShowCheckOutFilesCmd(uiMain);
                //help commands
                case "help_find_update":
                    // Instance is this same shared object, so this is the same as calling
                    // CreateUpdate directly.
                    return Instance.CreateUpdate();
                case "help_tips":
                    return CreateShowTips(parentForm);
                case "help_quick_start":
                    return CreateQuickStart(uiMain);
                case "help_user_guide":
                    return CreateUserGuide(uiMain);
                case "help_find_user":
                    //For the moment, the FindUser command is the same as the FindUpdate command
                    return CreateUpdate();
                case "help_upgrade":
                    return CreateUpgrade();
                case "help_about":
                    // Reads uiMain.Explorer here, so uiMain must not be null for "help_about".
                    return CreateShowAbout(uiMain.Explorer);
                case "help_license":
                    return CreateShowLicense(uiMain);

                //the tools commands
                case "tools_configuration":
                    return new ShowConfigurationCmd(uiMain);
                //Notification configuration
                case "tools_configuration_notif":
                    return new ShowNotificationCmd(uiMain);
                //Notification log
                case "tools_log_notif":
                    return new ShowNotifLogCmd(uiMain);
                case "tools_transfer":
                    return new ShowTransferCmd(uiMain);
                case "tools_monitor":
                    // The only command here built without uiMain.
                    return new ShowMonitoringCmd();
                case "tools_report":
                    return new BugReportCmd(uiMain);

                //the contact commands
                case "contact_find":
                    return new FindUsersCmd(uiMain);
                case "contact_conference":
                    return new ShowConferenceCmd(uiMain);

                //the group commands
                case "grp_find":
                    return new FindGroupsCmd(uiMain);
                case "grp_new":
                    return new NewCroupCmd(uiMain);
                default:
                    return new EmptyCommand();
            }
        }

        /// <summary>
        /// Creates ShowTipsCmd command
        /// </summary>
        /// <param name="parentForm">specify the parent of the tip</param>
        /// <returns></returns>
        public SEUICommand CreateShowTips(Form parentForm)
        {
            return new ShowTipsCmd(parentForm);
        }

        /// <summary>
        /// Creates QuickStartCmd
        /// </summary>
        /// <returns></returns>
        public SEUICommand CreateQuickStart(SEUIMain main)
        {
            // Both guides use QuickStartCmd and differ only in the file name and the two script
            // names passed in.
            return new QuickStartCmd(main, "Quick_Guide.pdf", "getQSSHA.php", "getQS.php");
        }

        /// <summary>
        /// Creates UserGuideCmd
        /// </summary>
        /// <returns></returns>
        public SEUICommand CreateUserGuide(SEUIMain main)
        {
            return new QuickStartCmd(main, "UserGuide.pdf", "getSHA.php", "getUserGuide.php");
        }

        /// <summary>
        /// Creates UpdateCmd.
        /// </summary>
        /// <returns></returns>
        public SEUICommand CreateUpdate()
        {
            return new UpdateCmd();
        }

        /// <summary>
        /// Creates UpgradeCmd.
        /// </summary>
        /// <returns></returns>
        public SEUICommand CreateUpgrade()
        {
            return new UpgradeToProCmd();
        }

        /// <summary>
        /// Creates ShowAbout.
        /// </summary>
        /// <returns></returns>
        public SEUICommand CreateShowAbout(ZalreTix1_1.Explorer.ExplorerManager explorerManager)
        {
            return new ShowAboutCmd(explorerManager);
        }

        /// <summary>
        /// Creates ShowLicense.
        /// </summary>
        /// <returns></returns>
        public SEUICommand CreateShowLicense(Control parent)
        {
            return new ShowLicenseCmd(parent);
        }
    }
}
