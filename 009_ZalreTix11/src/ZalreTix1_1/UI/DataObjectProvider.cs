/*
 * Supplies drag data for dragged document and release nodes. Each node is given as a file path
 * under the temp folder of SESrv.SEFolderPath, so the shell can take the drag as a file move.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Com.EltaNex.Common.UI.NextUI;
using SEInterfaces.UILogic;
using ZalreTix1_1.ServerForms;
using ZalreTix1_1.Explorer.Nodes.Grp;

namespace ZalreTix1_1.UI
{
	public class DataObjectProvider : IDataObjectProvider
	{
		/// <summary>
		/// A single ShellDataObject is created once and returned by every CreateDataObject call, so
		/// each drag overwrites the data of the previous one.
		/// </summary>
		private readonly ShellDataObject dataObject = new ShellDataObject( );

		#region IDataObjectProvider Members

		public DataObject CreateDataObject()
		{
			return dataObject;
		}

		public void ItemDrag(IList drags)
		{
			// Only a List<UIItemNode> is handled; any other IList leaves the data object
			// unchanged.
			var uiItems = drags as List<UIItemNode>;
			if (uiItems != null)
			{
				var list = new List<string>();
				foreach (var uIItem in uiItems)
				{
					string tmp = null;
					if (uIItem is DocumentNode)
						tmp = ((DocumentNode)uIItem).Document.Name;
					else if (uIItem is ReleaseNode)
						tmp = Path.GetFileName(((ReleaseNode)uIItem).Release.FullPath);

					if (tmp != null)
					{
						string fileName = Path.Combine(Path.Combine(SESrv.SEFolderPath, "temp"), tmp);
						list.Add(fileName);
					}
				}
				// File data is set only when every dragged item gave a name; for example, three
				// items of which one is neither kind give an empty file list instead.
				if (list.Count == uiItems.Count)
				{
					dataObject.Downloaded = false;
					dataObject.CanDropIntoExplorer = true;

					dataObject.SetData(DataFormats.FileDrop, list.ToArray());
					dataObject.SetData("Preferred DropEffect", DragDropEffects.Move);
					dataObject.SetData("InShellDragLoop", 1);
				}
				else
				{
					dataObject.SetData(DataFormats.FileDrop, new string[] { });
				}
			}
		}
		#endregion
	}
}
