/*
 * Contract for objects that produce a Windows Forms form through Embed.
 */
using System.Windows.Forms;

namespace SEInterfaces.MsgBox.NewUI {
    public interface IUIEmbedable {
        Form Embed();
    }
}
