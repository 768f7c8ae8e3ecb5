/*
 * Presents a remote PMGroup as a folder in the shell namespace extension, following the folder
 * node's pattern: the constructor binds the node to its PMGroup through ItemNode and creates the
 * deserializer, drag and drop, history and check-out helpers that later calls forward to. Children
 * combine the group's contents with history and check-out nodes, while menus act on the group's
 * GroupContent rather than the group itself. Icons come either from a predefined index or from
 * .ico files beside the assembly, and custom views replace the normal listing when the connection
 * is closed or the group is not accepted. Renaming is refused, and many shell calls log failures
 * and return empty or null results.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GalleNia.EZNamespaceExtensions;
using System.Collections;
using ZalreTix.NSExtension.Helper.Column;
using Cache = ZalreTix.NSExtension.Helper.Cache;
using Column = ZalreTix.NSExtension.Helper.Column;
using ZalreTix.NSExtension.Helper;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;
using System.IO;
using ZalreTix.NSExtension.Helper.Views;
using Com.EltaNex.Common.Localization;
using System.Reflection;


namespace ZalreTix.NSExtension.Nodes {

  internal class ExGroupNode : NSEFolder, IExNode, IUpdatable, IHistoryManageable, ICheckOutManageable {
    #region

    readonly ZalreTix.NSExtension.Helper.CheckOutsHelper checkOuts;
    readonly ZalreTix.NSExtension.Helper.HistoryHelper histories;
    readonly PMGroup pmGroup;

    /// <summary>
    /// Not readonly because the Deserializer property recreates it when null; GetChildren reads the
    /// field directly instead.
    /// </summary>
    FolderDeserializer deserializer;

    ZalreTix.NSExtension.Helper.DragDropHelper m_drag_drop_helper = null;

    /// <summary>
    /// A node already attached to this PMGroup is unregistered before this node takes over
    /// ItemNode; pmGroup is dereferenced at once, so it must not be null.
    /// </summary>
    public ExGroupNode(PMGroup pmGroup) {
      this.pmGroup = pmGroup;
      if (this.pmGroup.ItemNode != null && this.pmGroup.ItemNode is IExNode)
        ((IExNode)this.pmGroup.ItemNode).UnRegisterEvent();
      this.pmGroup.ItemNode = this;
      deserializer = new FolderDeserializer(this);
      m_drag_drop_helper = new ZalreTix.NSExtension.Helper.DragDropHelper(this);
      histories = new ZalreTix.NSExtension.Helper.HistoryHelper(this);
      checkOuts = new ZalreTix.NSExtension.Helper.CheckOutsHelper(this);
    }

    #endregion

    /// <summary>
    /// Creates the deserializer on demand when the field is null, so Serialize and DeserializeChild
    /// always get an instance.
    /// </summary>
    protected FolderDeserializer Deserializer {
      get {
        if (deserializer == null)
          deserializer = new FolderDeserializer(this);
        return deserializer;
      }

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

    #region IExNode Membres

    public IPMObject PMObject {
      get { return pmGroup; }
    }


    public SEItemNodeType NodeType {
      get { return SEItemNodeType.Group; }
    }

    public void UnRegisterEvent() {
    }

    #endregion

    #region IExNode Membres

    /// <summary>
    /// Guid.Empty when no group is held; OnDelete passes this Id to PMFolder.Delete.
    /// </summary>
    public Guid Id {
      get {
        if (pmGroup != null)
          return pmGroup.Id;
        else
          return Guid.Empty;
      }
    }
    /// <summary>
    /// Raises the node's update notification first and then refreshes the view.
    /// </summary>
    public void Update() {
      NotifyUpdated();
      RefreshView();
    }

    /// <summary>
    /// Forwards to the history helper, whose nodes GetChildren lists after the group's contents.
    /// </summary>
    public ExHistoryNode AddHistory(PMDocument document) {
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

    /// <summary>
    /// Valid only while connected and while the group is not marked deleted; an exception,
    /// including one from a null group, is logged and counts as invalid.
    /// </summary>
    public override bool IsValid() {
      try {
        return Cache.ExplorerSrv.Instance.ConnectionOpened && !pmGroup.IsDeleted;
      }
      catch (Exception e) {
        NLogger.Log(e);
        return false;
      }
    }
    #endregion IExNode


    #region NSEFolder Membres

    /// <summary>
    /// Deletion happens only while connected: the selected children become PM objects and
    /// PMFolder.Delete removes them under this group's Id. When disconnected it returns false
    /// without trying; errors are logged, shown and also give false.
    /// </summary>
    public override bool OnDelete(ExecuteMenuitemsEventArgs e) {
      try {
        if (Cache.ExplorerSrv.Instance.ConnectionOpened) {
          List<IPMObject> groups = MenuHelper.Convert(e.Children);
          PMFolder.Delete(Id, groups);
          return true;
        }
        return false;


      }
      catch (Exception ex) {
        NLogger.Log(ex);
        PMZalreTix.Root.PromptFactory.ShowError(ex, false);
        return false;
      }
    }

    /// <summary>
    /// Maps the group's IconName to an index in the predefined icon set; a normal group picks
    /// between two indices by its GroupType, 4 for XGroupType.Normal and 3 otherwise, and any
    /// unlisted icon name gets 10.
    /// </summary>
    public override void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e) {
      e.IconExtractMode = IconExtractMode.Predefined;
      PMIconInfo iInfo = pmGroup.IconInfo;
      switch (iInfo.IconName) {
        case IconName.GroupConfidential:
          e.IconIndex = 6;
          break;
        case IconName.GroupModerated:
          e.IconIndex = 5;
          break;
        case IconName.GroupNormal:
          if (pmGroup.GroupType == XGroupType.Normal) {
            e.IconIndex = 4;
          }
          else {
            e.IconIndex = 3;
          }
          break;
        case IconName.GroupDeletedNormal:
          e.IconIndex = 20;
          break;
        case IconName.GroupDeletedModerated:
          e.IconIndex = 21;
          break;
        case IconName.GroupDeletedConfidential:
          e.IconIndex = 22;
          break;
        case IconName.GroupUnknown:
          e.IconIndex = 2;
          break;
        case IconName.GroupLocked:
          e.IconIndex = 1;
          break;
        case IconName.File:
          e.IconIndex = 7;
          break;
        default:
          e.IconIndex = 10;
          break;
      }
    }

    /// <summary>
    /// Builds a path under Helper\Icon next to the executing assembly, choosing the file by
    /// IconName; names not in the switch, such as IconName.File, keep the default file. Any
    /// exception is logged and yields an empty string, which then fails the File.Exists test in
    /// GetIcons.
    /// </summary>
    string IconPath {
      get {
        try {
          string iconDirectory =
            Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"Helper\Icon");
          string iconeName = "image_Folder_Normal.ico";
          PMIconInfo iInfo = pmGroup.IconInfo;

          switch (iInfo.IconName) {
            case IconName.GroupConfidential:
              iconeName = "confidential_folder.ico";
              break;
            case IconName.GroupModerated:
              iconeName = "moderated_folder.ico";
              break;
            case IconName.GroupNormal:
              if (pmGroup.GroupType == XGroupType.Normal) {
                iconeName = "image_delete_Folder_Normal.ico";
              }
              else {
                iconeName = "image_Delete_Moderated_Grou.ico";
              }
              break;
            case IconName.GroupDeletedNormal:
              iconeName = "image_Delete_Confidential_Grou.ico";
              break;
            case IconName.GroupDeletedModerated:
              iconeName = "image_Delete_Moderated_Grou.ico";
              break;
            case IconName.GroupDeletedConfidential:
              iconeName = "image_delete_Folder_Normal.ico";
              break;
            case IconName.GroupUnknown:
              iconeName = "question_XP.ico";
              break;
            case IconName.GroupLocked:
              iconeName = "lock.ico";
              break;
          }
          return Path.Combine(iconDirectory, iconeName);
        }
        catch (Exception e) {
          NLogger.Log(e);
          return string.Empty;
        }
      }
    }

    /// <summary>
    /// While connected and when the icon file exists, the file is loaded twice, at the shell's
    /// small and large sizes; otherwise the handles are left unset. Exceptions are only logged.
    /// </summary>
    public override void GetIcons(GetIconsEventArgs e) {
      try {
        if (Cache.ExplorerSrv.Instance.ConnectionOpened) {
          string iconPath = IconPath;
          if (File.Exists(iconPath)) {
            IntPtr hSmallIcon = Utils.LoadIconFromFile(iconPath, e.SmallIconSize, e.SmallIconSize);
            IntPtr hLargeIcon = Utils.LoadIconFromFile(iconPath, e.LargeIconSize, e.LargeIconSize);
            e.HSmallIcon = hSmallIcon;
            e.HLargeIcon = hLargeIcon;
          }
        }
      }
      catch (Exception ex) {
        NLogger.Log(ex);
      }
    }

    public override NSEItemAttributes GetAttributes(NSEItemAttributes requested) {
      return AttributExtractor.Get(NSEItemAttributes.None, requested, pmGroup);
    }

    public override ShellColumn[] GetColumns() {
      return SEShellColumnBuilder.Get().FolderFileColumns;
    }

    /// <summary>
    /// Groups sort by creation date, newest first, because the other group's date is passed first:
    /// if the other group was created later the result is positive and this group sorts after it.
    /// Items that are not groups use the base comparison.
    /// </summary>
    public override int CompareTo(NSEItem otherItem, ShellColumn column) {
      ExGroupNode node = otherItem as ExGroupNode;
      if (node != null) {
        return Comparer.Default.Compare(node.pmGroup.DateCreate, pmGroup.DateCreate);
      }
      else {
        return base.CompareTo(otherItem, column);
      }
    }


    /// <summary>
    /// Picks a localization key by group type, keeping the normal key for Normal and any value
    /// other than Moderated and Confidential, and returns the localized text for that key.
    /// </summary>
    internal static string TypeString(XGroupType grpType) {
      string typeString = "grp_normal";
      switch (grpType) {
        case XGroupType.Moderated:
          typeString = "grp_moderated";
          break;
        case XGroupType.Confidential:
          typeString = "grp_confidential";
          break;
      }
      return Com.EltaNex.Common.Localization.LocalizedString.Get(typeString);
    }

    /// <summary>
    /// Starts from an empty string and returns it for a missing group, while disconnected, or for
    /// unknown columns; errors also give an empty string, not null. Author needs a peer lookup by
    /// AuthorId and stays empty when no peer is found; Subject and Comment both show the
    /// description, and Kind shows the localized group type.
    /// </summary>
    public override object GetColumnValue(ShellColumn column) {
      object result = string.Empty;

      if (pmGroup == null)
        return result;
      try {
        if (Cache.ExplorerSrv.Instance.ConnectionOpened) {

          switch (column.PropertyIdentifier) {
            case (short)Column.PropertyIdentifier.PKEY_ItemNameDisplay:
              result = pmGroup.Name;
              break;
            case (short)Column.PropertyIdentifier.PKEY_Author:
              XPeer peer = PMZalreTix.Root.PeerService.LoadPeerById(pmGroup.AuthorId);
              if (peer != null)
                result = peer.Name;
              break;
            case (short)Column.PropertyIdentifier.PKEY_DateCreated:
              result = pmGroup.DateCreate.ToLocalTime();
              break;
            case (short)Column.PropertyIdentifier.PKEY_Subject:
              result = pmGroup.Description;
              break;
            case (short)Column.PropertyIdentifier.PKEY_DateModified:
              DateTime updateDate = pmGroup.DateUpdate.ToLocalTime();
              // A missing update date falls back to the creation date. The check is made on the
              // stored value, before the local-time conversion.
              if (pmGroup.DateUpdate == DateTime.MinValue)
                result = pmGroup.DateCreate.ToLocalTime();
              else
                result = updateDate;
              break;
            case (short)Column.PropertyIdentifier.PKEY_Kind:
              result = TypeString(pmGroup.GroupType);
              break;
            case (short)Column.PropertyIdentifier.PKEY_Comment:
              result = pmGroup.Description;
              break;
            default:
              result = string.Empty;
              break;
          }
        }
      }
      catch (System.Runtime.Remoting.RemotingException re) {
        result = string.Empty;
      }
      catch (Exception e) {
        NLogger.Log(e);
        result = string.Empty;
      }
      return result;
    }

    /// <summary>
    /// Lists contents from the deserializer field, then history nodes, then check-out nodes; a null
    /// field skips the contents rather than recreating the deserializer.
    /// </summary>
    public override IEnumerable GetChildren(GetChildrenEventArgs e) {
      ArrayList r = new ArrayList();
      if (deserializer != null)
        r.AddRange(deserializer.GetChildren(pmGroup, e));
      foreach (var item in histories) {
        r.Add(item);
      }
      foreach (var item in checkOuts) {
        r.Add(item);
      }
      return r;
    }
    /// <summary>
    /// Starts with the base view. When connected, a group not yet accepted shows a localized
    /// message instead; when disconnected, a start view bound to the root folder is returned. An
    /// exception is logged and whichever view was set so far is returned.
    /// </summary>
    public override NSEShellView GetCustomView() {
      NSEShellView shellView = base.GetCustomView();
      try {
        if (Cache.ExplorerSrv.Instance.ConnectionOpened) {
          if (pmGroup != null && !pmGroup.Accepted) {
            shellView = new MessageView();
            ((MessageView)shellView).Message = LocalizedString.Get("Message.ExplorerRequest");
          }
        }
        else {
          shellView = new StartZalreTixView();
          ((StartZalreTixView)shellView).RootFolder = this.RootFolder;
          return shellView;
        }
      }
      catch (Exception ex) {
        NLogger.Log(ex);
      }
      return shellView;
    }

    public override void Serialize(BinaryWriter writer) {
      Deserializer.Serialize(this, writer);
    }
    /// <summary>
    /// Children are read back only while connected and for a browsable group; otherwise, or after
    /// logging an error, null is returned.
    /// </summary>
    public override NSEItem DeserializeChild(BinaryReader reader) {
      try {
        if (Cache.ExplorerSrv.Instance.ConnectionOpened
            && pmGroup != null
            && pmGroup.Browsable)
          return Deserializer.DeserializeChild(reader);
        return null;
      }
      catch (Exception ex) {
        NLogger.Log(ex);
        return null;
      }
    }

    /// <summary>
    /// Empty while disconnected; remoting errors are silent, others are logged.
    /// </summary>
    public override string GetDisplayName() {
      string displayName = string.Empty;
      if (Cache.ExplorerSrv.Instance.ConnectionOpened)
        try {
          displayName = pmGroup.Name;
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

    /// <summary>
    /// A new one-element int array holds 0, so the task pane gets the single column index 0.
    /// </summary>
    public override int[] GetXPTaskPaneColumnIndices() {
      int[] tpColumns = new int[1];
      return tpColumns;
    }

    public override string GetInfoTip() {
      try {
        if (Cache.ExplorerSrv.Instance.ConnectionOpened) {
          if (pmGroup != null)
            return pmGroup.InfoTip;
          return string.Empty;
        }
        return string.Empty;
      }
      catch (Exception ex) {
        NLogger.Log(ex);
        return string.Empty;
      }
    }
    /// <summary>
    /// Rename requests for groups are always refused.
    /// </summary>
    public override bool OnChangeName(ChangeNameEventArgs e) {
      return false;
    }

    #endregion

    #region Menu

    public override bool OnOpen(ExecuteMenuitemsEventArgs e) {
      return MenuHelper.OnOpen(e);
    }
    /// <summary>
    /// Menu commands run against the group's GroupContent object, not the PMGroup itself;
    /// GetMenuItems builds background menus from the same object.
    /// </summary>
    public override void OnExecuteMenuItem(ExecuteMenuitemsEventArgs e) {
      MenuHelper.ExecuteMenuItem(e, pmGroup.GroupContent);
    }

    public override void GetMenuItems(GetMenuitemsEventArgs e) {
      if (e.Children.Length == 0) {
        MenuHelper.GetBackGroundMenus(pmGroup.GroupContent, e);
      }
      else {
        MenuHelper.GetContextualMenus(e);
      }
    }

    /// <summary>
    /// The base draws before the helper, while for measuring the helper runs before the base.
    /// </summary>
    public override void OnDrawMenuItem(NSEDrawItemEventArgs e) {
      base.OnDrawMenuItem(e);
      MenuHelper.OnDrawMenuItem(e);
    }
    public override void OnMeasureMenuItem(NSEMeasureItemEventArgs e) {
      MenuHelper.OnMeasureMenuItem(e);
      base.OnMeasureMenuItem(e);
    }

    #endregion

    #region Drag & Drop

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
    /// Data objects are produced only while the connection is open.
    /// </summary>
    public override void GetDataObject(GetDataObjectEventArgs e) {
      if (Cache.ExplorerSrv.Instance.ConnectionOpened)
        m_drag_drop_helper.GetDataObject(e);
    }

    #endregion

    /// <summary>
    /// The interface's NotifyUpdated is forwarded to the node's own NotifyUpdated, the same call
    /// Update makes.
    /// </summary>
    void IExNode.NotifyUpdated() => NotifyUpdated();
  } // class ExGroupNode
} // namespace ZalreTix.NSExtension.Nodes
