/*
 * Wraps a WinForms ListView that shows one item node. It is set up through Init, refreshed from
 * view-load arguments, and both raises and receives tree-selection events.
 */
using System;
using System.Windows.Forms;

namespace ZalreTix.Client.UIAdapters.WinForms
{
    public interface IListView
    {
        event EventHandler<SelectTreeItemArgs> SelectTreeItem;

        void OnLoadDynamicMenus(SEItemSelectedEventArgs args2);

        ImageList SmallImageList { get; }

        ISEItemNode ItemNode { get; }
        void Init(ISEItemNode folder, bool force);

        void RefreshView(LoadViewEventArgs args);
        ListView ListView { get; }

        void OnSelectTree(SelectTreeItemArgs args);
    }
}
