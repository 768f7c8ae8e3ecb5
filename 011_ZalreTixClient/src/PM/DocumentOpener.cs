/*
 * Opens stored documents and releases in external applications and tracks each open until it
 * closes. The public entry points build an OpenDocContext of flags and check the local peer's
 * rights. They then hand over to the private Open, which checks completeness, offers checkout and
 * reconciles any file already on disk through PrepareFileOpening. It then either launches the file
 * through OpenFSObject or merges releases through MergeReleases. Each tracked launch goes into the
 * shared openedDocs map, keyed by its Office listener or XProcessBag. Close, quit and exit events
 * look up that key, and AfterDocClose then deletes temporary copies or offers check-in on a
 * background thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZalreTix.Client.Commands;
using ZalreTix.Client.PM;
using ZalreTix.Remote.Dto;
using MergerInterface;
using Windows;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using ZalreTix.Client.Windows;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;
using System.Runtime.Remoting;
using Com.EltaNex.Tools;


namespace ZalreTix.Client.PM
{
	/// <summary>
	/// All state lives in the static openedDocs map, shared by every caller, by the close events
	/// and by the background check-in thread, so every access to it takes a lock on the map.
	/// </summary>
	public static class DocumentOpener
	{
		/// <summary>
		/// Maps each tracking handler (an IOfficeDocumentListener or an XProcessBag) to the
		/// OpenDocInfo holding the opened object, its path and its context. Using the handler as
		/// the key lets an event sender find its own entry directly.
		/// </summary>
		private static readonly Dictionary<object,
			OpenDocInfo> openedDocs = new Dictionary<object, OpenDocInfo>();

		#region Open

		/// <summary>
		/// Starts with an empty context, so neither ReadOnly nor ReadWrite is preset, only read
		/// permission is required, and TryHandleCheckout will ask the user whether to open
		/// read-only or check out.
		/// </summary>
		public static void Open(PMDocument document)
		{
			if (document == null)
				throw new InvalidOperationException("DocumentIsNull");

			var openContext = new OpenDocContext();

			// An empty or null result means the open is allowed; any other value is a localization
			// key, formatted with the document name into the exception text.
			var openPermissionMessage = CheckPermission(document.Id, openContext);
			if (!string.IsNullOrEmpty(openPermissionMessage))
				throw new Exception(LocalizedString.Get(openPermissionMessage, document.Name));

			Open(document, openContext);

		}

		/// <summary>
		/// Opens one release as a read-only copy without any checkout. The server must report the
		/// release as complete, and a failing completeness query counts as incomplete.
		/// </summary>
		public static void Open(PMRelease release)
		{
			if (release == null)
				throw new InvalidOperationException("ReleaseIsNull");

			bool isReleaseComplete = false;
			// Any exception from the service is only traced, which leaves isReleaseComplete false
			// so the user sees the incomplete-release error instead of an exception.
			try
			{
				isReleaseComplete = PMZalreTix.Root.DocumentService.IsReleaseComplete(release.DocumentId, release.Id);
			}
			catch (Exception exe)
			{
				Trace.WriteLine($"!> IsRlCmpl for {release.Id}: {exe}");
			}

			if (!isReleaseComplete)
			{
				PMZalreTix.Root.PromptFactory.ShowError("Error.ReleaseIncomplete", null, release.Sequence.ToString());
				return;
			}

			// A null result means the release file was written; any other value is an error string
			// handled in the else branch.
			var error = PMZalreTix.Root.DocumentService.SaveReleaseOnFS(release.Id, null, true);
			if (error == null)
			{
				Debug.WriteLine($"%%%%%%%%%%%%%% OpenRealease r_id = {release.Id}");
				var openContext = new OpenDocContext();
				// ReadOnly true, OpenWith false and no MergeSource make OpenFSObject launch the
				// default application without recording merged objects.
				openContext.SetProperty(OpenDocProperty.ReadOnly, true);
				openContext.SetProperty(OpenDocProperty.OpenWith, false);
				openContext.SetProperty(OpenDocProperty.MergeSource, null);
				OpenFSObject(release.Object, openContext);
			}
			else
			{
				// Text that already starts with "Error." is shown as a localization key; any other
				// text is replaced with the generic CannotCreateRelease key.
				if(!error.StartsWith("Error."))
                {
					Debug.WriteLine("?> Replace error message "+ error+ " with Error.CannotCreateRelease");
					error = "Error.CannotCreateRelease";
				}

				PMZalreTix.Root.PromptFactory.ShowError(error, null, release.Name, release.Sequence.ToString());
			}
		}

		/// <summary>
		/// Presetting ReadWrite makes CheckPermission also demand write access and makes
		/// TryHandleCheckout go straight to checkout (response 1) without prompting.
		/// </summary>
		public static void OpenForModification(PMDocument document)
		{
			if (document == null)
				throw new InvalidOperationException("DocumentIsNull");

			var openContext = new OpenDocContext();
			openContext.SetProperty(OpenDocProperty.ReadWrite, true);

			var opPermissionMessage = CheckPermission(document.Id, openContext);
			if (!string.IsNullOrEmpty(opPermissionMessage))
				throw new Exception(LocalizedString.Get(opPermissionMessage, document.Name));

			Open(document, openContext);
		}

		/// <summary>
		/// Presetting ReadOnly makes TryHandleCheckout skip its prompt with response 0, and Open
		/// later sets the read-only attribute on the storage file.
		/// </summary>
		public static void OpenReadOnly(PMDocument document)
		{
			if (document == null)
				throw new InvalidOperationException("DocumentIsNull");

			var openContext = new OpenDocContext();
			openContext.SetProperty(OpenDocProperty.ReadOnly, true);

			var opPermissionMessage = CheckPermission(document.Id, openContext);
			if (!string.IsNullOrEmpty(opPermissionMessage))
				throw new Exception(LocalizedString.Get(opPermissionMessage, document.Name));

			Open(document, openContext);
		}

		/// <summary>
		/// Reports whether a tracked entry for this path, compared case-insensitively, is still in
		/// use, and prunes stale entries as it goes. Office-backed entries ask whether the
		/// application is running, and process entries require a live process. A surviving entry
		/// returns the negation of FileHelper.IsFileSafe, so a file that helper reports as safe
		/// counts as closed.
		/// </summary>
		public static bool IsStillOpen(string path)
		{
			lock (openedDocs)
			{
				if (openedDocs.Count > 0)
				{
					foreach (KeyValuePair<object, OpenDocInfo> odocs in openedDocs)
						if (odocs.Value.Path.Equals(path, StringComparison.InvariantCultureIgnoreCase))
						{
							bool isOpen = true;
							// Only non-process handlers are checked through OfficeDocumentService;
							// when no service exists for the file type, isOpen stays true and the
							// file test below decides.
							if (!(odocs.Key is XProcessBag))
							{
								OfficeDocumentService officeDocumentSrvc = OfficeDocumentService.CreateServiceFromFileName(path);
								if (officeDocumentSrvc != null)
									isOpen = officeDocumentSrvc.IsApplicationRunning;
							}

							if (!isOpen)
							{
								// The removal inside the foreach is followed at once by break, so
								// the enumerator is never advanced over the changed dictionary;
								// the method then falls through to return false.
								openedDocs.Remove(odocs.Key);
								break;
							}

							XProcessBag xpb = odocs.Key as XProcessBag;
							if (xpb != null)
							{
								// A process entry whose process has exited is dropped and the
								// document counts as closed.
								if (xpb.Process.HasExited || Process.GetProcessById(xpb.Process.Id) == null)
								{
									openedDocs.Remove(odocs.Key);
									return false;
								}
							}

							return !FileHelper.IsFileSafe(path);
						}
				}
			}
			return false;
		}

		#endregion

		#region Local methods

		/// <summary>
		/// Opening sequence shared by every public document entry point. The context is changed
		/// along the way and later handed to the OpenDocInfo.
		/// </summary>
		private static void Open(PMDocument document, OpenDocContext context)
		{
			if (document == null)
				throw new InvalidOperationException("DocumentIsNull");

			// Refuses a second open of the same storage path while the earlier one is still
			// tracked and in use.
			if (IsStillOpen(document.FullPath))
				throw new Exception(LocalizedString.Get("Message.ReadDocOpen", document.Name, document.FullPath));

			// For an incomplete document the user may accept opening the last complete release
			// instead. Any answer other than 0 aborts, and acceptance sets OpenLastComplete, which
			// GetRefRelease and CheckOutDoc read later.
			if (IsDocumentComplete((XDocument)document.Object) == false)
			{
				int response = PMZalreTix.Root.PromptFactory.AskConfirm("AskFor.OpenLastComplete", null);
				if (response != 0) return;

				context.SetProperty(OpenDocProperty.OpenLastComplete, true);
			}

			Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
			bool isCheckOutByPeer = PMZalreTix.Root.DocumentService.IsCheckOutByPeer(document.Id, localPeerId);
			// Checkout handling is skipped when the document is checked out and that checkout is
			// this peer's or forced, and also for documents in conflict; those go straight on to
			// PrepareFileOpening.
			if (!(document.IsCheckedOut && (isCheckOutByPeer || document.IsCheckOutForced)))
				if (!document.IsInConflict)
				{
					// True means TryHandleCheckout already opened the file or the user cancelled,
					// so Open stops here.
					if (TryHandleCheckout(document, context))
						return;
				}

			// PrepareFileOpening returns false only when the user leaves the overwrite dialog
			// without a choice.
			if (!PrepareFileOpening((XDocument)document.Object, context))
				return;

			string documentStoragePath = PMZalreTix.Root.DocumentService.GetStoragePath(document.Id);
			// Brings the file attribute in line with the context: a writable open clears a
			// read-only attribute, and a read-only open sets it.
			if (!context.GetProperty<bool>(OpenDocProperty.ReadOnly) && FileHelper.IsReadOnly(documentStoragePath))
				FileHelper.SetReadWrite(documentStoragePath);
			else
				if (context.GetProperty<bool>(OpenDocProperty.ReadOnly))
				FileHelper.SetReadOnly(documentStoragePath);

			// DiskMergeSource is set only when the user chose in PrepareFileOpening to merge the
			// disk file with the server version. In that case the conflicted releases, or the
			// current one, are merged instead of opening a single file.
			if (context.GetProperty(OpenDocProperty.DiskMergeSource) == null)
				OpenFSObject(document.Object, context);
			else
			{
				IList<XRelease> xReleases;
				if (document.IsInConflict)
					xReleases = PMZalreTix.Root.DocumentService.GetConflictedReleases(document.Id);
				else
					xReleases = new List<XRelease> { PMZalreTix.Root.DocumentService.GetRelease(document.Id) };

				MergeReleases(xReleases, context);
			}
		}

		/// <summary>
		/// Returns whether OpenFSObject may go on. With DiskVersionSource the local disk file is
		/// used, and a conflicted document is checked out first. Otherwise a conflicted document
		/// may need confirmation, and declining deletes the storage file and stops the open.
		/// </summary>
		private static bool ConfirmOpening(XDocument document, string path, OpenDocContext context)
		{
			if (context.GetProperty<bool>(OpenDocProperty.DiskVersionSource))
			{
				if (document.IsInConflict)
					CheckOutDoc(document, context);

				return true;
			}
			else
			{
				if (document.IsInConflict && PMZalreTix.Root.ConfigManager.ShouldAsk("AskFor.OpenInConflict"))
				{
					if (PMZalreTix.Root.PromptFactory.ShouldAsk("AskFor.OpenInConflict", "AskFor.CheckInConfirm", LocalizedString.Get("Message.OpenInConflict"), false) != 0)
					{
						FileHelper.SecureFileDelete(path);
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Launches the object's file and records it in openedDocs when its close can be detected.
		/// Documents use their storage path once ConfirmOpening agrees, and are marked as read.
		/// Releases use their FullPath. Any other object, or an empty path, opens nothing.
		/// </summary>
		private static void OpenFSObject(IXObject xObject, OpenDocContext context)
		{
			if (xObject == null) return;

			string path = string.Empty;

			if (xObject is XDocument)
			{
				path = PMZalreTix.Root.DocumentService.GetStoragePath(xObject.Id);
				if (!ConfirmOpening((XDocument)xObject, path, context))
					return;
				PMZalreTix.Root.DocumentService.MarkAsRead(xObject.Id);
			}
			else
				if (xObject is XRelease)
				path = xObject.FullPath;

			if (string.IsNullOrEmpty(path))
				return;

			// MergeSource is the XRelease list set by the non-merge branch of MergeReleases, and
			// null in the other callers.
			IList<XRelease> mergeSource = (IList<XRelease>)context.GetProperty(OpenDocProperty.MergeSource);
			bool openWith = context.GetProperty<bool>(OpenDocProperty.OpenWith);



			try
			{
				object handler = null;
				OfficeDocumentService service;

				// The context's properties are passed into info.Context through CopyTo;
				// AfterDocClose later reads ReadOnly from there.
				OpenDocInfo info = new OpenDocInfo(xObject, path, DateTime.Now);
				context.CopyTo(info.Context);

				// Merged releases are attached and their state saved before the launch, so they
				// are already part of the entry once it is tracked.
				if (mergeSource != null && mergeSource.Count > 0)
				{
					info.AddMergedObjects(mergeSource);
					info.SaveMergeState();
				}

				// OpenWith chooses between the application chooser and the default association;
				// either call may hand back an Office service as well as or instead of a process.
				Process process = openWith ? OpenWithManager.OpenFileWith(path, null, out service) : OpenWithManager.OpenFile(path, null, out service);

				// An Office service takes precedence: its listener becomes the handler, and its
				// DocumentClose and ApplicationQuit events drive cleanup. When creating or opening
				// the listener fails, the error is shown and the listener disposed.
				if (service != null)
				{
					IOfficeDocumentListener listener = null;
					try
					{
						listener = service.CreateListener(path);
						listener.DocumentClose += handler_OnDocumentClose;
						listener.ApplicationQuit += dl_ApplicationQuit;
						handler = listener;
						listener.Open();
					}
					catch (Exception e)
					{
						PMZalreTix.Root.PromptFactory.ShowError(e, false);
						if (listener != null)
							listener.Dispose();
					}
				}
				else
					if (process != null)
				{
					XProcessBag processBag = new XProcessBag(process);

					// Reading MainModule can throw for another process, and then the executable
					// associated with the file is looked up instead.
					string processPath;
					try
					{
						processPath = process.MainModule.FileName;
					}
					catch
					{
						processPath = FileAssociationHelper.FindExecutable(path);
					}

					// When the launching module ends in ".dll", no Exited handler is attached and
					// handler stays null, so the open is not tracked.
					bool isDll = processPath.EndsWith(".dll");
					if (!isDll)
					{
						processBag.Exited += process_Exited;
						handler = processBag;
					}
				}

				// Only opens with a handler are added; untracked opens never reach AfterDocClose.
				if (handler != null)
				{
					info.Handler = handler;

					lock (openedDocs)
					{
						openedDocs.Add(handler, info);
					}
				}
			}
			catch (Win32Exception w32ex)
			{
				// Windows launch failures are shown with the system message for their native error
				// code.
				PMZalreTix.Root.PromptFactory.ShowError(LocalizedString.GetSystemErrorMessage(w32ex.NativeErrorCode), null);
			}
			catch (Exception e)
			{
				PMZalreTix.Root.PromptFactory.ShowError(e, false);
			}
		}

		/// <summary>
		/// Runs when a tracked process exits. A process that lived at most 2 seconds is treated as
		/// a launcher that may have passed the file to another process of the same name; for
		/// example, start at 10:00:00.0 and exit at 10:00:01.5 gives 1.5 s, which triggers the
		/// search. A match moves the entry to a new XProcessBag; with none the document is closed
		/// normally.
		/// </summary>
		private static void process_Exited(object sender, EventArgs e)
		{
			XProcessBag bag = sender as XProcessBag;

			Process otherProcess = null;
			if (bag != null)
			{
				TimeSpan span = TimeSpan.FromSeconds(2);

				TimeSpan procSpan = bag.Process.ExitTime.Subtract(bag.Process.StartTime);
				if (bag.Process.HasExited && procSpan <= span)
				{
					var procs = Process.GetProcessesByName(bag.ProcessName);
					if (procs.Length > 0)
					{
						bool match = false;
						// Once a candidate matches, otherProcess becomes non-null and the loop
						// condition ends the search; with an empty FileName the first readable
						// process is taken.
						for (int i = 0; i < procs.Length && otherProcess == null; i++)
						{
							try
							{
								if (!string.IsNullOrEmpty(bag.FileName))
								{
									if (procs[i].MainModule.FileName.ToUpper() == bag.FileName.ToUpper())
										match = true;
								}
								else match = true;

								if (match)
								{
									otherProcess = procs[i];
									// EnableRaisingEvents is needed for Process.Exited to fire on
									// the adopted process.
									otherProcess.EnableRaisingEvents = true;
								}
							}
							catch (Exception eex)
							{
								// A candidate whose MainModule cannot be read is traced and
								// skipped.
								Trace.WriteLine(eex.ToString());
							}
						}
					}
				}

				if (otherProcess == null)
					handler_OnDocumentClose(sender, new DocumentCloseEventArg(true));
				else
				{
					lock (openedDocs)
					{
						if (openedDocs.ContainsKey(sender))
						{
							OpenDocInfo infoDoc = openedDocs[sender];
							openedDocs.Remove(sender);
							// If the adopted process has already exited, the entry stays removed
							// and AfterDocClose is not run for it.
							if (otherProcess.HasExited) return;

							XProcessBag newBag = new XProcessBag(otherProcess);

							infoDoc.Handler = newBag;
							newBag.Exited += process_Exited;
							openedDocs.Add(newBag, infoDoc);
						}
					}
				}
			}
		}

		/// <summary>
		/// An Office application quit closes the entry like a document close and then disposes an
		/// MS Office listener. Monitor locks are reentrant, so the nested lock in
		/// handler_OnDocumentClose on the same thread does not deadlock.
		/// </summary>
		private static void dl_ApplicationQuit(object sender, EventArgs arg)
		{
			lock (openedDocs)
			{
				if (openedDocs.ContainsKey(sender))
				{
					Trace.WriteLine("Opened document found");

					handler_OnDocumentClose(sender, new DocumentCloseEventArg(true));
					if (sender is MSOfficeDocumentListener)
						((IDisposable)sender).Dispose();
				}
			}
		}

		/// <summary>
		/// Close path shared by listeners and process bags. An unknown sender is ignored, so
		/// repeated close events do nothing. An entry whose process is still running is kept, which
		/// leaves the file in place. Otherwise AfterDocClose runs while the lock is held, and the
		/// entry is removed.
		/// </summary>
		private static void handler_OnDocumentClose(object sender, DocumentCloseEventArg arg)
		{
			if (sender == null) return;

			lock (openedDocs)
			{
				if (!openedDocs.ContainsKey(sender))
				{
					Trace.WriteLine("######## Opened document not found");
					return;
				}

				OpenDocInfo info = openedDocs[sender];

				var xProcessBag = info.Handler as XProcessBag;
				if (xProcessBag != null && xProcessBag.Process != null && !xProcessBag.Process.HasExited)
				{
					Trace.WriteLine($"########## Doc = {info.Object.FullPath}, Process = {xProcessBag.ProcessName}, Process exit = {xProcessBag.Process.HasExited} --> Do not delete the file");
					return;
				}

				AfterDocClose(info);
				openedDocs.Remove(sender);
			}
		}

		/// <summary>
		/// Removes the temporary release created for each merged object; the first failure ends the
		/// loop silently so the close sequence continues.
		/// </summary>
		private static void DeleteTempMergedObjects(OpenDocInfo odi)
		{
			try
			{
				foreach (var release in odi.MergedObjects)
				{
					PMZalreTix.Root.DocumentService.RemoveTempRelease(release.Id);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Decides the cleanup after a tracked open ends. For a PMRelease, its file is deleted when
		/// the local peer belongs to the document's group. Documents outside the peer's groups are
		/// left alone. Read-only opens, or documents not checked out by this peer, only delete a
		/// temporary or conflicted storage copy. Otherwise merge temporaries are removed and
		/// check-in continues on another thread.
		/// </summary>
		private static void AfterDocClose(object obj)
		{
			OpenDocInfo info = obj as OpenDocInfo;
			if (info == null) return;

			try
			{
				Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
				var release = info.Object as PMRelease;
				if (release != null)
				{
					XDocument doc = PMZalreTix.Root.DocumentService.LoadDocumentById(((XRelease)release.Object).DocumentId);
					if (PMZalreTix.Root.GroupService.IsMember(localPeerId, doc.GroupId))
					{
						PMZalreTix.Root.DocumentService.DeleteReleaseFromFS(release.Id);
					}

					return;
				}


				XDocument document = info.Object as XDocument;
				if (document == null) return;

				if (!PMZalreTix.Root.GroupService.IsMember(localPeerId, document.GroupId))
					return;

				string path;
				if (info.Context.GetProperty<bool>(OpenDocProperty.ReadOnly) ||
					 !PMZalreTix.Root.DocumentService.IsCheckOutByPeer(document.Id, localPeerId))
				{
					if (PMZalreTix.Root.DocumentService.ShouldOpenTemporaryVersion(document.Id))
					{
						path = PMZalreTix.Root.DocumentService.GetStoragePath(document.Id);
						FileHelper.SecureFileDelete(path);
					}
					else
					if (document.IsInConflict)
					{
						path = PMZalreTix.Root.DocumentService.GetStoragePath(document.Id);
						FileHelper.SecureFileDelete(path);
					}

					return;
				}

				if (info.IsMerge)
					DeleteTempMergedObjects(info);

				// The dialogs run on a new thread, so they do not block the event handler, which
				// still holds the openedDocs lock; the IsStillOpen call on that thread must take
				// the same lock.
				Thread thread = new Thread(AsyncEndOfAfterDocClose);
				thread.Start(info);
			}
			catch (Exception e)
			{
				PMZalreTix.Root.PromptFactory.ShowError(e, false);
			}
		}

		/// <summary>
		/// Background end of a writable close. It first waits on the wait form until the storage
		/// file is free, and Cancel or No becomes an error asking the user to sync later. An
		/// unchanged document has its checkout undone. A changed document that still exists gets
		/// three buttons: 0 checks in, 1 keeps the checkout for later, and 2 undoes it. A deleted
		/// document only gets an error box.
		/// </summary>
		private static void AsyncEndOfAfterDocClose(object obj)
		{
			try
			{
				OpenDocInfo info = obj as OpenDocInfo;
				if (info == null)
				{
					Trace.WriteLine("Invalid ODI");
					return;
				}

				XDocument ourDoc = info.Object as XDocument;
				if (ourDoc == null)
				{
					Trace.WriteLine("Invalid Document");
					return;
				}

				string path = PMZalreTix.Root.DocumentService.GetStoragePath(ourDoc.Id);
				DialogResult result = SafeFileManager.ShowWaitForm(path, null);
				if (result == DialogResult.Cancel || result == DialogResult.No)
					throw new Exception(LocalizedString.Get("Error.FileUsedSyncLater", path));

				if (!info.DocumentChanged)
				{
					var doc = info.Object as XDocument;
					if (doc != null && doc.IsCheckOut)
					{
						Console.WriteLine("$$$$$ "+info.DocumentChanged);
						PMZalreTix.Root.DocumentService.UndoCheckOut(doc.Id);
					}
					return;
				}

				XDocument document = PMZalreTix.Root.DocumentService.LoadDocumentById(ourDoc.Id);
				if (document != null && !document.IsDeleted)
				{
					var message = PMZalreTix.Root.PromptFactory.CreateInfoBox(LocalizedString.Get("Message.DoYouWant", document.Name),
																				LocalizedString.Get("se_confirm"),
																				System.Windows.Forms.MessageBoxIcon.Question,
																				UIButton.ButtonSyncNow, UIButton.ButtonSyncLater, UIButton.ButtonUndoAll);

					switch (message.ShowDialog(null))
					{
						case 0:
							if (info.IsMerge)
							{
								string cPath = PMZalreTix.Root.DocumentService.GetStoragePath(ourDoc.Id);
								// For a merge, the merged result must exist at the storage path
								// before it can be checked in.
								if (!File.Exists(cPath))
									throw new FileNotFoundException("file_not_checkout");
							}

							CheckIn(new[] { ourDoc.Id }, null);
							break;

						case 1:
							break;

						case 2:
							PMZalreTix.Root.DocumentService.UndoCheckOut(ourDoc.Id);
							break;
					}
				}
				else
				{
					var message = PMZalreTix.Root.PromptFactory.CreateInfoBox(LocalizedString.Get("Message.Can_not_check_in_deleted"),
																			LocalizedString.Get("se_error"),
																			System.Windows.Forms.MessageBoxIcon.Error,
																			UIButton.ButtonOK);

					message.ShowDialog(null);
				}
			}
			catch (Exception e)
			{
				PMZalreTix.Root.PromptFactory.ShowError(e, false);
			}
		}

		/// <summary>
		/// Checks in several documents with one message. Ids that fail to load are skipped. Each
		/// loaded document must be closed and its file reported safe, and the first one that is not
		/// stops the whole batch with an alert before any check-in. A cancelled message prompt also
		/// checks in nothing.
		/// </summary>
		private static void CheckIn(IEnumerable<Guid> documentsId, object state)
		{
			var documents = new List<XDocument>();
			foreach (var documentId in documentsId)
			{
				var doc = PMZalreTix.Root.DocumentService.LoadDocumentById(documentId);
				if (doc != null)
				{
					var path = PMZalreTix.Root.DocumentService.GetStoragePath(doc.Id);

					if (IsStillOpen(path) || !FileHelper.IsFileSafe(path))
					{
						PMZalreTix.Root.PromptFactory.ShowAlert("Message.DocOptionUnavailable", state, doc.Name);
						return;
					}
					documents.Add(doc);
				}
			}

			// With fewer than two documents the prompt shows no description; otherwise it shows
			// the multi-document label.
			var defaultMessage = GetCheckInMessage("_", documents.Count < 2 ?
				string.Empty :
				LocalizedString.Get("Label.MsgCheckIn"));
			if (defaultMessage == null)
				return;

			foreach (var document in documents)
			{
				CheckIn(document, false, defaultMessage);
			}
		}

		/// <summary>
		/// Checks in one document from its storage file, which must exist. When the file's MD5
		/// signature equals the current release's signature, nothing has changed and the user is
		/// told so instead. A null defaultMessage becomes a localized message with the current
		/// time, and with ask4Msg the user enters the message or cancels.
		/// </summary>
		internal static void CheckIn(XDocument document, bool ask4Msg, string defaultMessage)
		{
			Assert.IsValid(document, "d");

			string message = defaultMessage ?? LocalizedString.Get("checkin_msg", DateTime.Now);

			var file = PMZalreTix.Root.DocumentService.GetStoragePath(document.Id);
			if (!File.Exists(file))
				throw new FileNotFoundException("file_not_checkout");

			var release = PMZalreTix.Root.DocumentService.GetRelease(document.Id);
			if (MD5Signature.Process(file) == release.DocumentSignature)
			{
				PMZalreTix.Root.PromptFactory.ShowAlert("Message.Doc.NoChange", null, document.Name);
				return;
			}

			if (ask4Msg)
			{
				message = GetCheckInMessage(message);
				if (message == null) return;
			}

			PMZalreTix.Root.DocumentService.CheckIn(document.Id, file, message, false);
		}
		/// <summary>
		/// Public form of the prompt with an empty description.
		/// </summary>
		public static string GetCheckInMessage(string defaultMsg)
		{
			return GetCheckInMessage(defaultMsg, string.Empty);
		}

		/// <summary>
		/// Repeats the prompt until the user enters at most 255 characters or cancels. Any button
		/// other than the first, OK at index 0, returns null, and an empty entry becomes "_". For
		/// example, 300 characters shows the too-long error and reopens the prompt, while 255
		/// characters is accepted.
		/// </summary>
		private static string GetCheckInMessage(string defaultMsg, string description)
		{
			bool repeatMessageInput = true;

			string result;
			do
			{
				PromptMessage message = PMZalreTix.Root.PromptFactory.CreatePromptMessage(LocalizedString.Get("Title.MessageBox.CheckIn"),
																						  description,
																						  UIButton.ButtonOK,
																						  UIButton.ButtonCancel);

				if (message.ShowDialog(null) != 0)
				{
					return null;
				}
				result = message.InputText;
				if (string.IsNullOrEmpty(result)) result = "_";

				if (result.Length > 255)
					PMZalreTix.Root.PromptFactory.ShowError("Error.Message.TooLong", null);
				else
					repeatMessageInput = false;
			} while (repeatMessageInput);

			return result;
		}

		/// <summary>
		/// Maps the context, or the user's choice, to 0 for read-only, 1 for checkout and 2 for
		/// cancel, matching the button order. Returns true when Open must stop, because the file is
		/// already open or the open was abandoned. False lets Open continue, read-only after 0,
		/// with a merge after a checkout that set DiskMergeSource, and unchanged for any other
		/// value.
		/// </summary>
		private static bool TryHandleCheckout(PMDocument d, OpenDocContext context)
		{
			int response;
			if (context.GetProperty<bool>(OpenDocProperty.ReadWrite))
				response = 1;
			else
				if (context.GetProperty<bool>(OpenDocProperty.ReadOnly))
				response = 0;
			else
			{
                Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
                XPermission permission = PMZalreTix.Root.PermissionService.GetDocumentPermission(d.Id, localPeerId);

				var buttons = new List<UIButton>();
				buttons.Add(UIButton.ButtonReadOnly);
				var buttonCheckOut = UIButton.ButtonCheckout;
				// Checkout is offered but disabled when the peer lacks write permission or the
				// document is in conflict.
				buttonCheckOut.Enabled = permission.CanWrite && !d.IsInConflict;
				buttons.Add(buttonCheckOut);
				buttons.Add(UIButton.ButtonCancel0);

                InfoBox conf = PMZalreTix.Root.PromptFactory.CreateInfoBox(LocalizedString.Get("Message.Open.Document", d.Name),
						  LocalizedString.Get("se_confirm"),
						  MessageBoxIcon.Question, buttons);

				response = conf.ShowDialog(null);
			}

			if( response == 1 )
            {
				// After a successful checkout the file opens here, writable and without merge
				// sources. When PrepareFileOpening chose a disk merge, false hands control back to
				// Open instead, where IsPrepared keeps the second PrepareFileOpening call from
				// asking again.
				if (CheckOutDoc((XDocument)d.Object, context))
                {
					context.SetProperty(OpenDocProperty.ReadOnly, false);
					context.SetProperty(OpenDocProperty.MergeSource, null);
                    if (context.GetProperty(OpenDocProperty.DiskMergeSource) == null)
                        OpenFSObject(d.Object, context);
                    else
                        return false;
                }

				return true;
			}
			else if( response == 2 )
            {
				return true;
			}
			else
            {
                if (response == 0)
                {
                    context.SetProperty(OpenDocProperty.ReadOnly, true);
                    context.SetProperty(OpenDocProperty.ReadWrite, false);
                }

                return false;
			}

		}

		/// <summary>
		/// Locks on the document object so completion checks on it run one at a time. When the
		/// document is incomplete but its current release is complete, TryComplete is called and
		/// the flag is read again, so true can come from that attempt.
		/// </summary>
		internal static bool IsDocumentComplete(XDocument document)
		{
			lock (document)
			{
				if (document.IsComplete)
					return true;


				XRelease release = PMZalreTix.Root.DocumentService.GetRelease(document.Id);
				if (release != null && release.IsComplete)
					PMZalreTix.Root.DocumentService.TryComplete(document.Id, Guid.Empty);


				return document.IsComplete;
			}
		}

		/// <summary>
		/// Makes sure the local peer holds the checkout, returning true at once if it already does.
		/// Otherwise the file is prepared, the reference release is taken (the last complete one
		/// when requested), and completeness is required unless such a reference exists. For a
		/// document checked out by someone else, answer 1 deletes the local file and returns false,
		/// and any other answer forces the checkout.
		/// </summary>
		internal static bool CheckOutDoc(XDocument d, OpenDocContext context)
		{
			Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
			bool isCheckoutByMe = PMZalreTix.Root.DocumentService.IsCheckOutByPeer(d.Id, localPeerId);
			if (isCheckoutByMe)
				return true;

			if (!PrepareFileOpening(d, context))
				return false;

			XRelease reference = null;
			if (context.GetProperty<bool>(OpenDocProperty.OpenLastComplete))
				reference = PMZalreTix.Root.DocumentService.GetLastCompleteRelease(d.Id);

			var path = PMZalreTix.Root.DocumentService.GetStoragePath(d.Id);

			if (reference == null && IsDocumentComplete(d) == false)
			{
				PMZalreTix.Root.PromptFactory.ShowError("Message.Error.FileNotComplete", null);
				return false;
			}

			FileHelper.SetReadWrite(path);

			if (d.IsCheckOut)
			{
				if (PMZalreTix.Root.PromptFactory.AskConfirm("Message.Confirm.ForceCheckOut", null, d.Name) == 1)
				{
					PMZalreTix.Root.DocumentService.DeleteDocumentFromFS(d.Id);
					return false;
				}

				PMZalreTix.Root.DocumentService.CheckOut(d.Id, reference?.Id ?? Guid.Empty, "force chkout");
			}
			else
				PMZalreTix.Root.DocumentService.CheckOut(d.Id, reference?.Id ?? Guid.Empty, "force chkout");

			return true;
		}

		/// <summary>
		/// Reference release: the last complete release when OpenLastComplete is set, otherwise the
		/// current release.
		/// </summary>
		private static XRelease GetRefRelease(XDocument d, OpenDocContext context)
		{
			XRelease release = null;
			if (context.GetProperty<bool>(OpenDocProperty.OpenLastComplete))
				release = PMZalreTix.Root.DocumentService.GetLastCompleteRelease(d.Id);
			else
				release = PMZalreTix.Root.DocumentService.GetRelease(d.Id);

			return release;
		}

		/// <summary>
		/// Reconciles a file at the document's full path with the server, once per context, because
		/// IsPrepared short-circuits every call after the overwrite dialog. A checked-out
		/// document's file is only made writable. For other documents, a disk signature equal to
		/// the reference release keeps the file as it is. A file matching another live release is
		/// rewritten read-only from the reference. An unknown file goes to temporary storage or to
		/// the user's choice.
		/// </summary>
		private static bool PrepareFileOpening(XDocument d, OpenDocContext context)
		{
			if (context.GetProperty<bool>(OpenDocProperty.IsPrepared))
				return true;

			var path = d.FullPath;
			Console.WriteLine("(!)> Prepare Opening of " + d.Name + " [" + d.Id + "] - " + context);
			var refRelease = GetRefRelease(d, context);

			context.SetProperty(OpenDocProperty.ReferenceOrLastCompleteRelease, refRelease);

			bool isDiskAndDbSynch = false;
			if (File.Exists(path))
			{
				Console.WriteLine("(!)> Full exists: " + path);

				if (!d.IsCheckOut)
				{
					lock(d)
					{
                        string diskSignature = PMZalreTix.Root.DocumentService.GetDiskSignature(d.Id);
						// A disk signature equal to the reference release means the disk already
						// holds that version, so it is used without rewriting.
						if (diskSignature!=null && diskSignature == refRelease.DocumentSignature)
							return true;

						IList<XRelease> releases = PMZalreTix.Root.DocumentService.GetReleaseHistory(d.Id);
						foreach (XRelease release in releases)
						{
							if (release.IsDeleted)
								continue;

							if (release.DocumentSignature == diskSignature)
							{
								Trace.WriteLine($"(!)> PFO: FileExits and corresponds to rel: [{release.Id}] not to doc[{d.Id}]");
								// A match with another live release means the disk holds a known
								// older version, which is replaced from the reference further
								// down.
								isDiskAndDbSynch = true;
								break;
							}
						}
					}

					if (!isDiskAndDbSynch)
					{
						// The local file is kept as a new version: storage switches to temporary,
						// and path follows it so the final File.Exists check decides whether the
						// reference must be written there.
						if (context.GetProperty<bool>(OpenDocProperty.AddFileAsNewVersion))
						{
							PMZalreTix.Root.DocumentService.ActivateTempStorage(true, d.Id);
							path = PMZalreTix.Root.DocumentService.GetStoragePath(d.Id);
						}
						else
						{
							OpenConfirmOverwrite wnd = new OpenConfirmOverwrite();
							wnd.Document = d;
							wnd.Add(DocumentSourceType.MergeZalreTixDisk);
							wnd.Add(DocumentSourceType.Disk, !context.GetProperty<bool>(OpenDocProperty.MergeReleases));
							wnd.Add(DocumentSourceType.ZalreTix, !context.GetProperty<bool>(OpenDocProperty.MergeReleases));
							wnd.ShowDialog();
							// IsPrepared is set before the selection is read, so a cancel is also
							// remembered for this context.
							context.SetProperty(OpenDocProperty.IsPrepared, true);

							if (wnd.Selection == DocumentSourceType.None) return false;

							if (wnd.Selection == DocumentSourceType.ZalreTix)
							{
								// ZalreTix choice: the reference release is written into temporary
								// storage, read-only when the document is in conflict or the
								// context already asked for read-only.
								context.SetProperty(OpenDocProperty.ReadOnly, d.IsInConflict || context.GetProperty<bool>(OpenDocProperty.ReadOnly));

								PMZalreTix.Root.DocumentService.ActivateTempStorage(true, d.Id);
								path = PMZalreTix.Root.DocumentService.GetStoragePath(d.Id);
								SaveDocumentOnFileSystem(refRelease, path, context.GetProperty<bool>(OpenDocProperty.ReadOnly));
							}
							else if (wnd.Selection == DocumentSourceType.MergeZalreTixDisk)
							{
								// Merge choice: the reference is written writable into temporary
								// storage, and the original disk path becomes DiskMergeSource,
								// which sends Open into MergeReleases.
								PMZalreTix.Root.DocumentService.ActivateTempStorage(true, d.Id);
								path = PMZalreTix.Root.DocumentService.GetStoragePath(d.Id);
								SaveDocumentOnFileSystem(refRelease, path, false);
								context.SetProperty(OpenDocProperty.DiskMergeSource, new string[] { d.FullPath });
							}
							else
							{
								// Disk choice: DiskVersionSource makes ConfirmOpening accept the
								// disk file, and storage is switched away from the temporary copy
								// before SynchronizeDiskStorage runs.
								context.SetProperty(OpenDocProperty.DiskVersionSource, true);
								PMZalreTix.Root.DocumentService.ActivateTempStorage(false, d.Id);
								PMZalreTix.Root.DocumentService.SynchronizeDiskStorage(false, d.Id);
							}

							return true;
						}
					}
				}
				else
					if (FileHelper.IsReadOnly(path))
					FileHelper.SetReadWrite(path);
			}

			// Writes the reference release read-only when the disk held an older known version, or
			// when nothing exists at path, which may by now be the temporary storage path.
			if (isDiskAndDbSynch || !File.Exists(path))
			{
				Console.WriteLine($"(!)> Save On FS: {path} / {refRelease.Id}");
				SaveDocumentOnFileSystem(refRelease, path, readOnly: true);
			}

			return true;
		}

		private static void SaveDocumentOnFileSystem(XRelease refReslease, string path, bool readOnly)
		{
			PMZalreTix.Root.DocumentService.SaveReleaseOnFS(refReslease.Id, path, readOnly);
		}

		/// <summary>
		/// Returns a localization key naming the missing right, or an empty string when the open is
		/// allowed. Read right is always needed, and write right only when the context sets
		/// ReadWrite.
		/// </summary>
		private static string CheckPermission(Guid documentId, OpenDocContext context)
		{
			string message = string.Empty;
            Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
            XPermission permission = PMZalreTix.Root.PermissionService.GetDocumentPermission(documentId, localPeerId);

			if (!permission.CanRead)
				return "No.Read_right.on";

			if (context.GetProperty<bool>(OpenDocProperty.ReadWrite))
			{
				if (!permission.CanRead || !permission.CanWrite)
					message = "Message.ReadWriteRightRequire";
			}

			return message;
		}

		/// <summary>
		/// Same as Open, but with OpenWith set so OpenFSObject lets the user pick the application.
		/// </summary>
		public static void OpenWith(PMDocument doc)
		{
			if (doc == null)
				throw new InvalidOperationException("DocumentIsNull");

			OpenDocContext context = new OpenDocContext();
			context.SetProperty(OpenDocProperty.OpenWith, true);

			var opPermissionMessage = CheckPermission(doc.Id, context);
			if (!string.IsNullOrEmpty(opPermissionMessage))
				throw new Exception(LocalizedString.Get(opPermissionMessage, doc.Name));

			Open(doc, context);
		}

		/// <summary>
		/// Opens several complete releases of one document as a merge, using a new context when
		/// none is given. Unless the context is read-only, the document is checked out first, and a
		/// failed checkout returns without change. When the Office service recommends merging, the
		/// releases and any disk files are merged into the storage file and the result is tracked.
		/// Otherwise each release opens as a separate file.
		/// </summary>
		public static void MergeReleases(IList<XRelease> releases, OpenDocContext context)
		{
			if (releases == null || releases.Count <= 0)
				throw new Exception("To merge, you must specify more than 1 release");

			var openContext = context ?? new OpenDocContext();

			// Checks each neighbouring pair, so all releases must share one document id. The
			// completeness test covers every release.
			for (int i = 0; i < releases.Count; i++)
			{
				if (i + 1 < releases.Count && releases[i].DocumentId != releases[i + 1].DocumentId)
					throw new Exception(LocalizedString.Get("Error.ReleaseSameDocument"));
				if (!releases[i].IsComplete)
					throw new Exception(LocalizedString.Get("Error.ReleaseIncomplete", releases[i].Sequence.ToString()));
			}

			var doc = PMZalreTix.Root.DocumentService.LoadDocumentById(releases[0].DocumentId);

			openContext.SetProperty(OpenDocProperty.Unknown, true);
			if (!openContext.GetProperty<bool>(OpenDocProperty.ReadOnly) && !CheckOutDoc(doc, openContext))
				return;

			// The disk path from PrepareFileOpening's merge choice, or an empty list when none was
			// chosen.
			IList<string> diskFiles = openContext.GetProperty(OpenDocProperty.DiskMergeSource) as IList<string> ?? new List<string>();

			string storagePath = PMZalreTix.Root.DocumentService.GetStoragePath(releases[0].DocumentId);

			var reopenTempStorage = PMZalreTix.Root.DocumentService.ShouldOpenTemporaryVersion(doc.Id);
			if (doc.IsInConflict && reopenTempStorage)
			{
				// For a conflicted document reopened from temporary storage, the reference release
				// is dropped from the inputs; it is added back only to the tracked merged objects
				// further down.
				var refRelease = (XRelease)openContext.GetProperty(OpenDocProperty.ReferenceOrLastCompleteRelease);
				if (refRelease != null)
					releases = releases.Where(r => r.Id != refRelease.Id).ToList();
			}

			OfficeDocumentService officeDoc = OfficeDocumentService.CreateMergeServiceFromFileName(storagePath, PMZalreTix.Root.MergeConfigManager);
			bool merge = officeDoc != null &&
						 officeDoc.IsFileMergeRecommended(storagePath, PMZalreTix.Root.MergeConfigManager);

			var mergedPaths = new List<string>(releases.Count);
			var bliP = new List<XRelease>(releases.Count);

			// Example: releases r1, r2 and r3 are written as r3, r2, r1, so mergedPaths becomes
			// [r3, r2, r1]. A non-null result from SaveReleaseOnFS is an error and aborts the
			// whole merge, with text that is not an "Error." key replaced by a generic one.
			for (int i = releases.Count - 1; i >= 0; i--)
			{
				XRelease release = releases[i];
				var path = PMZalreTix.Root.DocumentService.SaveReleaseOnFS(release.Id, null, true);

				if (path != null)
				{
					if (!path.StartsWith("Error."))
					{
						Debug.WriteLine("?> Replace error message " + path + " with Error.CannotCreateRelease");
						path = "Error.CannotCreateRelease";
					}

					throw new Exception(LocalizedString.Get(path, doc.Name,
																  release.Sequence.ToString()));
				}

				if (merge)
					mergedPaths.Add(release.FullPath);
				else
					bliP.Add(release);
			}

			if (merge)
			{
				if (diskFiles.Count == 0)
				{
					// With no disk file, the first collected release becomes the base copy at the
					// storage path and leaves the merge inputs; with disk files, the storage file
					// already holds the reference written by PrepareFileOpening.
					var copy = mergedPaths[0];
					mergedPaths.RemoveAt(0);

					File.Copy(copy, storagePath, true);
				}

				FileHelper.SetReadWrite(storagePath);

				// Union drops duplicate paths, and the storage path is excluded, compared
				// case-insensitively, so the file is not merged into itself.
				IOfficeDocumentListener listener =
					officeDoc.Merge(storagePath,
						mergedPaths.Union(diskFiles.Where(file => !file.Equals(storagePath, StringComparison.InvariantCultureIgnoreCase)))
						.ToArray());

				if (openContext.GetProperty<bool>(OpenDocProperty.ReadOnly))
					FileHelper.SetReadOnly(storagePath);

				listener.DocumentClose += handler_OnDocumentClose;
				listener.Open();
				listener.ApplicationQuit += dl_ApplicationQuit;
				OpenDocInfo info = new OpenDocInfo(doc, storagePath, DateTime.Now);
				var docSrcList = new List<XRelease>(releases);
				// The tracked merged objects include the reference release, so
				// DeleteTempMergedObjects also removes its temporary release.
				if (openContext.GetProperty(OpenDocProperty.ReferenceOrLastCompleteRelease) != null)
					docSrcList.Add((XRelease)openContext.GetProperty(OpenDocProperty.ReferenceOrLastCompleteRelease));
				info.AddMergedObjects(docSrcList);
				info.Handler = listener;
				lock (openedDocs)
				{
					openedDocs.Add(listener, info);
				}
				info.SaveMergeState();
			}
			else
			{
				// Without merge support the user is told so, and each release then opens in its
				// own window.
				PMZalreTix.Root.PromptFactory.ShouldAsk("AskFor.MergeNotSupported", "AskFor.MergeNotSupported",
					LocalizedString.Get("Message.MergeNotSupported"), true);
				// bliP holds every release here, in reverse order. When no disk file is involved,
				// the document's current release is copied to the storage path and its separate
				// release file is deleted, so it opens only once.
				var reference = PMZalreTix.Root.DocumentService.GetRelease(bliP[0].DocumentId);
				IEnumerable<XRelease> rs = bliP;
				if (diskFiles.Count == 0)
				{
					File.Copy(reference.FullPath, storagePath, true);
					PMZalreTix.Root.FileSystemManager.DeleteReleaseFromFS(reference.Id);
					rs = bliP.Where(r => r.Id != reference.Id);
				}

				FileHelper.SetReadWrite(storagePath);
				// The storage copy opens read-only, and bliP is passed as MergeSource so
				// OpenFSObject stores it in the tracked OpenDocInfo.
				openContext.SetProperty(OpenDocProperty.ReadOnly, true);
				openContext.SetProperty(OpenDocProperty.OpenWith, false);
				openContext.SetProperty(OpenDocProperty.MergeSource, bliP);

				if (diskFiles.Count > 0)
					openContext.SetProperty(OpenDocProperty.DiskMergeSource, diskFiles);

				OpenFSObject(doc, openContext);

				// The remaining releases open without tracking, since the returned process and
				// service are ignored.
				foreach (var r in rs)
				{
					OfficeDocumentService service;
					OpenWithManager.OpenFile(r.FullPath, null, out service);
				}
			}
		}
		#endregion


	}
}
