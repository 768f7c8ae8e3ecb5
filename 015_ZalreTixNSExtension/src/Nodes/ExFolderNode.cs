/*
 * Presents a remote PMFolder as a folder in a shell namespace extension, answering the shell's
 * calls for names, columns, icons, children, menus, renaming, deletion and drag and drop. The
 * constructor binds the node to its PMFolder through ItemNode and creates the helpers that the
 * rest of the class forwards to: FolderDeserializer for child listing and persistence,
 * DragDropHelper, and HistoryHelper and CheckOutsHelper, which keep extra history and check-out
 * children. Several calls first test whether the explorer connection is open, and many catch
 * failures and return empty, null or default values instead of letting them reach the shell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using GalleNia.EZNamespaceExtensions;
using ZalreTix.NSExtension.Helper;
using ZalreTix.NSExtension.Helper.Column;
using Cache = ZalreTix.NSExtension.Helper.Cache;
using Column = ZalreTix.NSExtension.Helper.Column;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Remote.Dto;
using Com.EltaNex.Common.Localization;

namespace ZalreTix.NSExtension.Nodes {
  internal class ExFolderNode : NSEFolder, IExNode, IUpdatable, IHistoryManageable, ICheckOutManageable {
    #region
    readonly FolderDeserializer deserializer;
    readonly PMFolder pmFolder;
    readonly ZalreTix.NSExtension.Helper.HistoryHelper histories;
    readonly ZalreTix.NSExtension.Helper.CheckOutsHelper checkOuts;
    protected FolderDeserializer Deserializer {
      get {
        return deserializer;
      }
    }
    #endregion

    #region Constructor

    /// <summary>
    /// Any node already attached to the same PMFolder is told to unregister before this node
    /// replaces it as ItemNode, so the PM object points to the newest node; each helper receives
    /// this node as its owner, and a null pmFolder throws at once.
    /// </summary>
    public ExFolderNode(PMFolder pmFolder) {
      this.pmFolder = pmFolder;
      if (this.pmFolder.ItemNode != null && this.pmFolder.ItemNode is IExNode) (this.pmFolder.ItemNode as IExNode).UnRegisterEvent();
      this.pmFolder.ItemNode = this;
      deserializer = new FolderDeserializer(this);
      m_drag_drop_helper = new ZalreTix.NSExtension.Helper.DragDropHelper(this);
      histories = new ZalreTix.NSExtension.Helper.HistoryHelper(this);
      checkOuts = new ZalreTix.NSExtension.Helper.CheckOutsHelper(this);
    }
    #endregion

    /// <summary>
    /// Assigned in the constructor; every drag and drop override below forwards to it.
    /// </summary>
    ZalreTix.NSExtension.Helper.DragDropHelper m_drag_drop_helper = null;

    public override void DragDrop(NSEDragEventArgs e) {
      m_drag_drop_helper.DragDrop(e);
    }

    public override void DragEnter(NSEDragEventArgs e) {
      m_drag_drop_helper.DragEnter(e);
    }

    public override void DragOver(NSEDragEventArgs e) {
      m_drag_drop_helper.DragOver(e);
    }

    /// <summary>
    /// Data objects for dragging or copying are built only while the connection is open; otherwise
    /// the event args are left untouched.
    /// </summary>
    public override void GetDataObject(GetDataObjectEventArgs e) {
      if (Cache.ExplorerSrv.Instance.ConnectionOpened)
        m_drag_drop_helper.GetDataObject(e);
    }

    /// <summary>
    /// Returns Guid.Empty when no PMFolder is held, so IsValid and CompareTo can read it without a
    /// null check.
    /// </summary>
    public Guid Id {
      get {
        if (pmFolder == null)
          return Guid.Empty;
        return pmFolder.Id;
      }
    }

    /// <summary>
    /// The node is valid only while connected, with a root present and this folder's Id found in
    /// the root's folder cache; any exception counts as invalid.
    /// </summary>
    public override bool IsValid() {
      try {
        return Cache.ExplorerSrv.Instance.ConnectionOpened &&
          PMZalreTix.Root != null &&
          PMZalreTix.Root.GetChachedPMFolder(Id) != null;
      }
      catch {
        return false;
      }
    }

    public IPMObject PMObject {
      get { return pmFolder; }
    }

    public virtual SEItemNodeType NodeType {
      get {
        return SEItemNodeType.Folder;
      }
    }

    public void UnRegisterEvent() {
    }

    /// <summary>
    /// ParentFolder is set to this node on every call before the history node is created and added.
    /// </summary>
    public ExHistoryNode AddHistory(PMDocument document) {
      histories.ParentFolder = this;
      return histories.AddHistory(document);
    }
    public void RemoveHistory(Guid id) {
      histories.RemoveHistory(id);
    }

    public void AddRelease(PMRelease release) {
      histories.AddRelease(release);
    }
    public bool Exists(Guid documentId) {
      return histories.Exists(documentId);
    }

    public ExCheckOuts AddCheckOuts(IPMObject folder) {
      return checkOuts.AddCheckOuts(folder);
    }
    public void RemoveCheckOuts(Guid id) {
      checkOuts.RemoveCheckOuts(id);
    }

    public ExCheckOuts AddCheckOuts(PMGroup group) {
      return checkOuts.AddCheckOuts(group);
    }

    public override string GetInfoTip() {
      return pmFolder.InfoTip;
    }
    public override bool OnOpen(ExecuteMenuitemsEventArgs e) {
      return MenuHelper.OnOpen(e);
    }

    /// <summary>
    /// Children come in a fixed order: the folder's own contents from the deserializer, then
    /// history nodes, then check-out nodes kept by the helpers.
    /// </summary>
    public override IEnumerable GetChildren(GetChildrenEventArgs e) {
      ArrayList r = new ArrayList();
      if (deserializer != null)
        r.AddRange(deserializer.GetChildren(pmFolder, e));
      foreach (var item in histories) {
        r.Add(item);
      }
      foreach (var item in checkOuts) {
        r.Add(item);
      }
      return r;
    }

    public override ShellColumn[] GetColumns() {
      return SEShellColumnBuilder.Get().FolderFileColumns;
    }

    /// <summary>
    /// The shell's selected children are converted to PM objects and the folder runs its Delete
    /// verb on them; any failure is shown to the user and reported to the shell as not deleted.
    /// </summary>
    public override bool OnDelete(ExecuteMenuitemsEventArgs e) {
      try {
        List<IPMObject> groups = MenuHelper.Convert(e.Children);
        pmFolder.ExecuteVerb(PMMenuVerb.Delete, groups, null);
        return true;
      }
      catch (Exception ex) {
        PMZalreTix.Root.PromptFactory.ShowError(ex, false);
        return false;
      }
    }

    /// <summary>
    /// Returns an empty name while disconnected; remoting errors are swallowed silently, other
    /// errors are logged first.
    /// </summary>
    public override string GetDisplayName() {
      string displayName = string.Empty;
      if (Cache.ExplorerSrv.Instance.ConnectionOpened)
        try {
          displayName = pmFolder.Name;
        }
        catch (System.Runtime.Remoting.RemotingException re) {
          displayName = string.Empty;
        }
        catch (Exception e) {
          NLogger.Log(e);
          displayName = string.Empty;
        }
      return displayName;
    }
    public override NSEItemAttributes GetAttributes(NSEItemAttributes requested) {
      return AttributExtractor.Get(NSEItemAttributes.None, requested, PMObject);
    }
    public override NSEItem DeserializeChild(BinaryReader reader) {
      if (deserializer != null)
        return deserializer.DeserializeChild(reader);
      return null;
    }
    /// <summary>
    /// Values come from both the PMFolder and the XFolder it wraps; dates are returned in local
    /// time, Reference gives the Guid, and size, author and unknown columns are empty strings. If
    /// Object is not an XFolder the cast throws, which is logged and yields null.
    /// </summary>
    public override object GetColumnValue(ShellColumn column) {
      object result;
      try {
        XFolder folder = (XFolder)pmFolder.Object;
        switch (column.PropertyIdentifier) {
          case (short)Column.PropertyIdentifier.PKEY_ItemNameDisplay:
            result = pmFolder.Name;
            break;
          case (short)Column.PropertyIdentifier.PKEY_Size:
            result = string.Empty;
            break;
          case (short)Column.PropertyIdentifier.PKEY_DateCreated:
            result = folder.DateCreate.ToLocalTime();
            break;
          case (short)Column.PropertyIdentifier.PKEY_DateModified:
            result = folder.DateUpdate.ToLocalTime();
            break;
          case (short)Column.PropertyIdentifier.PKEY_Author:
            result = string.Empty;
            break;
          case (short)Column.PropertyIdentifier.PKEY_Comment:
            result = pmFolder.Description;
            break;
          case (short)Column.PropertyIdentifier.PKEY_Reference:
            result = pmFolder.Id;
            break;
          default:
            result = string.Empty;
            break;
        }
      }
      catch (System.Runtime.Remoting.RemotingException re) {
        result = null;
      }
      catch (Exception e) {
        NLogger.Log(e);
        result = null;
      }
      return result;
    }

    public override void Serialize(BinaryWriter writer) {
      if (deserializer != null)
        deserializer.Serialize(this, writer);
    }
    /// <summary>
    /// Icon extraction is delegated with the system directory as the icon file; any exception here
    /// is ignored.
    /// </summary>
    public override void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e) {
      try {
        e.IconExtractMode = IconExtractMode.Delegate;
        e.IconFile = Environment.SystemDirectory;
      }
      catch {
      }
    }

    /// <summary>
    /// Sorts this folder after history nodes and before documents and the recycle bin; two folders
    /// are equal when their Ids match and otherwise compare by the chosen column's value through
    /// Comparer.Default, and any other item type sorts before this folder. A failing comparison,
    /// for instance two column values of unlike types, is logged and returns -1.
    /// </summary>
    public override int CompareTo(NSEItem otherItem, ShellColumn column) {
      try {
        if (otherItem is ExHistoryNode)
          return 1;
        if (otherItem is ExDocumentNode)
          return -1;
        if (otherItem is ExRecycleBin)
          return -1;
        if (otherItem is ExFolderNode) {
          if (Id == ((ExFolderNode)otherItem).Id)
            return 0;
          return Comparer.Default.Compare(GetColumnValue(column), otherItem.GetColumnValue(column));
        }
        else {
          return 1;
        }
      }
      catch (Exception ex) {
        NLogger.Log(ex);
        return -1;
      }
    }

    /// <summary>
    /// With no selected children the request is for the folder background, so background menus for
    /// this folder are built; otherwise menus for the selection.
    /// </summary>
    public override void GetMenuItems(GetMenuitemsEventArgs e) {
      if (e.Children.Length == 0) {
        MenuHelper.GetBackGroundMenus(PMObject, e);
      }
      else {
        MenuHelper.GetContextualMenus(e);
      }
    }

    public override void OnDrawMenuItem(NSEDrawItemEventArgs e) {
      base.OnDrawMenuItem(e);
      MenuHelper.OnDrawMenuItem(e);
    }
    public override void OnMeasureMenuItem(NSEMeasureItemEventArgs e) {
      MenuHelper.OnMeasureMenuItem(e);
      base.OnMeasureMenuItem(e);
    }
    public override void OnExecuteMenuItem(ExecuteMenuitemsEventArgs e) {
      MenuHelper.ExecuteMenuItem(e, PMObject);
    }
    public void Update() {
    }

    /// <summary>
    /// Renaming is delegated to the PMFolder and its result returned; exceptions are logged, shown
    /// to the user and reported as failed.
    /// </summary>
    public override bool OnChangeName(ChangeNameEventArgs e) {
      try {
        return pmFolder.Rename(e.NewName);
      }
      catch (Exception ex) {
        NLogger.Log(ex);
        PMZalreTix.Root.PromptFactory.ShowError(ex, false);
        return false;
      }
    }

    /// <summary>
    /// Starts from placeholder values named "error" with the current time, then overwrites them
    /// from the PMFolder while connected; if a read throws midway, fields already set stay, so the
    /// descriptor can mix real and placeholder values. Last access and last write both take the
    /// update date.
    /// </summary>
    public override FileDescriptor GetFileDescriptor() {
      FileDescriptor fileDescriptor = new FileDescriptor();
      fileDescriptor.Attributes = FileAttributes.Directory;
      fileDescriptor.FileName = "error";
      fileDescriptor.CreationTime = DateTime.Now;
      fileDescriptor.LastAccessTime = fileDescriptor.CreationTime;
      fileDescriptor.LastWriteTime = fileDescriptor.LastAccessTime;
      try {
        if (Cache.ExplorerSrv.Instance.ConnectionOpened) {

          fileDescriptor.Attributes = FileAttributes.Directory;
          fileDescriptor.FileName = pmFolder.RealName;
          fileDescriptor.CreationTime = pmFolder.DateCreate.ToLocalTime();
          fileDescriptor.LastAccessTime = pmFolder.DateUpdate.ToLocalTime();
          fileDescriptor.LastWriteTime = fileDescriptor.LastAccessTime;
        }
      }
      catch (System.Runtime.Remoting.RemotingException re) {
      }
      catch (Exception ex) {
        NLogger.Log(ex);
      }
      return fileDescriptor;
    }

    /// <summary>
    /// The interface's NotifyUpdated is forwarded to the node's own NotifyUpdated.
    /// </summary>
    void IExNode.NotifyUpdated() => NotifyUpdated();
  } // class ExFolderNode
} // namespace ZalreTix.NSExtension.Nodes
