using System.Collections.Generic;
using ZalreTix.Client.PM;

namespace ZalreTix.Client.UIAdapters.WinForms
{
    /// <summary>
    /// What a context menu manager needs from a list view: the nodes selected in it.
    /// </summary>
    public abstract class ListViewCtxMenu
    {
        public abstract IList<ISEItemNode> SelectedNodes { get; }
    }

    /// <summary>
    /// A context menu item's verb and the nodes it acts on.
    /// </summary>
    public class SEMenuItemClickArgs
    {
        private readonly PMMenuVerb data;
        private readonly IList<ISEItemNode> itemNodes;

        public SEMenuItemClickArgs(PMMenuVerb data, IList<ISEItemNode> itemNodes)
        {
            this.data = data;
            this.itemNodes = itemNodes;
        }

        public PMMenuVerb Data
        {
            get { return data; }
        }

        public IList<ISEItemNode> ItemNodes
        {
            get { return itemNodes; }
        }
    }
}
