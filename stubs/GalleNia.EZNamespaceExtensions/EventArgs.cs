// Stand-in for GalleNia.EZNamespaceExtensions: the event data the library hands to an extension's
// items and folders, with the members the callers use.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GalleNia.EZNamespaceExtensions
{
    public class GetChildrenEventArgs : EventArgs
    {
        public GetChildrenEventArgs(ChildrenType childrenType)
        {
            ChildrenType = childrenType;
        }

        public ChildrenType ChildrenType { get; private set; }
    }

    public class GetMenuitemsEventArgs : EventArgs
    {
        public GetMenuitemsEventArgs(ShellMenu menu, NSEItem[] children)
        {
            Menu = menu;
            Children = children;
        }

        public ShellMenu Menu { get; private set; }
        /// <summary>The selected items; empty for the folder's background menu.</summary>
        public NSEItem[] Children { get; private set; }
    }

    public class ExecuteMenuitemsEventArgs : EventArgs
    {
        public ExecuteMenuitemsEventArgs(ShellMenuItem menuItem, NSEItem[] children, IntPtr hWnd)
        {
            MenuItem = menuItem;
            Children = children;
            HWnd = hWnd;
        }

        public ShellMenuItem MenuItem { get; private set; }
        public NSEItem[] Children { get; private set; }
        public IntPtr HWnd { get; private set; }
    }

    public class NSEMeasureItemEventArgs : EventArgs
    {
        public NSEMeasureItemEventArgs(ShellMenuItem menuItem, Graphics graphics)
        {
            MenuItem = menuItem;
            Graphics = graphics;
        }

        public ShellMenuItem MenuItem { get; private set; }
        public Graphics Graphics { get; private set; }
        public int ItemHeight { get; set; }
        public int ItemWidth { get; set; }
    }

    public class NSEDrawItemEventArgs : EventArgs
    {
        public NSEDrawItemEventArgs(ShellMenuItem menuItem, Graphics graphics, Rectangle bounds, DrawItemState state)
        {
            MenuItem = menuItem;
            Graphics = graphics;
            Bounds = bounds;
            State = state;
        }

        public ShellMenuItem MenuItem { get; private set; }
        public Graphics Graphics { get; private set; }
        public Rectangle Bounds { get; private set; }
        public DrawItemState State { get; private set; }
        public Font Font { get { return SystemInformation.MenuFont; } }
        public Color ForeColor
        {
            get { return (State & DrawItemState.Selected) != 0 ? SystemColors.HighlightText : SystemColors.MenuText; }
        }
    }

    /// <summary>
    /// The data of a drag or a copy: the dragged items (Children) beside the usual clipboard
    /// formats, and the drop effects the shell exchanges with the source.
    /// </summary>
    public class NSEDataObject : DataObject
    {
        public NSEDataObject(NSEItem[] children)
        {
            Children = children;
        }

        public NSEItem[] Children { get; private set; }

        public DragDropEffects PreferredDropEffect
        {
            get { return GetEffect("Preferred DropEffect"); }
            set { SetData("Preferred DropEffect", value); }
        }

        public DragDropEffects PerformedDropEffect
        {
            get { return GetEffect("Performed DropEffect"); }
            set { SetData("Performed DropEffect", value); }
        }

        DragDropEffects GetEffect(string format)
        {
            object effect = GetData(format);
            return effect is DragDropEffects ? (DragDropEffects)effect : DragDropEffects.None;
        }

        /// <summary>
        /// Offers the items as files: the file descriptors of the children (FileGroupDescriptor),
        /// and the file-system folders among them as a file drop.
        /// </summary>
        public void SetHasFileData()
        {
            var descriptors = new System.Collections.Generic.List<FileDescriptor>();
            var folders = new System.Collections.Generic.List<string>();
            foreach (NSEItem child in Children ?? new NSEItem[0])
            {
                FileDescriptor descriptor = child.GetFileDescriptor();
                if (descriptor != null)
                    descriptors.Add(descriptor);
                NSETargetInfo info = child is NSEFolder ? ((NSEFolder)child).GetNSETargetInfo() : null;
                if (info != null && !string.IsNullOrEmpty(info.FileSystemFolder))
                    folders.Add(info.FileSystemFolder);
            }
            SetData("FileGroupDescriptor", descriptors.ToArray());
            if (folders.Count > 0)
                SetData(DataFormats.FileDrop, folders.ToArray());
        }
    }

    public class NSEDragEventArgs : EventArgs
    {
        public NSEDragEventArgs(NSEDataObject data, int keyState, DragDropEffects effect, IntPtr hWnd)
        {
            Data = data;
            KeyState = keyState;
            Effect = effect;
            HWnd = hWnd;
        }

        public NSEDataObject Data { get; private set; }
        public int KeyState { get; private set; }
        public DragDropEffects Effect { get; set; }
        public IntPtr HWnd { get; private set; }
    }

    public class GetDataObjectEventArgs : EventArgs
    {
        public GetDataObjectEventArgs(NSEItem[] children)
        {
            Children = children;
            DataObject = new NSEDataObject(children);
        }

        public NSEItem[] Children { get; private set; }
        public NSEDataObject DataObject { get; private set; }
    }

    public class GetIconFileAndIndexEventArgs : EventArgs
    {
        public IconExtractMode IconExtractMode { get; set; }
        public string IconFile { get; set; }
        public int IconIndex { get; set; }
    }

    public class GetIconsEventArgs : EventArgs
    {
        public GetIconsEventArgs(int smallIconSize, int largeIconSize)
        {
            SmallIconSize = smallIconSize;
            LargeIconSize = largeIconSize;
        }

        public int SmallIconSize { get; private set; }
        public int LargeIconSize { get; private set; }
        public IntPtr HSmallIcon { get; set; }
        public IntPtr HLargeIcon { get; set; }
    }

    public class GetOverlayIconEventArgs : EventArgs
    {
        public OverlayIconType OverlayIconType { get; set; }
        public string IconFile { get; set; }
    }

    public class ChangeNameEventArgs : EventArgs
    {
        public ChangeNameEventArgs(string newName)
        {
            NewName = newName;
        }

        public string NewName { get; private set; }
    }

    public class CommonDialogOKButtonClickedEventArgs : EventArgs
    {
    }
}
