/*
 * Lets a panel expose a settable header caption and header image.
 */
using System.Windows.Forms;
using System.Drawing;

namespace ZalreTix.Client.UIAdapters.WinForms
{
    public interface ICustomPanel
    {
        string HeaderText { get; set; }
        Image HeaderImage { get; set; }
    }
}
