/*
 * Update action whose execution only shows a fixed greeting in a message box.
 */
using System.Windows.Forms;

using Com.EltaNex.Updater;

namespace UpdaterAction.Actions
{
    public class HelloWorld
        :UpdateAction
    {
        public override void Execute(UpdaterInterfaces.UpdateContext context)
        {
            // Blocks the calling thread until the user closes the dialog.
            MessageBox.Show("Hello the world");
        }
    }
}
