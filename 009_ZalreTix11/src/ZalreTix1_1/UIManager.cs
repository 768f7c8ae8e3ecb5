using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;
using SEInterfaces.MsgBox.NewUI;
using ZalreTix1_1.UI;
using ZalreTix1_1.UI.Boxes;

namespace ZalreTix1_1
{
    /// <summary>
    /// Builds the program's windows: the main window (a SkinnableBox holding SEUIMain), the box
    /// for dialog contents, and a window around a control.
    /// </summary>
    public static class UIManager
    {
        public static IDynamicFormContainer CreateUI()
        {
            SkinnableBox box = new SkinnableBox();
            SEUIMain main = new SEUIMain();
            box.ClientSize = new Size(main.Width + 4, main.Height + 35);
            box.Content = main;
            main.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            box.Text = LocalizedString.Get("Title.SE");
            return box;
        }

        public static IDynamicFormContainer GetDialogBoxContainerForm()
        {
            SkinnableBox box = new SkinnableBox();
            box.StartPosition = FormStartPosition.CenterScreen;
            return box;
        }

        /// <summary>
        /// A window around the control, sized to it, titled by the text key.
        /// </summary>
        public static Form EmbedUserControl(Control control, string titleKey)
        {
            return EmbedUserControl2(control, titleKey, control.Size);
        }

        public static Form EmbedUserControl2(Control control, string titleKey, Size size)
        {
            SkinnableBox box = new SkinnableBox();
            box.Text = LocalizedString.Get(titleKey);
            box.StartPosition = FormStartPosition.CenterScreen;
            box.ClientSize = new Size(size.Width + 4, size.Height + 35);
            control.Size = size;
            box.Content = control;
            return box;
        }
    }
}
