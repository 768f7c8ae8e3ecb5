// Stand-in for GalleNia.EZNamespaceExtensions: the base classes of an extension's items and folders
// (called members only). The extension overrides the virtual members; what the library does for
// Explorer (listing children, telling views of added, deleted, renamed and updated items) is kept
// here as the folder's list of shown children and the Changed event, which a host reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace GalleNia.EZNamespaceExtensions
{
    public class NSEItem
    {
        /// <summary>Raised when the extension reports an item added, deleted or updated, or a view to refresh.</summary>
        public static event EventHandler<NSEChangedEventArgs> Changed;

        public NSEFolder ParentFolder { get; set; }
        public NSEFolder RootFolder { get; internal set; }

        public virtual string GetDisplayName() { return GetType().Name; }
        public virtual string GetDisplayNameEx(DisplayNameFlags flags) { return GetDisplayName(); }
        public virtual string GetInfoTip() { return string.Empty; }
        public virtual NSEItemAttributes GetAttributes(NSEItemAttributes requested) { return NSEItemAttributes.None; }
        public virtual object GetColumnValue(ShellColumn column) { return null; }
        public virtual FileDescriptor GetFileDescriptor() { return null; }
        public virtual bool IsValid() { return true; }
        public virtual void Serialize(BinaryWriter writer) { }
        public virtual void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e) { }
        public virtual void GetIcons(GetIconsEventArgs e) { }
        public virtual void GetOverlayIcon(GetOverlayIconEventArgs e) { }
        public virtual bool OnChangeName(ChangeNameEventArgs e) { return false; }
        public virtual void DragEnter(NSEDragEventArgs e) { e.Effect = DragDropEffects.None; }
        public virtual void DragOver(NSEDragEventArgs e) { e.Effect = DragDropEffects.None; }
        public virtual void DragDrop(NSEDragEventArgs e) { }

        /// <summary>Orders two items by the column's values (by display name when a value is missing).</summary>
        public virtual int CompareTo(NSEItem otherItem, ShellColumn column)
        {
            object mine = column == null ? null : GetColumnValue(column);
            object other = column == null ? null : otherItem.GetColumnValue(column);
            if (mine is IComparable && other != null && mine.GetType() == other.GetType())
                return ((IComparable)mine).CompareTo(other);
            return string.Compare(GetDisplayName(), otherItem.GetDisplayName(), StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>Tells the views the item changed (name, icon, overlay, columns).</summary>
        public void NotifyUpdated()
        {
            Raise(NSEChange.Updated, this);
        }

        /// <summary>Takes the item out of its folder's view.</summary>
        public void Delete()
        {
            if (ParentFolder != null)
                ParentFolder.shown.Remove(this);
            Raise(NSEChange.Deleted, this);
        }

        /// <summary>Starts editing the item's name in the view; the new name arrives through OnChangeName.</summary>
        public void BeginLabelEdit()
        {
            Raise(NSEChange.LabelEdit, this);
        }

        internal static void Raise(NSEChange change, NSEItem item)
        {
            Changed?.Invoke(item, new NSEChangedEventArgs(change));
        }
    }

    public enum NSEChange
    {
        Added,
        Deleted,
        Updated,
        LabelEdit,
        ViewRefreshed,
        Browsed,
    }

    public class NSEChangedEventArgs : EventArgs
    {
        public NSEChangedEventArgs(NSEChange change)
        {
            Change = change;
        }

        public NSEChange Change { get; private set; }
    }

    public class NSEFolder : NSEItem
    {
        internal readonly List<NSEItem> shown = new List<NSEItem>();
        ChildrenType shownType = ChildrenType.Folders | ChildrenType.NonFolders;

        public virtual IEnumerable GetChildren(GetChildrenEventArgs e) { return null; }
        public virtual NSEItem DeserializeChild(BinaryReader reader) { return null; }
        public virtual ShellColumn[] GetColumns() { return new ShellColumn[0]; }
        public virtual int[] GetXPTaskPaneColumnIndices() { return new int[0]; }
        public virtual NSETargetInfo GetNSETargetInfo() { return new NSETargetInfo(GetDisplayName(), NSETarget.Folder, NSEItemAttributes.IsFolder); }
        /// <summary>A view to show instead of the standard list; null keeps the standard one.</summary>
        public virtual NSEShellView GetCustomView() { return null; }
        public virtual void GetMenuItems(GetMenuitemsEventArgs e) { }
        public virtual void OnExecuteMenuItem(ExecuteMenuitemsEventArgs e) { }
        public virtual bool OnOpen(ExecuteMenuitemsEventArgs e) { return false; }
        public virtual bool OnDelete(ExecuteMenuitemsEventArgs e) { return false; }
        public virtual void OnMeasureMenuItem(NSEMeasureItemEventArgs e) { }
        public virtual void OnDrawMenuItem(NSEDrawItemEventArgs e) { }
        public virtual void GetDataObject(GetDataObjectEventArgs e) { }
        public virtual void OnViewInitialized() { }
        public virtual void OnViewDestroyed() { }
        public virtual void OnCommonDialogOKButtonClicked(CommonDialogOKButtonClickedEventArgs e) { }

        /// <summary>
        /// The children as the folder's view shows them: GetChildren's items of the type asked,
        /// each given this folder as parent and this folder's root.
        /// </summary>
        public IList<NSEItem> ListChildren(ChildrenType childrenType)
        {
            shownType = childrenType;
            shown.Clear();
            IEnumerable children = GetChildren(new GetChildrenEventArgs(childrenType));
            if (children != null)
                foreach (object child in children)
                    if (child is NSEItem)
                        Adopt((NSEItem)child);
            return shown.AsReadOnly();
        }

        void Adopt(NSEItem child)
        {
            child.ParentFolder = this;
            child.RootFolder = RootFolder ?? this;
            shown.Add(child);
        }

        /// <summary>Shows a new child in the folder's view.</summary>
        public void AddChild(NSEItem item)
        {
            Adopt(item);
            Raise(NSEChange.Added, item);
        }

        /// <summary>Lists the children again.</summary>
        public void RefreshView()
        {
            ListChildren(shownType);
            Raise(NSEChange.ViewRefreshed, this);
        }

        /// <summary>Makes the view show the given folder.</summary>
        public void BrowseToChild(NSEItem item)
        {
            Raise(NSEChange.Browsed, item);
        }

        /// <summary>
        /// Registers the extension with the shell: its class under HKCR\CLSID (name, info tip, icon)
        /// and its place in the namespace (Desktop\NameSpace; also MyComputer when NSEVisibility is Both).
        /// </summary>
        public static void RegisterExtension(Type type)
        {
            NSETargetInfo info = ((NSEFolder)Activator.CreateInstance(type)).GetNSETargetInfo();
            string clsid = type.GUID.ToString("B").ToUpperInvariant();
            using (var key = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@"CLSID\" + clsid))
            {
                key.SetValue("", info.Name ?? string.Empty);
                key.SetValue("InfoTip", info.InfoTip ?? string.Empty);
                key.CreateSubKey("DefaultIcon").SetValue("", (info.IconFile ?? string.Empty) + "," + info.IconIndex);
                key.CreateSubKey(@"ShellFolder").SetValue("Attributes", unchecked((int)info.Attributes));
            }
            foreach (string place in Places(info))
                Microsoft.Win32.Registry.LocalMachine.CreateSubKey(place + clsid).SetValue("", info.Name ?? string.Empty);
        }

        public static void UnregisterExtension(Type type)
        {
            string clsid = type.GUID.ToString("B").ToUpperInvariant();
            Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + clsid, false);
            foreach (string place in Places(null))
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(place + clsid, false);
        }

        static IEnumerable<string> Places(NSETargetInfo info)
        {
            const string explorer = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\";
            yield return explorer + @"Desktop\NameSpace\";
            if (info == null || info.NSEVisibility == NSEVisibility.Both)
                yield return explorer + @"MyComputer\NameSpace\";
        }
    }

    /// <summary>Where and how the extension's root folder appears in the shell.</summary>
    public class NSETargetInfo
    {
        public NSETargetInfo(string name, NSETarget target, NSEItemAttributes attributes)
        {
            Name = name;
            Target = target;
            Attributes = attributes;
        }

        public string Name { get; private set; }
        public NSETarget Target { get; private set; }
        public NSEItemAttributes Attributes { get; private set; }
        public NSEVisibility NSEVisibility { get; set; }
        public string IconFile { get; set; }
        public int IconIndex { get; set; }
        public string InfoTip { get; set; }
        public string FileSystemFolder { get; set; }
    }

    /// <summary>The extension's custom view, shown in place of the folder's list.</summary>
    public class NSEShellView : UserControl
    {
        public virtual bool OnCreateView() { return true; }
    }
}
