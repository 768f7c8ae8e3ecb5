/*
 * Declares a list view contract that initializes from a UIItemFolder and refreshes with load
 * arguments, and exposes the WinForms ListView and its small and large image lists.
 */
using System.Windows.Forms;

namespace Com.EltaNex.Common.UI.NextUI
{
    public interface IListView
    {
        void OnLoadDynamicMenus(ItemSelectedEventArgs args2);
        void Init(UIItemFolder folder, bool force);
        ImageList SmallImageList { get; }
        ImageList LargeImageList { get; }
        UIItemFolder ItemFolder { get; }
        ListView ListView { get; }
        bool RefreshView(LoadViewEventArgs arg);
    }
}
