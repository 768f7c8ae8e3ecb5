/*
 * Lists documents checked out under a fixed set of folders and groups, and rebuilds the list on
 * each load by asking the document service about each browsable parent.
 */
namespace ZalreTix.Client.PM {
	using System;
	using Remote.Dto;
	using System.Collections.Generic;

	public class PMDocumentsCheckedOutCollection : PMCollection<PMDocument> {
		private readonly IList<IPMObject> m_parents;

		public PMDocumentsCheckedOutCollection(IEnumerable<IPMObject> parents) {
			m_parents = new List<IPMObject>();
			foreach (IPMObject folder in parents) {
				// Any other parent type throws before the list is built, so no instance can hold a
				// parent of another kind.
				if (!(folder is PMFolder) && !(folder is PMGroup))
					throw new Exception("Only PMFolder and PMGroup are allowed");
				m_parents.Add(folder);
			}
		}

		protected override void LoadItems() {
			base.Clear();
			foreach (IPMObject parent in m_parents) {
				if (parent.Browsable) {
					IList<XDocument> documents = PMZalreTix.Root.DocumentService.FindCheckedOut(parent.Id);
					if (documents != null)
						foreach (XDocument document in documents)
							base.Add(PMZalreTix.Root.CreatePMDocument(document.Id));
				}
			}

		}
	}
}
