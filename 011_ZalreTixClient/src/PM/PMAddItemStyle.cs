namespace ZalreTix.Client.PM
{
    /// <summary>
    /// Where a new item is shown (tree, list) and whether its tree node is selected.
    /// </summary>
    public class PMAddItemStyle
    {
        private readonly string target;
        private readonly bool selectTreeNode;

        public PMAddItemStyle(bool tree, bool list, bool selectTreeNode)
        {
            this.target = (tree ? "tree" : string.Empty) + (list ? ";list" : string.Empty);
            this.selectTreeNode = selectTreeNode;
        }

        public string Target
        {
            get { return target; }
        }

        public bool SelectTreeNode
        {
            get { return selectTreeNode; }
        }
    }
}
