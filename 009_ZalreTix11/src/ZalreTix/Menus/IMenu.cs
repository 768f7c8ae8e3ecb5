/*
 * Describes a menu that takes added tool strip items, exposes them, raises Opening, and offers
 * Control-style InvokeRequired/Invoke for thread marshalling.
 */
using System.Windows.Forms;

namespace ZalreTix.Menus
{
    public interface IMenu
    {
        #region Win32
        bool InvokeRequired { get; }
        void Invoke(MethodInvoker method);
        #endregion

        void AddItem(ToolStripItem item);

        ToolStripItemCollection Items { get; }

        event System.EventHandler Opening;
    }
}
