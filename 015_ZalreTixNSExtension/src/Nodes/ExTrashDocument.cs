/*
 * A document node for an item in the trash, reported with the TrashDocument node type and built
 * entirely by the base document node.
 */
using System;
using ZalreTix.Client.PM;
using ZalreTix.NSExtension.Helper;
using ZalreTix.NSExtension.Helper.Cache;

namespace ZalreTix.NSExtension.Nodes
{
    class ExTrashDocument : ExDocumentNode
    {
        public ExTrashDocument(PMDocument pmDocument)
            : base(pmDocument)
        { }

        #region EDC Section
        public override SEItemNodeType NodeType
        {
            get
            {
                return SEItemNodeType.TrashDocument;
            }
        }
        #endregion

        /// <summary>
        /// Valid only while connected and while the document is still deleted, so restoring it
        /// invalidates this node. Errors are logged and count as invalid.
        /// </summary>
        public override Boolean IsValid()
        {
            try
            {
                return ExplorerSrv.Instance.ConnectionOpened && PMObject.IsDeleted;
            }
            catch (Exception e)
            {
                NLogger.Log(e);
                return false;
            }
        }
    }
}
