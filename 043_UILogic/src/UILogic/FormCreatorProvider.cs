/*
 * Holds the application's main window and the form creator in static fields; FormCreator returns
 * null until Init has been called, and Init accepts any value, null included.
 */
using SEInterfaces;
using System.Windows.Forms;

namespace UILogic
{
    public static class FormCreatorProvider
    {
        private static IFormCreator formCreator;

        private static Form mainWindow;

        public static Form MainWindow
        {
            get { return mainWindow; }
            set { mainWindow = value; }
        }
        public static void Init(IFormCreator creator)
        {
            FormCreatorProvider.formCreator = creator;
        }

        public static IFormCreator FormCreator
        {
            get { return formCreator; }
        } 
    }
}
