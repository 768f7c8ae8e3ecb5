using System.Windows.Forms;

namespace Com.EltaNex.Common.UI.NextUI
{
    /// <summary>
    /// Tree view drawn with double buffering that also ignores background erase messages to reduce
    /// flicker.
    /// </summary>
    public class TreeViewNF : TreeView
    {
        public TreeViewNF(): base()
        {
            // use double buffering instead of NF, Vista only
            this.DoubleBuffered = true;

            // Needed for OnNotifyMessage to be called at all.
            this.SetStyle(ControlStyles.EnableNotifyMessage, true);
        }

        /// When using the Aero rendering of the tree view, the nodes sometimes
        /// display small graphical glitches when the selection is changing. 
        /// refer to http://support.microsoft.com/kb/940129/en-us for more information about this bug
        protected override void OnNotifyMessage(Message m)
        {
            // Erase-background messages are not passed on.
            if (m.Msg != 0x14) //0x14 = WM_ERASEBKGND  
            {
                base.OnNotifyMessage(m);
            }
        }
    }
}
