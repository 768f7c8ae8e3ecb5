using System;
using System.Windows.Forms;

namespace ZalreTix.Client.UIAdapters
{
    /// <summary>
    /// A drag over a view: the WinForms drag arguments, the view's window and whether the data
    /// comes from outside the program (files from Explorer) or from the views' own items.
    /// </summary>
    public class SEDragEventArgs : EventArgs
    {
        private readonly DragEventArgs dragArgs;
        private readonly IntPtr handle;
        private readonly bool fromExternal;

        public SEDragEventArgs(DragEventArgs dragArgs, IntPtr handle, bool fromExternal)
        {
            this.dragArgs = dragArgs;
            this.handle = handle;
            this.fromExternal = fromExternal;
        }

        public DragEventArgs DragArgs
        {
            get { return dragArgs; }
        }

        public IntPtr Handle
        {
            get { return handle; }
        }

        public bool FromExternal
        {
            get { return fromExternal; }
        }
    }

    /// <summary>
    /// How a list view shows one column: alignment and width (-1 header size, -2 content size).
    /// </summary>
    public class SEColumnProperty
    {
        public HorizontalAlignment TextAlign { get; set; }
        public int Width { get; set; }
    }
}
