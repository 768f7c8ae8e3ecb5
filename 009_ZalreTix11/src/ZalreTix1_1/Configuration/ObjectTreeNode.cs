using TaskBarNotifier;

namespace ZalreTix1_1.Configuration
{
    /// <summary>
    /// Class de base permettant d'obtenir un noeud de TreeView possédant un objet associé
    /// </summary>
    public class ObjectTreeNode : SyncTreeNode
    {
        /// <summary>
        /// Le membre contenant l'objet associé
        /// </summary>
        private object associatedObject;

        /// <summary>
        /// Propriété permettant de récupérer l'objet associé
        /// </summary>
        public object AssociatedObject
        {
            // Holds the NotificationItem for nodes built from the configuration; the root node has
            // none.
            get { return associatedObject; }
            set { associatedObject = value; }
        }

        /// <summary>
        /// Constructeur par défault
        /// </summary>
        /// <param name="text"></param>
        /// <param name="imageIndex"></param>
        /// <param name="selectedImageIndex"></param>
        public ObjectTreeNode(string text, int imageIndex, int selectedImageIndex)
            : base(text, imageIndex, selectedImageIndex)
        { }

        /// <summary>
        /// Constructeur par défault
        /// </summary>
        /// <param name="text"></param>
        /// <param name="children"></param>
        public ObjectTreeNode(string text, SyncTreeNode[] children)
            : base(text, children)
        { }

        /// <summary>
        /// Constructeur par défault
        /// </summary>
        /// <param name="text"></param>
        public ObjectTreeNode(string text)
            : base(text)
        { }

        /// <summary>
        /// Constructeur par défault
        /// </summary>
        public ObjectTreeNode()
            : base()
        { }
    }
}
