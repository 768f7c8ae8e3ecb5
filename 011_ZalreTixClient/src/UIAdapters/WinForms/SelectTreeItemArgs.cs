using System;

namespace ZalreTix.Client.UIAdapters.WinForms
{
    /// <summary>
    /// Carries the tree node that a list view asks to have selected.
    /// </summary>
    public class SelectTreeItemArgs : EventArgs
    {
        public SelectTreeItemArgs(ISEItemNode node)
        {
            Node = node;
        }
        public ISEItemNode Node;
    }
}
