using System.Windows.Forms;
using Com.EltaNex.Common.FolderService;

namespace UILogic
{
    /// <summary>
    /// The UI logic objects of the program: one each for documents, groups and users; a folder
    /// logic per window (its container marshals to the window's thread and owns its dialogs).
    /// </summary>
    public static class UILogicSingleton
    {
        private static readonly object syncRoot = new object();
        private static DocumentLogic documentLogic;
        private static GroupLogic groupLogic;
        private static UserLogic userLogic;

        public static DocumentLogic GetDocumentLogic()
        {
            lock (syncRoot)
                return documentLogic ?? (documentLogic = new DocumentLogic());
        }

        public static GroupLogic GetGroupLogic()
        {
            lock (syncRoot)
                return groupLogic ?? (groupLogic = new GroupLogic());
        }

        public static UserLogic GetUserLogic()
        {
            lock (syncRoot)
                return userLogic ?? (userLogic = new UserLogic());
        }

        public static FolderLogic GetFolderLogic(UISource source, Control container)
        {
            FolderLogic logic = new FolderLogic();
            logic.ControlContainer = container;
            return logic;
        }
    }
}
