/*
 * Declares document-level UI operations keyed mostly by Guid. These cover opening documents
 * read-only, for modification, with another program or as releases, and printing, checking in,
 * merging, undoing check-outs, renaming and index management. Many methods take a window handle,
 * and several take an async flag plus optional close and error callbacks.
 */
#pragma warning disable 1591
using System;
using System.Collections;
using System.Collections.Generic;

using Com.EltaNex.Common.DocumentService;
using System.Windows.Forms;

namespace SEInterfaces.UILogic {
	/// <summary>
	/// Callback that gets a title, a message and a document Guid and returns a DialogResult; the
	/// merge and open overloads accept it as closeCallBack or afterCloseCallBack.
	/// </summary>
	public delegate DialogResult AfterCloseCallBack(String title, String message, Guid documentId);
	public interface IDocumentLogic {
        bool IsDocStillOpen(string path);
        /// <summary>
        /// open for view
        /// </summary>
        /// <param name="documentId"></param>
        /// <param name="async"></param>
        void OpenDocumentReadOnly(IntPtr hwnd,Guid documentId, bool async);

        bool CanPrint(Guid documentId);

        /// <summary>
        /// Print a document
        /// </summary>
        /// <param name="documentId"></param>
        /// <param name="ownerhandle"></param>
        void Print(Guid documentId, IntPtr ownerhandle);
        void CheckIn(IList<Guid> documentsId, bool async, IntPtr ownerHanlder);

        /// <summary>
        /// The MergeReleases and MergeDocument overloads differ in whether they take a window
        /// handle and a close callback, and in whether the input is a local IRelease or IDocument
        /// or a remote type from SEInterfaces.Remotable.
        /// </summary>
        void MergeReleases(IList<IRelease> releases, bool async, System.IntPtr hwnd, AfterCloseCallBack closeCallBack );
        void MergeReleases(IList<IRelease> releases, bool async, System.IntPtr hwnd);
        void DeleteReleases(Guid did, IList<Guid> releasesId, IntPtr hwnd);
        void MergeDocument(IDocument document, bool async);
        void MergeDocument(IDocument document, bool async, IntPtr hwnd, AfterCloseCallBack closeCallBack);
        void MergeDocument(SEInterfaces.Remotable.IRemoteDocument document, bool async, IntPtr hwnd);
        void MergeReleases(IList<SEInterfaces.Remotable.IRemoteRelease> remoteReleases, bool async, IntPtr hwnd);

        void OpenForModification(Guid documentId, bool async);
        void OpenForModification(Guid documentId, bool async, System.IntPtr hwnd, AfterCloseCallBack closeCallBack );
       
        /// <summary>
        /// The two overloads differ only in the leading hwnd; both take a close callback and a
        /// UIErrorTrappedCallBack.
        /// </summary>
        void OpenDocumentOrRelease(Guid cid, bool backgroundProcess, bool isRelease,AfterCloseCallBack afterCloseCallBack, UIErrorTrappedCallBack errorTrappedCallBack);
        void OpenDocumentOrRelease(IntPtr hwnd, Guid cid, bool backgroundProcess, bool isRelease, AfterCloseCallBack afterCloseCallBack, UIErrorTrappedCallBack errorTrappedCallBack);
        void ForczalreTixhronization(List<Guid> dids,IntPtr ownerHandle);
        bool Rename(Guid did, String name);

        bool UndoCheckOut(IList<Guid> dids, IntPtr ownerHandle);
        bool UndoCheckOut(Guid did, IntPtr ownerHandle);
        bool AddFilesAsNewVersions(Guid did, IList<String> files, IntPtr ownerHandle);

        void OpenWith(IntPtr hwnd,Guid documentId);

        /// <summary>
        /// DeleteFromIndex and AddToIndex take the same arguments: a handle, an array of Guids and
        /// the Boolean isDoc.
        /// </summary>
        void DeleteFromIndex(IntPtr handle, Guid[] dids, Boolean isDoc);
        void AddToIndex(IntPtr handle, Guid[] dids, Boolean isDoc);

        bool IsImageExtension(String fileName);
	}
}
