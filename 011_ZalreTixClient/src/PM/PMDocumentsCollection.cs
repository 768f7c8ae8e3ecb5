/*
 * Lists one folder's documents, fetched again from the folder service on each load: trash folders
 * keep only deleted documents as trash entries, and other folders keep only non-deleted ones.
 */
namespace ZalreTix.Client.PM {
	using System.Collections.Generic;
	using Remote.Dto;

	public class PMDocumentsCollection : PMCollection<PMDocument> {
		private readonly PMFolder parentFolder;

		public PMDocumentsCollection(PMFolder parentFolder) {
			this.parentFolder = parentFolder;
		}

		public override void UnRegisterEvents() {
		}

		// Многопоточность
		protected override void LoadItems() {
			if (parentFolder.Browsable) {
				if (parentFolder is PMTrashFolder) {
					if (!parentFolder.IsDeleted) {
						IList<XDocument> items = PMZalreTix.Root.FolderService.GetDocuments(parentFolder.Id);
						foreach (XDocument item in items) {
							if (item.IsDeleted)
								PMCollection<PMDocument>.Add(this, PMZalreTix.Root.CreatePMTrashDocument(item.Id));
						}
					} else {
						// A deleted trash folder, like an unbrowsable folder, is left empty
						// without calling the service.
						base.Clear();
					}
				} else {
					IList<XDocument> items = PMZalreTix.Root.FolderService.GetDocuments(parentFolder.Id);
					foreach (XDocument item in items) {
						if (!item.IsDeleted) {
							// Each create-and-add step holds the collection's own monitor.
							lock(this) {
								PMDocument document = PMZalreTix.Root.CreatePMDocument(item.Id);
							PMCollection<PMDocument>.Add(this, document);
							}
						}
					}
				}
			} else {
				base.Clear();
			}
		}
	}
}
