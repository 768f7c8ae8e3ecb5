using System.Windows.Forms;

namespace Com.EltaNex.Common.UI.NextUI
{
    /// <summary>
    /// A double-buffered ListView that filters out the erase background notification.
    /// </summary>
    public class ListViewNF : ListView
    {
        public ListViewNF()
        {
            DoubleBuffered = true;
            // Without this style, OnNotifyMessage is never called.
            SetStyle(ControlStyles.EnableNotifyMessage, true);
      
        }
        protected override void OnNotifyMessage(Message m)
        {
            // Only this one message is held back from the base notification; every other message
            // passes through.
            if (m.Msg != 0x14)
            {
                base.OnNotifyMessage(m);
            }

        }
    }

}
