/*
 * Builds the shell drag-and-drop payload for dragged PM items as file paths under the SE folder's
 * temp subfolder. ItemDrag fills one shared ShellDataObject, and CreateDataObject returns that
 * same object, so call ItemDrag first.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ZalreTix.Client.PM;

namespace ZalreTix.Client.UIAdapters.WinForms
{
	public class DataObjectProvider: IDataObjectProvider
	{
		public DataObject CreateDataObject()
		{
			return dataObject;
		}

		public void ItemDrag(IList drags)
		{
			// Any other IList type leaves the data object as the last drag left it.
			List<IPMObject> list = drags as List<IPMObject>;
			if (list != null)
			{
				List<string> filePathes = new List<string>();

				string localPath = PMZalreTix.Root.DataService.GetSEFolder();
				foreach (IPMObject pmObject in list)
				{
					string name = null;

					if (pmObject is PMDocument)
						name = ((PMDocument)pmObject).Name;
					else if (pmObject is PMRelease)
						name = Path.GetFileName(((PMRelease)pmObject).FullPath);

					if (name != null)
					{
						// For example, SE folder C:\se and document a.txt give C:\se\temp\a.txt.
						string filePath = Path.Combine(Path.Combine(localPath, "temp"), name);
						filePathes.Add(filePath);						
					}
				}


				// If even one item is neither a document nor a release, the drop gets no files at
				// all.
				if (filePathes.Count == list.Count)
				{
					dataObject.Downloaded = false;
					dataObject.CanDropIntoExplorer = true;
					dataObject.SetData(DataFormats.FileDrop, filePathes.ToArray());
					dataObject.SetData("Preferred DropEffect", DragDropEffects.Move);
					dataObject.SetData("InShellDragLoop", 1);
				}
				else
				{
					dataObject.SetData(DataFormats.FileDrop, new string[] {});
				}
			}
		}

		private readonly ShellDataObject dataObject = new ShellDataObject();
	}
}
