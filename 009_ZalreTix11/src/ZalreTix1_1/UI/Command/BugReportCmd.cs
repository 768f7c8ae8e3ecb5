/*
 * Menu command that hands bug reporting to the service behind SEUIMain.
 */
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.Db;
using Com.EltaNex.Common.Db.Access;
using ZalreTix1_1.UI.Views;
using Com.EltaNex.Common.ToolBox;

namespace ZalreTix1_1.UI.Command
{
    class BugReportCmd : SEUICommand
    {
        private readonly SEUIMain seMain;

        public BugReportCmd(SEUIMain seMain)
        {
            this.seMain = seMain;
        }

        /// <summary>
        /// Delegates entirely to seMain.Service.ReportBug.
        /// </summary>
        public override void Execute()
        {
            seMain.Service.ReportBug();
        }
    }
}
