using System.Windows.Forms;
using Com.EltaNex.Common.UI;

namespace CustomUIControls
{
    /// <summary>
    /// A form that can flash its window until the user activates it.
    /// </summary>
    public class FlashForm : Form
    {
        public void StartFlash()
        {
            this.StartFlash(false);
        }

        public void StartFlash(bool always)
        {
            if (this.IsHandleCreated)
                WindowsFlasher.Get(this).StartFash(always);
            else
                this.Shown += delegate { WindowsFlasher.Get(this).StartFash(always); };
        }
    }
}
