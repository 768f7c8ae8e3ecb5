/*
 * Lists the documents the local peer has checked out, as a virtual folder. An empty Id covers
 * every group and folder; otherwise the node is scoped to the group or folder that Object wraps.
 * GetChildren asks the document service for the checked-out documents under Id and wraps each one
 * as a DocumentNode. IsValidChild applies the same peer and scope tests to nodes offered from
 * outside, so the two should stay in step.
 */
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.UI.NextUI;

namespace ZalreTix1_1.Explorer.Nodes.Grp
{
	public class NotSyncDocumentNode : UIItemFolder
	{

        /// <summary>
        /// Stays null until Columns is first read. After that the same list instance is returned on
        /// every read, so a change made by a caller shows up on later reads.
        /// </summary>
        private List<UIColumnType> columns = null;
        #region Public Properties

        public override IEnumerable<string> GetNodeGroupingTypes()
        {
            return GroupNode.GroupingTypes();
        }

        public NotSyncDocumentNode(Com.EltaNex.Common.VirtualSpaceService.ISEObject fsObject) : base(fsObject)
		{
		}

        public NotSyncDocumentNode() : base()
        {
        }

        public override IList<UIColumnType> Columns
        {
            get
            {
                if(columns == null)
                {
                    columns = new List<UIColumnType>();                   
                    columns.AddRange(ColumnPropertiesHelper.GetFolderColumns());
                    // Appended after the shared folder columns, so the last check-in date is the
                    // final column.
                    columns.Add(UIColumnType.COLTYPE_DATE_LAST_CHECKIN);
                }
                return columns;
            }
        }

        public override UIColumnProperty GetColumnProperty(UIColumnType colType)
        {
            // Pas besoin de cache pour un répertoire virtuel il n'y a pas d'info partager 
            return ColumnPropertiesHelper.GetFolderColumnProperty(colType);
        }

        public override bool UseGrouping
        {
            // Grouping is off for this node, whatever GetNodeGroupingTypes returns.
            get { return false; }
        }

        #endregion

        #region Overrides of UIItemNode

        public override Com.EltaNex.UI.NodeType NodeType
		{
			get { return Com.EltaNex.UI.NodeType.NODETYPE_NOT_SYNC_DOCUMENTS; }
		}

		public override bool IsValidChild(UIItemNode node)
		{
            bool ret = false;
            if (null != node)
            {
                if (node is DocumentNode)
                {
                    DocumentNode docNode = (DocumentNode)node;
                    // The document must be checked out and the checkout must belong to this peer;
                    // a document checked out by another peer is refused before any scope test.
                    if (docNode.Document.IsCheckedOut && docNode.Document.IsCheckOutByPeer(Com.EltaNex.Common.Global.Data.PeerId))
                    {
                        // Scope tests in order: an empty Id accepts the document outright.
                        // Otherwise Object must be a group whose Id equals the document's GroupId,
                        // or a folder whose Id equals its FolderId.
                        if (Id == Guid.Empty)
                        {
                            ret = true;
                        }
                        else if (Object is Com.EltaNex.Common.GroupService.IGroup &&
                            Id == docNode.Document.GroupId)
                        {
                            ret = true;
                        }
                        else if (Object is Com.EltaNex.Common.FolderService.IFolder &&
                            Id == docNode.Document.FolderId)
                        {
                            ret = true;
                        }
                    }
                }
            }
			return ret;
		}

		/// <summary>
		/// Retourne les documents extraits
		/// </summary>
		protected override IList<UIItemNode> GetChildren(UIChildrenType childrenType)
		{
            List<UIItemNode> ret = new List<UIItemNode>();
            // Only data children are produced; any other children type gets an empty list.
            if (childrenType == UIChildrenType.CHILDREN_DATA)
            {
                List<Com.EltaNex.Common.DocumentService.IDocument> docs = new List<Com.EltaNex.Common.DocumentService.IDocument>();

                // docs starts empty and the service adds the checked-out documents found under Id
                // to it.
                ExplorerManager.DocumentService.FindCheckedOutDoc(docs, Id);

                foreach (Com.EltaNex.Common.DocumentService.IDocument doc in docs)
                {
                    ret.Add(DocumentNode.CreateItem(doc));
                }
            }

            return ret;
		}

		#endregion
	}
}
