/*
 * Wraps WinForms drag data together with a window handle, and tells external drops by the data
 * format they lack.
 */
using System;
using System.Windows.Forms;

namespace Com.EltaNex.Common.UI.NextUI
{
    public class UIDragEventArgs
    {
        private readonly DragEventArgs dragArgs;
        private readonly IntPtr handle;

        public UIDragEventArgs(DragEventArgs dragArgs, IntPtr handle, bool fromExternal)
		{
			this.dragArgs = dragArgs;
			this.handle = handle;
		}

		public DragEventArgs DragArgs
		{
			get { return dragArgs; }
		}

		public IntPtr Handle
		{
			get { return handle; }
		}

		/// <summary>
		/// Tests the data object passed in, not DragArgs.Data; any object without a "FromInternal"
		/// format counts as external.
		/// </summary>
		public bool FromExternal(IDataObject obj)
		{
			return !obj.GetDataPresent("FromInternal");
		}
    }
}
