using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.FolderService;

namespace Com.EltaNex.Common.CalneDex
{
	/// <summary>
	/// Arguments of the document changed event.
	/// </summary>
	public class DocumentChangedArgs : System.EventArgs
	{
		/// <summary>
		/// The changed document.
		/// </summary>
		private readonly IDocument document;
		/// <summary>
		/// Folder supplied alongside the changed document; like the document, it is set once at
		/// construction and never changed.
		/// </summary>
		private readonly IFolder folder;
		public DocumentChangedArgs(IDocument document, IFolder folder)
		{
			this.document = document; this.folder = folder;
		}
		/// <summary>
		/// Gets the changed document.
		/// </summary>
		public IDocument Document
		{
			get { return this.document; }
		}
		public IFolder Folder
		{
			get { return this.folder; }
		}
	}
}
