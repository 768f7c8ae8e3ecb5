/*
 * Wraps a PMDocument as a not-synchronized document node and makes itself the node recorded in the
 * document's Tag.
 */
using ZalreTix.Client.PM;
using ZalreTix.NSExtension.Helper;

namespace ZalreTix.NSExtension.Nodes
{
    class ExNotSyncDocument : ExDocumentNode
    {
        public ExNotSyncDocument(PMDocument pmDocument)
        {
            this.pmDocument = pmDocument;
            // Any previous node held in the Tag is unregistered first, so only this node stays
            // attached to the document.
            if (this.pmDocument.Tag != null && this.pmDocument.Tag is IExNode)
                ((IExNode)this.pmDocument.Tag).UnRegisterEvent();
            this.pmDocument.Tag = this;

            deserializer = new FolderDeserializer(this);
            m_drag_drop_helper = new DragDropHelper(this);
            PMObject.Tag = this;
        }

        #region EDC Section
        public override SEItemNodeType NodeType
        {
            get
            {
                return SEItemNodeType.NotZalreTixDocument;
            }
        }
        #endregion
        
        public void Delete()
        {
            base.Delete();
            // After the base delete, the Tag link is cleared so the document no longer refers to
            // the removed node.
            if (PMObject != null)
                PMObject.Tag = null;
        }
    }
}
