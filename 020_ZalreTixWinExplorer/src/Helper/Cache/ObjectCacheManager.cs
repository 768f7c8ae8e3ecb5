/*
 * Keeps one process-wide cache that ties explorer items and remote proxies together and hands out
 * lazily created remote services. Explorer items live in a dictionary, and remote proxies live in
 * an ObjectCache. Both are keyed by CreatesKey, and both are guarded by the single fs_locks
 * object. Incoming remote file-system events update the proxy cache and are then re-raised
 * asynchronously to local subscribers. Refresh requests reach cached folder nodes whose view is
 * active. ClearCache drops every service reference and both caches, so the next property access
 * reconnects through RemoteFactory.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GalleNia.EZNamespaceExtensions;
using ZalreTixWinExplorer.Helper.Icon;
using SEInterfaces;
using SEInterfaces.Remotable;
using Windows;
using ZalreTixWinExplorer.Helper.Forms;
using SEInterfaces.UILogic;

namespace ZalreTixWinExplorer.Helper.Cache
{
    /// <summary>
    /// 对象缓存管理,提供与Remotable的接口统一,子域缓存统一,命名空间元素缓存统一
    /// 以减轻连接并保持对象一致性 窗体对象单迭代器对象等 
    /// client层调用即可 
    /// </summary>
    public class ObjectCacheManager
    {
        /// <summary>
        /// Remote proxies keyed like the explorer items, so an item and its proxy share one key;
        /// recreated and the old one disposed on every ClearCache.
        /// </summary>
        ObjectCache<string, IRemoteFSChangable> m_cache_fs = null;

        IRemotePeerService m_peer_service = null;
        IRemoteDocumentService m_document_service = null;
        IRemoteFolderService m_folder_service = null;
        IRemoteGroupService m_group_service = null;
        IRemoteFactory m_remoteFactory = null;

        private Dictionary<string, NSEItem> m_nse_items = null; //命名空间元素， 对应服务器端对象 所有者关系等等
        /// <summary>
        /// Single monitor for both caches and the service fields; Monitor locks are reentrant, so
        /// methods holding it may call each other.
        /// </summary>
        private readonly object fs_locks = string.Empty;
        private bool m_connection_broken = false;//设置是否已断开连接

        private IFolderLogic m_folder_ui_logic = null;
        private IGroupLogic m_group_ui_logic = null;
        private IDocumentLogic m_document_ui_logic = null;
        private IRightLogic m_right_ui_logic = null;

        private Guid m_local_peer = Guid.Empty;

        private IRemotePermissionManager m_permission_service = null;
        private IRemoteGlobalService m_global_service = null;

        /// <summary>
        /// Shell context menu that ClearCache disposes when it is still live.
        /// </summary>
        private SHContextMenu m_ctxMenu;
        public SHContextMenu CtxMenu
        {
            get { return m_ctxMenu; }
            set { m_ctxMenu = value; }
        }


        #region singleton aspx like 
        /// <summary>
        /// Created in the static constructor before the event subscriptions, so the static handlers
        /// find it set.
        /// </summary>
        private static readonly ObjectCacheManager instance = null;
        static ObjectCacheManager()
        {
            instance = new ObjectCacheManager();
            RemoteEventBroadCaster.RemoteFSEvent += new RemoteFSEventHandle(RemoteEventBroadCaster_RemoteFSEventCallback);
            RefreshManager.Get().RefreshExplorer += new EventHandler<RefreshArgs>(ObjectCacheManager_RefreshExplorer);
        }

        /// <summary>
        /// Refreshes only folder nodes already in the cache, because create is false, and only
        /// those whose view is currently active; null lists, empty lists and null entries are
        /// skipped.
        /// </summary>
        private static void ObjectCacheManager_RefreshExplorer(object sender, RefreshArgs e)
        {
            ObjectCacheManager o = ObjectCacheManager.Get();
            if (o != null)
            {
                IList<RefreshInfo> list = e.ItemToRefresh;
                if (list != null && list.Count > 0)
                {
                    foreach (RefreshInfo item in list)
                    {
                        if (item != null)
                        {
                            if (o.GetExplorerObject(item.Oid, item.ItemType, false) is SEFolderNode x && x.IsViewActive)
                            {
                                Console.WriteLine("Refresh id={0}, type={1}", item.Oid, item.ItemType);
                                x.RefreshView();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pushes each proxy found in the event arguments into the remote cache with force,
        /// replacing older entries, then hands the event on to local subscribers.
        /// </summary>
        private static void RemoteEventBroadCaster_RemoteFSEventCallback(RemoteFSEventType eventType, Dictionary<string, object> args)
        {
            if (eventType == RemoteFSEventType.DebugInfo)
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, object> item in args)
                {
                    sb.AppendFormat("key={0}, value={1}; ", item.Key, item.Value == null ? string.Empty : item.Value.ToString());
                }
                LogHelper.WriteLine(string.Format("Event received. event type = {0}, args={1}", eventType, sb), false);
            }

            if (instance != null)
            {
                foreach (KeyValuePair<string, object> item in args)
                {
                    // Branch order decides the type for a key that matches several tests: a key
                    // such as "GroupFolder" is taken as a group and never reaches the folder test.
                    // A value of the wrong type is skipped by the as-cast.
                    if (item.Key == "group" || item.Key.Contains("Group"))
                    {
                        IRemoteGroup group = args[item.Key] as IRemoteGroup;
                        if (group != null)
                            instance.SaveRemoteFSObject(group.Id, ItemType.Group, group, true);
                    }
                    else if (item.Key.Contains("Folder") || item.Key == "folder")
                    {
                        IRemoteFolder folder = args[item.Key] as IRemoteFolder;
                        if (folder != null)
                            instance.SaveRemoteFSObject(folder.Id, ItemType.Folder, folder, true);
                    }
                    else if (item.Key == "peer" || item.Key.Contains("Peer"))
                    {
                        IRemotePeer peer = args[item.Key] as IRemotePeer;
                        if (peer != null)
                            instance.SaveRemoteFSObject(peer.Id, ItemType.Peer, peer, true);
                    }
                    else if (item.Key == "document" || item.Key.Contains("Document"))
                    {
                        IRemoteDocument doc = args[item.Key] as IRemoteDocument;
                        if (doc != null)
                            instance.SaveRemoteFSObject(doc.Id, ItemType.Document, doc, true);
                    }
                    else if (item.Key == "release" || item.Key.Contains("Release"))
                    {
                        IRemoteRelease rel = args[item.Key] as IRemoteRelease;
                        if (rel != null)
                            instance.SaveRemoteFSObject(rel.Id, ItemType.Release, rel, true);
                    }
                }
                // BeginInvoke runs the subscribers on a thread-pool thread, so the broadcaster
                // does not wait for local handlers.
                RemoteFSEventHandle evt = RaiseFSEvent;
                evt.BeginInvoke(eventType, args, null, null);
            }
        }

        /// <summary>
        /// Any exception from a subscriber is swallowed here, and it also stops any later handlers
        /// in the same invocation list.
        /// </summary>
        private static void RaiseFSEvent(RemoteFSEventType eventType, Dictionary<string, object> args)
        {
            try
            {
                if (remoteFSEventStorage != null)
                    remoteFSEventStorage(eventType, args);
            }
            catch (Exception)
            {
            }
        }

        private static event RemoteFSEventHandle remoteFSEventStorage;
        /// <summary>
        /// Duplicate subscription is ignored: delegate equality compares target and method, so
        /// adding the same handler twice leaves it in the list once.
        /// </summary>
        public static event RemoteFSEventHandle RemoteFSEvent
        {
            add
            {
                bool b = false;
                if (remoteFSEventStorage != null)
                {
                    Delegate[] itm = remoteFSEventStorage.GetInvocationList();
                    foreach (var item in itm)
                    {
                        if (item.Equals(value)) { b = true; break; }
                    }
                }
                if (!b) remoteFSEventStorage += value;
            }
            remove { remoteFSEventStorage -= value; }
        }

        public static ObjectCacheManager Get()
        {
            return instance;
        }
        /// <summary>
        /// ClearCache(false) builds the empty dictionary and the proxy cache, so the instance is
        /// usable as soon as it is created.
        /// </summary>
        private ObjectCacheManager()
        {
            EnableCache = true;
            ClearCache(false);
        }
        #endregion

        #region 设置是否启用缓存

        /// <summary>
        /// Static, so it applies to every caller. The constructor turns it on, and when it is off
        /// SaveExplorerObject stores nothing.
        /// </summary>
        private static bool enableCache = false;
        public static bool EnableCache
        {
            get { return ObjectCacheManager.enableCache; }
            set { ObjectCacheManager.enableCache = value; }
        }
        #endregion

        #region 用户信息

        /// <summary>
        /// The local peer id is fetched once from the peer service and then reused until ClearCache
        /// resets it to Guid.Empty.
        /// </summary>
        public Guid Local
        {
            get
            {
                if (m_local_peer == Guid.Empty)
                    m_local_peer = RemotePeerService.Local;
                return m_local_peer;
            }
        }

        #endregion

        #region fs item caches manager
        /// <summary>
        /// Candidates are collected first and removed afterwards, because removing from the
        /// dictionary while enumerating it would throw. Folders match on their group id, and
        /// documents and releases match on their document's group id. A failing entry is reported
        /// in a message box and skipped. The return value counts every item passed to
        /// RemoveExplorerObject.
        /// </summary>
        public int ClearGroupObject(Guid groupId)
        {
            int count = 0;
            List<SEItemInterface> itemToDel = new List<SEItemInterface>();
            lock (fs_locks)
            {
                foreach (KeyValuePair<string, NSEItem> item in m_nse_items)
                {
                    try
                    {
                        if (item.Value is SEFolder)
                        {
                            SEFolder seFolder = (SEFolder)item.Value;
                            if (seFolder.RemoteGroup != null && seFolder.RemoteGroup.Id == groupId)
                                itemToDel.Add(seFolder);
                        }
                        else if (item.Value is SEDocument)
                        {
                            SEDocument seDocument = (SEDocument)item.Value;
                            if (seDocument.RemoteDocument != null && seDocument.RemoteDocument.GroupId == groupId)
                            {
                                itemToDel.Add(seDocument);
                            }
                        }
                        else if (item.Value is SERelease)
                        {
                            SERelease seRelease = (SERelease)item.Value;
                            if (seRelease.RemoteDocument != null && seRelease.RemoteDocument.GroupId == groupId)
                            {
                                itemToDel.Add(seRelease);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBoxHelper.ShowError(ex.ToString());
                    }
                }
                foreach (SEItemInterface item in itemToDel)
                {
                    RemoveExplorerObject(item.Id, item.Type);
                    ++count;
                }
                return count;
            }
        }

        /// <summary>
        /// With caching enabled, a new key is added, while an existing key is replaced only when
        /// force is true. With caching disabled, the call does nothing.
        /// </summary>
        public void SaveExplorerObject(Guid oid, ItemType itemType, NSEItem item, bool force)
        {
            lock (fs_locks)
            {
                if (EnableCache)
                {
                    string key = CreatesKey(oid, itemType);
                    if (m_nse_items.ContainsKey(key))
                    {
                        if (force) m_nse_items[key] = item;
                    }
                    else
                        m_nse_items.Add(key, item);
                }
            }
        }

        public void SaveExplorerObject(Guid oid, ItemType itemType, NSEItem item)
        {
            SaveExplorerObject(oid, itemType, item, false);
        }

        public bool ExplorerObjectExists(Guid oid, ItemType itemType)
        {
            lock (fs_locks)
            {
                string key = CreatesKey(oid, itemType);
                return m_nse_items.ContainsKey(key);
            }
        }

        /// <summary>
        /// The proxy under the same key is dropped as well, but only when an explorer entry
        /// existed.
        /// </summary>
        public bool RemoveExplorerObject(Guid oid, ItemType itemType)
        {
            lock (fs_locks)
            {
                string key = CreatesKey(oid, itemType);
                if (m_nse_items.ContainsKey(key))
                {
                    // remove remote object
                    RemoveRemoteFSObject(oid, itemType);

                    return m_nse_items.Remove(key);
                }
                return false;
            }
        }

        /// <summary>
        /// Matches recycled folders and documents of the given group and calls Delete on each. The
        /// entries themselves are left in the dictionary.
        /// </summary>
        public void ClearBinExplorerObject(Guid gid)
        {
            lock (fs_locks)
            {
                List<SEItemInterface> itemsToDelete = new List<SEItemInterface>();
                foreach (KeyValuePair<string, NSEItem> item in m_nse_items)
                {
                    if (item.Value is SEFolder && ((SEFolder)item.Value).Type == ItemType.RecycleFolder && ((SEFolder)item.Value).RemoteGroup.Id == gid)
                    {
                        itemsToDelete.Add(item.Value as SEFolder);
                    }
                    else if (item.Value is SEDocument && ((SEDocument)item.Value).Type == ItemType.RecycleDocument && ((SEDocument)item.Value).RemoteDocument.GroupId == gid)
                    {
                        itemsToDelete.Add(item.Value as SEDocument);
                    }
                }
                foreach (SEItemInterface item in itemsToDelete)
                {
                    ((NSEItem)item).Delete();
                }
            }
        }

        /// <summary>
        /// Returns the cached item when present. Otherwise, and only if create is true, builds one
        /// for the type and stores it with force. Types without a case return null even with
        /// create. When caching is disabled, each call builds a fresh object.
        /// </summary>
        public NSEItem GetExplorerObject(Guid oid, ItemType itemType, bool create)
        {
            NSEItem item;
            lock (fs_locks)
            {
                item = null;
                string key = CreatesKey(oid, itemType);
                if (m_nse_items.ContainsKey(key))
                {
                    item = m_nse_items[key];
                }
                else if (create)
                {
                    switch (itemType)
                    {
                        case ItemType.Document:
                            item = new SEDocument(oid);
                            break;
                        case ItemType.RecycleDocument:
                            item = new SEDocument(oid, true);
                            break;
                        case ItemType.Folder:
                            item = new SEFolder(oid, ItemType.Folder);
                            break;
                        case ItemType.RecycleFolder:
                            item = new SEFolder(oid, ItemType.RecycleFolder);
                            break;
                        case ItemType.Group:
                            item = new SEGroup(oid);
                            break;
                        case ItemType.History:
                            item = new SEHistory(oid);
                            break;
                        case ItemType.Release:
                            item = new SERelease(oid);
                            break;
                        case ItemType.CheckOutFolder:
                            item = new SECheckOutDocFolder(oid);
                            break;
                        // The browser root is built without the id, yet it is still cached under
                        // the given oid.
                        case ItemType.DrareNor:
                            item = new SEBrowserRoot();
                            break;
                        case ItemType.DocumentCheckedOut:
                            item = new SEDocumentCheckedOut(oid);
                            break;
                        case ItemType.RecycleBin:
                            item = new SERecycleBin(oid);
                            break;
                    }
                    if (item != null) SaveExplorerObject(oid, itemType, item, true);
                }
                return item;
            }
        }


        /// <summary>
        /// Type name, underscore, then the Guid in its default hyphenated form, e.g. Folder and a
        /// Guid give "Folder_" followed by its 36 characters. The same Guid under two types yields
        /// two separate keys.
        /// </summary>
        public static string CreatesKey(Guid oid, ItemType itemType)
        {
            return itemType.ToString() + "_" + oid;
        }

        /// <summary>
        /// A null proxy is ignored. An existing entry is replaced only with force.
        /// </summary>
        public void SaveRemoteFSObject(Guid oid, ItemType itemType, IRemoteFSChangable proxy, bool force)
        {
            lock (fs_locks)
            {
                string key = CreatesKey(oid, itemType);
                if (proxy != null && m_cache_fs != null)
                {
                    if (m_cache_fs.ContainsKey(key))
                    {
                        if (force) m_cache_fs[key] = proxy;
                    }
                    else
                        m_cache_fs.Add(key, proxy);
                }
            }
        }

        public void SaveRemoteFSObject(Guid oid, ItemType itemType, IRemoteFSChangable proxy)
        {
            SaveRemoteFSObject(oid, itemType, proxy, false);
        }

        /// <summary>
        /// Returns null when there is no entry, or when the proxy cache has not been created yet.
        /// </summary>
        public IRemoteFSChangable GetRemoteFSObject(Guid oid, ItemType itemType)
        {
            lock (fs_locks)
            {
                string key = CreatesKey(oid, itemType);
                if (m_cache_fs != null && m_cache_fs.ContainsKey(key))
                    return m_cache_fs[key];
                return null;
            }
        }

        public bool RemoveRemoteFSObject(Guid oid, ItemType itemType)
        {
            lock (fs_locks)
            {
                string key = CreatesKey(oid, itemType);
                if (m_cache_fs != null && m_cache_fs.ContainsKey(key))
                    return m_cache_fs.Remove(key);
                return false;
            }
        }
        #endregion

        #region connection Manager

        /// <summary>
        /// Every service and UI-logic reference is nulled, so the next property read fetches a
        /// fresh one through RemoteFactory. The caller's flag is stored as the broken-connection
        /// state.
        /// </summary>
        public void ClearCache(bool connectionBroken)
        {
            lock (fs_locks)
            {
                m_peer_service = null;
                m_remoteFactory = null;
                m_document_service = null;
                m_folder_service = null;
                m_group_service = null;
                m_folder_ui_logic = null;
                m_document_ui_logic = null;
                m_group_ui_logic = null; ;
                m_right_ui_logic = null;
                m_local_peer = Guid.Empty;
                m_global_service = null;

                if (m_nse_items != null) m_nse_items.Clear();
                m_nse_items = new Dictionary<string, NSEItem>();

                if (m_cache_fs != null) m_cache_fs.Dispose();

                if (CtxMenu != null && !CtxMenu.IsDisposed)
                    CtxMenu.Dispose();

                // New proxy cache built with the arguments 10 and 30 seconds.
                m_cache_fs = new ObjectCache<string, IRemoteFSChangable>(10, TimeSpan.FromSeconds(30));

                m_connection_broken = connectionBroken;

                m_permission_service = null;
            }
        }

        public bool ConnectionBroken
        {
            get { return m_connection_broken; }
        }

        /// <summary>
        /// The flag is cleared only after Ping returns; if Ping throws, the broken state is kept.
        /// </summary>
        public void Ping()
        {
            RemoteFactory.Ping();
            m_connection_broken = false;
        }
        /// <summary>
        /// 获取远程服务工厂
        /// </summary>
        public IRemoteFactory RemoteFactory
        {
            // The first access after ClearCache initialises remoting, creates the factory and
            // marks the connection as working again.
            get
            {
                if (m_remoteFactory == null)
                {
                    ClientFactory.InitRemoting();
                    m_remoteFactory = ClientFactory.RemoteFactory();
                    m_connection_broken = false;
                }
                return m_remoteFactory;
            }
        }
        /// <summary>
        /// 获取群组
        /// </summary>
        public IRemoteGroupService RemoteGroupService
        {
            // Each service getter below follows the same pattern: it fetches from RemoteFactory on
            // first use, caches the result, and loses it on ClearCache.
            get
            {
                if (m_group_service == null)
                    m_group_service = RemoteFactory.GroupService;
                return m_group_service;
            }
        }
        /// <summary>
        /// 获取文件夹
        /// </summary>
        public IRemoteFolderService RemoteFolderService
        {
            get
            {
                if (m_folder_service == null)
                    m_folder_service = RemoteFactory.FolderService;
                return m_folder_service;
            }
        }
        /// <summary>
        /// 获取文档
        /// </summary>
        public IRemoteDocumentService RemoteDocumentService
        {
            get
            {
                if (m_document_service == null)
                    m_document_service = RemoteFactory.DocumentService;
                return m_document_service;
            }
        }
        /// <summary>
        /// 获取全局选项服务
        /// </summary>
        public IRemoteGlobalService RemoteGlobalService
        {
            get
            {
                if (m_global_service == null)
                    m_global_service = RemoteFactory.GlobalService;
                return m_global_service;
            }
        }
        /// <summary>
        /// 获取操作权限服务
        /// </summary>
        public IRemotePermissionManager RemotePermissionService
        {
            get
            {
                // Reset by ClearCache like the others, so permissions are fetched again after a
                // reconnect.
                if (m_permission_service == null)
                    m_permission_service = RemoteFactory.PermissionService;
                return m_permission_service;
            }
        }
        public IRemotePeerService RemotePeerService
        {
            get
            {
                if (m_peer_service == null)
                    m_peer_service = RemoteFactory.PeerService;
                return m_peer_service;
            }
        }

        /// <summary>
        /// 获取群组逻辑
        /// </summary>
        public IGroupLogic GroupLogic
        {
            get
            {
                if (m_group_ui_logic == null)
                    m_group_ui_logic = RemoteFactory.GroupUILogic;
                return m_group_ui_logic;
            }
        }
        /// <summary>
        /// 获取文件夹逻辑
        /// </summary>
        public IFolderLogic FolderUILogic
        {
            get
            {
                if (m_folder_ui_logic == null)
                    m_folder_ui_logic = RemoteFactory.FolderUILogic;
                return m_folder_ui_logic;
            }
        }
        /// <summary>
        /// 获取文档逻辑
        /// </summary>
        public IDocumentLogic DocumentUILogic
        {
            get
            {
                if (m_document_ui_logic == null)
                    m_document_ui_logic = RemoteFactory.DocumentUILogic;
                return m_document_ui_logic;
            }
        }
        /// <summary>
        /// 是否已经和远程对象断开连接
        /// </summary>
        public bool RemoteConnectionBroken
        {
            // Same field as ConnectionBroken.
            get
            {
                return m_connection_broken;
            }
        }
        /// <summary>
        /// 获取操作权限逻辑
        /// </summary>
        public IRightLogic RightUILogic
        {
            get
            {
                if (m_right_ui_logic == null)
                    m_right_ui_logic = RemoteFactory.RightLogic;
                return m_right_ui_logic;
            }
        }

        #endregion

        #region helper
        /// <summary>
        /// Deletes only an item that is already cached, because create is false; an unknown id does
        /// nothing.
        /// </summary>
        public void Delete(Guid objectId, ItemType objectType)
        {
            SEItemInterface item = GetExplorerObject(objectId, objectType, false) as SEItemInterface;
            if (item != null) Delete(item);
        }

        /// <summary>
        /// Calls the item's own Delete first, then drops both cache entries under the lock.
        /// </summary>
        public void Delete(SEItemInterface seItem)
        {
            if (seItem is NSEItem)
            {
                ((NSEItem)seItem).Delete();
            }
            lock (fs_locks)
            {
                RemoveExplorerObject(seItem.Id, seItem.Type);
                RemoveRemoteFSObject(seItem.Id, seItem.Type);
            }
        }
        /// <summary>
        /// Notifies only a cached item; nothing is created for an unknown id.
        /// </summary>
        public void NotifyUpdated(Guid objectId, ItemType objectType)
        {
            NSEItem item = GetExplorerObject(objectId, objectType, false);
            if (item != null) item.NotifyUpdated();
        }

        /// <summary>
        /// Refreshes only when the cached item is an NSEFolder; any other type or a missing item is
        /// ignored.
        /// </summary>
        public void RefreshView(Guid objectId, ItemType objectType)
        {
            NSEFolder folder = GetExplorerObject(objectId, objectType, false) as NSEFolder;
            if (folder != null) folder.RefreshView();
        }

        #endregion
    }
}
