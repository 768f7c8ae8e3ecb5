/*
 * Converts shell items to and from the PM client objects and supplies child lists for each kind of
 * container node. Serialize writes a node type, the object Id and, for releases, the document Id.
 * DeserializeChild reads those fields back in the same order and looks the object up in the
 * PMZalreTix.Root caches. It returns the node already held in ItemNode or Tag, or builds a new
 * history or check-outs node. The GetChildren overloads load a container's collections and wrap
 * each item in a node. Deserialization and listing need an open connection and give null or an
 * empty list on failure.
 */
namespace ZalreTix.NSExtension.Nodes
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    using ZalreTix.Client;
    using ZalreTix.Client.PM;
    using ZalreTix.NSExtension.Helper;
    using ZalreTix.NSExtension.Helper.Cache;
    using ZalreTix.NSExtension.Helper.Icon;

    using GalleNia.EZNamespaceExtensions;

    internal class FolderDeserializer
    {
        /// <summary>
        /// The item whose children are handled. DeserializeChild checks it for stored histories,
        /// and the group overload of GetChildren refreshes its root folder after a connection
        /// error.
        /// </summary>
        private readonly NSEItem parentItem;

        public FolderDeserializer(NSEItem parentItem)
        {
            this.parentItem = parentItem;
        }

        public void Serialize(IExNode node, BinaryWriter writer)
        {
            // Nodes without a PM object write nothing, so no type can be read back for them.
            if (node == null || node.PMObject == null)
            {
                return;
            }

            try
            {
                // The field order must match DeserializeChild: an Int32 node type, then the Id as
                // a string. BinaryWriter length-prefixes strings, and a Guid string is 36
                // characters, so a plain record is 4 + 37 = 41 bytes. A release record is 4 + 37 +
                // 37 = 78 bytes.
                writer.Write((int)node.NodeType);

                writer.Write(node.PMObject.Id.ToString());
            
                if (node is ExReleaseNode)
                {
                    // DeserializeChild reads this document Id into releaseId and passes it, with
                    // the node's own Id, to GetCachedRelease.
                    writer.Write(((PMRelease)node.PMObject).DocumentId.ToString());
                }
            }
            catch(Exception ex)
            {
                // Write errors are only logged. The writer may keep a partly written record, which
                // the reader will then fail on and turn into null.
                NLogger.Log(ex);
            }
        }

        /// <summary>
        /// Десереализация подчиненного объекта
        /// </summary>
        public NSEItem DeserializeChild(BinaryReader reader)
        {
            // Stays null unless a branch finds the object. Null is therefore returned for unknown
            // types, objects missing from the cache, a closed connection and any failure.
            var nefNode = (NSEItem)null;

            try
            {
                // One lock on the type object makes every DeserializeChild call, across all
                // instances, read and query the caches one at a time.
                lock (typeof(FolderDeserializer))
                {
                    //получение типа объекта
                    var type = (SEItemNodeType)reader.ReadInt32();

                    // The type is read before the connection check. When offline only those four
                    // bytes are consumed and null is returned.
                    if (ExplorerSrv.Instance.ConnectionOpened)
                    {

                        // Any error from here on is swallowed and yields null with no message.
                        // This covers a malformed Guid string, which makes the Guid constructor
                        // throw FormatException, and any cache lookup that fails.
                        try
                        {
                            //получение идентификатора объекта
                            var id = new Guid(reader.ReadString());
                            if (type == SEItemNodeType.FolderType)
                            {
                                var pmFolder = PMZalreTix.Root.GetChachedPMFolder(id);
                                if (pmFolder != null)
                                {
                                    // The cached object's existing node is returned, so the shell
                                    // gets the same instance that GetChildren listed. The as-cast
                                    // gives null if ItemNode holds a different node type.
                                    nefNode = pmFolder.ItemNode as ExFolderNode;
                                }
                            }
                            else if (type == SEItemNodeType.Document)
                            {
                                var pmDocument = PMZalreTix.Root.GetCachedPMDocument(id);
                                if (pmDocument != null)
                                {
                                    nefNode = pmDocument.ItemNode as ExDocumentNode;
                                }
                            }
                            else if (type == SEItemNodeType.NotSyncDocument)
                            {
                                var pmDocument = PMZalreTix.Root.GetCachedPMDocument(id);
                                if (pmDocument != null)
                                {
                                    // Not-synchronized documents keep their node in Tag rather
                                    // than ItemNode, matching the PMNotSyncDocument overload of
                                    // GetChildren.
                                    nefNode = pmDocument.Tag as ExNotSyncDocument;
                                }
                            }
                            else if (type == SEItemNodeType.Release)
                            {
                                var releaseId = new Guid(reader.ReadString());
                                var pmRelease = PMZalreTix.Root.GetCachedRelease(id, releaseId);
                                if (pmRelease != null)
                                {
                                    nefNode = pmRelease.ItemNode as ExReleaseNode;
                                }
                            }
                            else if (type == SEItemNodeType.Proj2home)
                            {
                                // For this type the Id is a group Id, and the node returned is
                                // that group's recycle bin.
                                var pmGroup = PMZalreTix.Root.PMGroups[id];
                                if (pmGroup != null)
                                {
                                    nefNode = pmGroup.RecycleBin.ItemNode as ExRecycleBin;
                                }
                            }
                            else if (type == SEItemNodeType.TrashFolderType)
                            {
                                // Trash folders and trash documents are looked up in their own
                                // trash caches, not the regular folder and document caches.
                                var pmFolder = PMZalreTix.Root.GetChachedPMTrashFolder(id);
                                if (pmFolder != null)
                                {
                                    nefNode = pmFolder.ItemNode as ExTrashFolder;
                                }
                            }
                            else if (type == SEItemNodeType.TrashDocumentType)
                            {
                                var pmDocument = PMZalreTix.Root.GetCachedPMTrashDocument(id);
                                if (pmDocument != null)
                                {
                                    nefNode = pmDocument.ItemNode as ExTrashDocument;
                                }
                            }
                            else if (type == SEItemNodeType.DocumentVersion)
                            {
                                // A history entry is restored only when the parent implements
                                // IHistoryManageable and reports the Id as one of its stored
                                // histories. A new ExHistoryNode is built each time.
                                var manageable = parentItem as IHistoryManageable;

                                //если хранимая история
                                if (manageable != null && manageable.Exists(id))
                                {
                                    var pmHistory = PMZalreTix.Root.GetCachedPMDocument(id);
                                    if (pmHistory != null)
                                    {
                                        nefNode = new ExHistoryNode(pmHistory);
                                    }
                                }
                            }
                            else if (type == SEItemNodeType.CheckOutsType)
                            {
                                // Check-outs can belong to a group or a folder. The group
                                // collection is tried first, and the folder cache only when no
                                // group matches the Id. The result is always a new ExCheckOuts
                                // node.
                                var pmGroup = PMZalreTix.Root.PMGroups[id];
                                if (pmGroup != null)
                                {
                                    nefNode = new ExCheckOuts(pmGroup);
                                }
                                else
                                {
                                    var pmFolder = PMZalreTix.Root.GetChachedPMFolder(id);
                                    if (pmFolder != null)
                                    {
                                        nefNode = new ExCheckOuts(pmFolder);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            nefNode = null;
                        }
                    }
                }
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                nefNode = null;
            }
            catch (System.IO.IOException)
            {
                nefNode = null;
            }
            catch (Exception ex)
            {
                NLogger.Log(ex);

                MessageBoxHelper.ShowError(ex);
                nefNode = null;
            }

            return nefNode;
        }

        /// <summary>
        /// Подготовка к выводу реализаций
        /// </summary>
        public ArrayList GetChildren(PMNotSyncDocument pmNotSync, GetChildrenEventArgs e)
        {
            var arrList = new ArrayList();
            try
            {
                if (ExplorerSrv.Instance.ConnectionOpened)
                {

                    // Only documents are listed. A request for folders alone returns an empty
                    // list.
                    if ((e.ChildrenType & SEChildrenType.Documents) == SEChildrenType.Documents)
                    {
                        pmNotSync.Documents.LoadItems(false);
                        foreach (PMDocument document in pmNotSync.Documents)
                        {
                            if (!document.IsDeleted)
                            {
                                // Deleted documents are skipped. A node already stored in Tag is
                                // reused; otherwise a new ExNotSyncDocument is added.
                                if (document.Tag == null)
                                {
                                    arrList.Add(new ExNotSyncDocument(document));
                                }
                                else
                                {
                                    arrList.Add(document.Tag);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                // On a remoting error the list is emptied, so the shell never receives a partial
                // listing. Other errors are also logged.
                arrList.Clear();
            }
            catch (Exception ex)
            {
                arrList.Clear();
                NLogger.Log(ex);
            }

            return arrList;
        }

        /// <summary>
        /// Подготовка к выводу реализаций
        /// </summary>
        public ArrayList GetChildren(PMGroup pmGroup, GetChildrenEventArgs e)
        {
            var arrList = new ArrayList();
            try
            {
                if (ExplorerSrv.Instance.ConnectionOpened)
                {

                    // Nothing is listed when offline or for a null or non-browsable group.
                    if (pmGroup != null)
                    {
                        if (pmGroup.Browsable)
                        {
                            if ((e.ChildrenType & SEChildrenType.Folders) == SEChildrenType.Folders)
                            {
                                pmGroup.GroupContent.Folders.LoadItems(false);
                                foreach (PMFolder pmFolder in pmGroup.GroupContent.Folders)
                                {
                                    // Deleted folders are skipped. An existing ItemNode is reused
                                    // so each folder keeps one node across listings, and a new
                                    // ExFolderNode is made only when none exists.
                                    if (!pmFolder.IsDeleted)
                                    {
                                        //получаем узел для папки
                                        if (pmFolder.ItemNode == null)
                                        {
                                            arrList.Add(new ExFolderNode(pmFolder));
                                        }
                                        else
                                        {
                                            arrList.Add(pmFolder.ItemNode);
                                        }
                                    }
                                }
                                //добавляем корзину
                                var recycleBin = pmGroup.RecycleBin;
                                // The group's recycle bin is appended after its folders. It
                                // appears only when folders are requested, and it is added even
                                // when the group has no folders. Its node is reused once created.
                                if (recycleBin.ItemNode == null)
                                {
                                    arrList.Add(new ExRecycleBin(pmGroup.RecycleBin));
                                }
                                else
                                {
                                    arrList.Add(recycleBin.ItemNode);
                                }
                            }

                            // Folders and documents are tested as separate flags. A request
                            // carrying both gives folders, then the recycle bin, then documents.
                            if ((e.ChildrenType & SEChildrenType.Documents) == SEChildrenType.Documents)
                            {
                                pmGroup.GroupContent.Documents.LoadItems(false);
                                foreach (PMDocument document in pmGroup.GroupContent.Documents)
                                {
                                    if (!document.IsDeleted)
                                    {
                                        if (document.ItemNode == null)
                                        {
                                            arrList.Add(new ExDocumentNode(document));
                                        }
                                        else
                                        {
                                            arrList.Add(document.ItemNode);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                arrList.Clear();
            }
            catch (Exception ex)
            {
                arrList.Clear();
                // A connection failure refreshes the root folder view instead of showing a
                // message, and a failure of that refresh is only logged. Other errors show the
                // full exception text. Either way the list is cleared first.
                if (ex is ClientConnectionException)
                {
                    try
                    {
                        parentItem.RootFolder.RefreshView();
                    }
                    catch (Exception exx)
                    {
                        NLogger.Log(exx);
                    }
                }                
                else
                {
                    MessageBoxHelper.ShowError(ex.ToString());
                }
            }
            return arrList;
        }

        /// <summary>
        /// Подготовка к выводу реализаций
        /// </summary>
        /// <param name="pmFolder">кэшированный объект PMFolder</param>
        public ArrayList GetChildren(PMFolder pmFolder, GetChildrenEventArgs e)
        {
            var arrList = new ArrayList();
            try
            {
                if (ExplorerSrv.Instance.ConnectionOpened)
                {


                    // Follows the same rules as the group overload, only without a recycle bin
                    // entry. Errors clear the list and show the exception text.
                    if (pmFolder != null && pmFolder.Browsable)
                    {
                        if ((e.ChildrenType & SEChildrenType.Folders) == SEChildrenType.Folders)
                        {
                            pmFolder.Folders.LoadItems(false);

                            foreach (PMFolder pmSubFolder in pmFolder.Folders)
                            {
                                if (!pmSubFolder.IsDeleted)
                                {
                                    //получаем узел для папки
                                    if (pmSubFolder.ItemNode == null)
                                    {
                                        arrList.Add(new ExFolderNode(pmSubFolder));
                                    }
                                    else
                                    {
                                        arrList.Add(pmSubFolder.ItemNode);
                                    }
                                }
                            }
                        }

                        if ((e.ChildrenType & SEChildrenType.Documents) == SEChildrenType.Documents)
                        {
                            pmFolder.Documents.LoadItems(false);

                            foreach (PMDocument document in pmFolder.Documents)
                            {
                                if (!document.IsDeleted)
                                {
                                    if (document.ItemNode == null)
                                    {
                                        arrList.Add(new ExDocumentNode(document));
                                    }
                                    else
                                    {
                                        arrList.Add(document.ItemNode);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                arrList.Clear();
            }
            catch (Exception ex)
            {
                arrList.Clear();
                MessageBoxHelper.ShowError(ex.ToString());
            }
            return arrList;
        }

        public IEnumerable GetChildren(PMTrashFolder pmTrashFolder, GetChildrenEventArgs e)
        {
            ArrayList arrList = new ArrayList();
            try
            {
                if (ExplorerSrv.Instance.ConnectionOpened)
                {

                    if (pmTrashFolder != null && pmTrashFolder.Browsable)
                    {
                        if ((e.ChildrenType & SEChildrenType.Folders) == SEChildrenType.Folders)
                        {
                            pmTrashFolder.Folders.LoadItems(false);

                            // Every subfolder is listed whatever its IsDeleted flag. Each one is
                            // wrapped in a new ExTrashFolder rather than a cached ItemNode.
                            foreach (PMFolder pmSubFolder in pmTrashFolder.Folders)
                            {
                                arrList.Add(new ExTrashFolder(pmSubFolder));
                            }
                        }

                        if ((e.ChildrenType & SEChildrenType.Documents) == SEChildrenType.Documents)
                        {
                            pmTrashFolder.Documents.LoadItems(false);

                            foreach (PMDocument document in pmTrashFolder.Documents)
                            {
                                // Unlike the other overloads, this one keeps only documents marked
                                // deleted, each as a new ExTrashDocument node.
                                if (document.IsDeleted)
                                    arrList.Add(new ExTrashDocument(document));
                            }
                        }
                    }
                }
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                arrList.Clear();
            }
            catch (Exception ex)
            {
                arrList.Clear();
                MessageBoxHelper.ShowError(ex.ToString());
            }
            return arrList;
        }

        public IEnumerable GetChildren(PMDocument document, GetChildrenEventArgs e)
        {
            var arrList = new ArrayList();
            try
            {
                if (ExplorerSrv.Instance.ConnectionOpened)
                {

                    // A document's children are its releases, listed when documents are requested.
                    // A request for folders alone returns nothing.
                    if ((e.ChildrenType & SEChildrenType.Documents) == SEChildrenType.Documents)
                    {
                        document.Releases.LoadItems(false);

                        foreach (PMRelease release in document.Releases)
                        {
                            // Deleted releases are skipped and existing release nodes reused. New
                            // ones are later serialized with their DocumentId so DeserializeChild
                            // can find them through GetCachedRelease.
                            if (!release.IsDeleted)
                            {
                                if (release.ItemNode == null)
                                {
                                    arrList.Add(new ExReleaseNode(release));
                                }
                                else
                                {
                                    arrList.Add(release.ItemNode);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                arrList.Clear();
            }
            catch (Exception ex)
            {
                arrList.Clear();
                MessageBoxHelper.ShowError(ex.ToString());
            }
            return arrList;
        }
    }
}
