/*
 * Declares a pane contract with a settable current UI element and load and unload operations.
 */
using Com.EltaNex.UI;

namespace Com.EltaNex.Applications.Panes
{
    public interface ITabPane
    {
        IUIElement Current
        {
            get;
            set;
        }
        void LoadPane();
        void UnLoadPane();
    }
}
