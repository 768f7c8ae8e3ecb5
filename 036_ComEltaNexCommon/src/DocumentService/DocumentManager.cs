/*
 * Coordinates documents and their releases across peers: it creates and modifies documents, stores
 * received release content, handles check-out and check-in both locally and when replayed from
 * remote messages, deletes, destroys and restores documents, and validates or reuses releases
 * after conflicts. Each operation loads objects through the object service, locks the document,
 * writes inside a DbManager activity that is completed or aborted, then raises one of the events
 * below and removes superseded entries from the redo log. Remote variants throw
 * InvalidReplayContextException when the objects they depend on are missing or early, and request
 * downloads through the virtual space service once metadata is stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Data;
using System.Threading;
using System.Windows.Forms;

using Com.EltaNex.Common.FileTransfer;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.CalneDex.SearchEngine;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.TimeService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.Db;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.Exceptions;
using Com.EltaNex.Common.Localization;

using SEInterfaces;

namespace Com.EltaNex.Common.DocumentService
{

	/// <summary>
	/// Document service wired to the object, peer, group, folder and virtual space singletons; it
	/// is also the trigger handler for Document objects and answers transfer requests for release
	/// content.
	/// </summary>
	[Virtualize]
	public class DocumentManager : SEService, IDocumentService, IVirtualSpaceEntityTriggers
	{
        #region Membres -  and Constructeur -

		/// <summary>
		/// Service references are fetched once from their singletons in the constructor;
		/// AssertState checks four of them before most operations.
		/// </summary>
		private readonly IFolderService m_fs;
		private readonly IGroupService m_gs;
		private readonly IObjectService m_os;
		private readonly IPeerService m_ps;
		private readonly IVirtualSpaceService m_vss;

		/// <summary>
		/// Private delegate fields behind the custom event accessors further down; each *Invoke
		/// method reads its field and calls it only when something is subscribed.
		/// </summary>
		private DocumentCheckedInHandler m_document_checked_in;
		private DocumentCheckedOutHandler m_document_checked_out;
		private DocumentCheckOutCancelledHandler m_document_checkout_cancelled;
		private DocumentConflictsFoundHandler m_document_conflicts_found;
		private DocumentContentAddedHandler m_document_content_added;
		private DocumentCreatedOrModifiedHandler m_document_created_or_modified;
		private DocumentDataChangedHandler m_document_data_changed;
		private DocumentDeletedHandler m_document_deleted;
		/// <summary>
		/// Shares the DocumentDeletedHandler type with m_document_deleted; DocumentDestroyedInvoke
		/// calls it with the same argument shape.
		/// </summary>
		private DocumentDeletedHandler m_document_destroyed;
		private DocumentMovedToHandler m_document_moved_to;
		private DocumentUndeletedHandler m_document_undeleted;
		private DocumentValidationConflictsFoundHandler m_document_validation_conflicts_found;
		private ReleaseDeletedHandler m_release_deleted;
        
        /// <summary>
        /// Identity of this manager in the object cache and in every redo log call below, where it
        /// is passed together with the manager's entity TypeId to address logged method
        /// invocations.
        /// </summary>
        public Guid m_id;

        /// <summary>
        /// Throws through Assert.State when the object, peer, group or folder service reference is
        /// missing; the virtual space service is not part of this check.
        /// </summary>
        public new void AssertState()
        {
            Assert.State(m_os, "m_gss");
            Assert.State(m_ps, "m_ps");
            Assert.State(m_gs, "m_gs");
            Assert.State(m_fs, "m_fs");
        }

        /// <summary>
        /// Same value as the public field m_id; the redo log and cache calls in this class read the
        /// field directly.
        /// </summary>
        public Guid Id 
        { 
            get { return m_id; }
            set { m_id = value; }
        }

        /// <summary>
        /// Resolved through the object service's entity mapping on every read rather than stored.
        /// </summary>
        public Guid TypeId
        {
            get { return m_os.FindEntityMapping(typeof(DocumentManager)).TypeId; }
        }

        readonly string m_folders_path = null;
		public DocumentManager()
		{
			m_vss = VirtualSpaceServiceSingleton.Get();
			m_os = ObjectServiceSingleton.Get();
			m_ps = PeerServiceSingleton.Get();
            m_gs = GroupServiceSingleton.Get();
            m_fs = FolderServiceSingleton.Get();
            
            // Document and Release hold this instance in static fields, so constructing another
            // manager points both classes at the newer one.
            Document.m_manager = this;
            Release.m_manager = this;
            
            // For a root R and a localized node name N this yields R, separator, N, separator, so
            // a relative part appended by GetRealPath lands inside N.
            m_folders_path = System.IO.Path.Combine(m_fs.RootPath, LocalizedString.Get("files_node")) + System.IO.Path.DirectorySeparatorChar;

			m_os.AddObjectToCache(GetType(), m_id, this);

            m_os.RegisterInterceptor(typeof(Document));
            m_os.RegisterInterceptor(typeof(Release));
            m_os.RegisterTriggers(typeof(Document), this);

			// Fragment progress, transfer metadata requests and content requests from the virtual
			// space service are routed to the three handlers that follow; the permission
			// subscription after them is static.
			m_vss.FileFragmentReceived += new FileTransfertVariationHandler(m_FileFragmentWritten);
			m_vss.TransfertInfoRequired += new EventHandler<TransferInfo>(m_vss_TransfertInfoRequired);
			m_vss.TransfertContentRequired += new EventHandler<TransferContent>(m_vss_TransfertContentRequired);

			PermissionManager.PermissionChanged += new EventHandler<PermissionManager.PermissionChangedArgs>(PermissionManager_PermissionChanged);
		}

		/// <summary>
		/// Fills ti.Properties with what a peer needs to fetch release ti.ContentId: the base to
		/// apply it on, and the size and signature when known. Nothing is set if the release is
		/// unknown, or incomplete while completeness is required, or belongs to a document of
		/// another group that is not early. Exceptions are traced and swallowed, so a bad request
		/// does not reach the transfer layer.
		/// </summary>
		void m_vss_TransfertInfoRequired(object sender, TransferInfo ti)
		{
			try
			{
				var r = m_os.Load(null, typeof(Release), ti.ContentId) as Release;
				// An incomplete release cannot satisfy a request that demands complete content.
				if (r == null || (ti.CompleteRequired && !r.IsComplete))
					return ;

				var doc = r.Document as Document;
				// A document of another group is only answered while it is still early, that is
				// before CreateOrModifyDocument has filled it in.
				if (doc == null || (doc.GroupId != ti.GroupId && !doc.IsEarly))
					return ;

				var baseRel = m_os.Load(null, typeof(Release), r.BaseReleaseId) as Release;
				var props = new Dictionary<string, object>();
				// Full-content path: when the base release is missing or early, or no delta base
				// is recorded, the receiver is pointed at BaseReleaseId and gets no signature
				// block.
				if (baseRel == null || baseRel.IsEarly || r.BaseDeltaId == Guid.Empty)
				{
					props.Add("brid", r.BaseReleaseId);
					if(r.Size > 0)
					{
						props.Add("rsize", r.Size);
						props.Add("rsign", r.Signature);
					}
				}
				else
				{
                    Console.WriteLine("(!)> TIR: " + r.BaseReleaseId + "/" + r.BaseDeltaId + "  rSize=" + r.Size);
					// Delta path: brid names the delta base instead, and the local peer signs base
					// delta id, release id, size and signature followed by the ticks of t (see
					// BuildRefBuffer), sending t along so the same buffer can be rebuilt.
					props.Add("brid", r.BaseDeltaId);
                    
                    if (r.Size > 0)
                    {
                        props.Add("rsize", r.Size);
                        props.Add("rsign", r.Signature);
                        var t = DateTime.Now;
                        props.Add("t", t);
                        props.Add("sign", 
                            CreateSign(m_ps.Local, t, r.BaseDeltaId, r.Id, r.Size, r.Signature));
                    }
				}

                // When complete content is required, a property set without rsize (release size 0
                // or less) is withheld entirely; otherwise whatever was collected is published.
                if (!ti.CompleteRequired || props.ContainsKey("rsize"))
                    ti.Properties = props;
            }
            catch (Exception e)
            {
                Trace.WriteLine("!> get_ti:" + e);
            }
		}
		/// <summary>
		/// Supplies inline content only when none was attached yet and the stored content is at
		/// most 16384 bytes; larger content leaves e.Content null. The stream length is cast to int
		/// before the comparison.
		/// </summary>
		static void m_vss_TransfertContentRequired(object sender, TransferContent e)
		{
			if (e.Content == null)
			{
				using (var i = DbManager.GetContentById(null, e.ContentId))
				{
					var l = (int)i.Length;
					if (l <= 16384)
					{
						e.Content = new byte[l];
						i.Read(e.Content, 0, l);
					}
					i.Close();
				}
			}
		}

		/// <summary>
		/// When the local peer (Data.PeerId) no longer has CanRead on the changed object and the
		/// object has a path, its file is removed from disk; the cast to IFSObject throws for
		/// objects that do not implement it.
		/// </summary>
		static void PermissionManager_PermissionChanged(object sender, PermissionManager.PermissionChangedArgs e)
		{
			if (!PermissionManager.GetPermission(e.Object.Id, Data.PeerId).hasPerm(RightEnum.CanRead) && ((IFSObject)e.Object).FullPath != null)
			{
				Trace.WriteLine(" > Remove because no Read Right for FSObject " + e.Object.Id);
				FileSystemManager.DeleteFromFS((IFSObject)e.Object);
			}
		}

		/// <summary>
		/// Progress callback from the virtual space service: pct is copied to the release and, when
		/// that release is the document's current head, to the document too, each followed by a
		/// change notification. Unknown ids do nothing; exceptions are only traced in debug mode.
		/// </summary>
		void m_FileFragmentWritten(Guid documentId, Guid releaseId, int pct)
		{
			try
			{
				var d = LoadDocumentById(documentId);
				var r = FindRelease(releaseId);
				if (d != null && r != null)
				{
					if (releaseId == d.ReleaseId)
					{
						d.Progress = pct;
						((IFSChangable)d).OnFSChanged(FSChangedArgs.None);
					}
					r.Progress = pct;
					((IFSChangable)r).OnFSChanged(FSChangedArgs.None);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(Data.DebugMode, String.Format("{0}", e));
			}
		}

		#endregion
		#region -    Creation Modification   -

		/// <summary>
		/// Applies or replays document creation from a parameter bag that must hold exactly six
		/// entries (name, descr, dSign, dSize, cDate, vStorage); any other count throws before
		/// anything is touched. Fields already set on the document are kept, so repeated or
		/// reordered replays only fill blanks. The v0 release uses the document id as its own id
		/// with an empty base, and an empty file (dSize 0) is completed asynchronously through
		/// AddEmptyDocument.
		/// </summary>
		public IDocument CreateOrModifyDocument(Guid gid, Guid did, Guid fid, Guid cid, Dictionary<string, object> parameters)
		{
			// Count check only; a bag with six entries but a missing key fails later at the
			// dictionary lookup.
			if (parameters == null || parameters.Count < 6 || parameters.Count > 6)
			{
				Debug.WriteLine(" !> Not able to replay this message > Should update");
				throw new Exception();
			}
			AssertState();

			IGroup g;
			// Group, folder and creator peer are found or created so the events raised below get
			// context objects; Assert.IsValid throws if any comes back unusable.
			Assert.IsValid(g = m_gs.FindOrCreateGroup(gid));
			IFolder fl;
			Assert.IsValid(fl = m_fs.FindOrCreateFolder(fid));
			IPeer p;
			Assert.IsValid(p = m_ps.FindOrCreatePeer(cid));

			//	Verify object already created
			var document = m_os.FindObjectInCache(typeof(Document), did) as Document;
			// A cached, non-early document already placed in a folder is a duplicate when its
			// creation date equals cDate and is returned unchanged; a different date marks it
			// early again, which lets the dates below be overwritten with cDate.
			if (document != null && !document.IsEarly && document.FolderId != Guid.Empty)
			{
				if (document.DateCreate != (DateTime)parameters["cDate"])
					document.IsEarly = true;
				else
					return document;
			}
			else if (document == null)
				document = (Document)m_os.FindOrCreate(typeof(Document), did);

			// All field updates and the v0 release write happen under the document lock, the same
			// lock the other operations in this class take on a document.
			lock (document)
			{
				var name = (string)parameters["name"];
				var descr = (string)parameters["descr"];
				var dSign = (string)parameters["dSign"];
				var dSize = (long)parameters["dSize"];
				var cDate = (DateTime)parameters["cDate"];
				var vs = (DocCharact)parameters["vStorage"];

				if (document.IsEarly)
				{
					document.DateCreate = cDate;
					document.DateUpdate = cDate;
				}

				// GroupId is always overwritten, whereas folder, modifier, head release, name and
				// author are only set while still empty or NONAME, so changes already made by
				// MoveDocumentTo, CheckIn or CommitChanges are not rolled back by a late creation
				// message.
				document.GroupId = gid;
				if (document.FolderId == Guid.Empty)
					document.FolderId = fid;
				if (document.ModifierId == Guid.Empty)
					document.ModifierId = cid;

				// The head starts at v0, whose id equals the document id.
				if (document.ReleaseId == Guid.Empty)
				{
					document.ReleaseId = did;
					document.Size = dSize;
					document.Signature = dSign;
				}
				if (document.Name == Data.NONAME)
				{
					document.Name = name;
					document.Description = descr;
				}

				if (document.AuthorId == Guid.Empty)
					document.AuthorId = cid;

				document.IsEarly = false;

				// The v0 release and the document are saved in one activity; on failure the
				// activity is aborted, the created-or-modified event carries the exception, and
				// the exception is rethrown.
				IDbTransaction tr = DbManager.StartActivity();
				try
				{
					// v0 call: rid equals did and the base is empty, so CreateOrModifyRelease
					// assigns sequence 0; isComplete false leaves any completeness already
					// recorded on v0 in place.
					IRelease r = CreateOrModifyRelease(tr, did, document, dSize, Guid.Empty, cid, 0, cDate, dSign, descr, false);
					// When a later release is already the head, completeness is taken from that
					// head instead of v0.
					if (document.ReleaseId != did)
					{
						r = FindOrCreateRelease(document.ReleaseId);
					}

					// Completeness mirrors the release chosen above. For documents created by
					// another peer RangesListCompleted is added to the received storage flags; for
					// the local peer the flags are stored as given.
					document.IsComplete = r.IsComplete;
					
					// emptyDocument doesn't have storage description
					if(cid==Data.PeerId)
						document.Characteristics = vs;
					else
						document.Characteristics = vs | DocCharact.RangesListCompleted;

					m_os.Save(tr, document);
					DbManager.CompleteActivity(tr);
				}
				catch (Exception e)
				{
					DbManager.AbortActivity(tr);
					DocumentCreatedOrModifiedInvoke(e, g, fl, p, document);
					throw;
				}

                // AddEmptyDocument runs on a thread-pool thread and goes through AddContent, which
                // takes the same document lock, so it proceeds once this method has left the lock.
                if (dSize == 0)
				{
					//	Special case: empty file
					ThreadPool.QueueUserWorkItem(new WaitCallback(AddEmptyDocument), document.Id);
				}

                // If this document is not created locally try to-> Save it on FS | Index it
				if (document.AuthorId != Data.PeerId)
					DocumentCreatedOrModifiedInvoke(null, g, fl, p, document);
			}

            return document;
		}
        
		/// <summary>
		/// Convenience overload that packs the individual values into the six-entry bag with
		/// DocCharact.Default as storage characteristics.
		/// </summary>
		public IDocument CreateOrModifyDocument(Guid gid, Guid did, Guid fid, Guid cid,
                string n, string d, long size, string sign, DateTime t)
		{
			var parameters = new Dictionary<string, object>();
			parameters.Add("name", n);
			parameters.Add("descr", d);
			parameters.Add("dSize", size);
			parameters.Add("dSign", sign);
			parameters.Add("cDate", t);
			parameters.Add("vStorage", DocCharact.Default);
			return CreateOrModifyDocument(gid, did, fid, cid, parameters);
		}

		/// <summary>
		/// Callers below treat a null result as an unknown document.
		/// </summary>
		public IDocument LoadDocumentById(Guid id)
		{
			AssertState();
            return (IDocument)m_os.Load(typeof(Document), id);
		}
        /// <summary>
        /// Returns releases of doc whose sequence number equals version; more than one can match
        /// when two releases were checked in on the same base, since each gets base sequence + 1.
        /// </summary>
        public IList<IRelease> FindReleases(IDocument doc, int version)
        {
            List<IRelease> l = new List<IRelease>();
            this.m_os.FindObjects(l, null, typeof(Release), false, false, true, new string[] { "fk_document_id = @did", "sequence_nb=@s" }, new object[] { ((ISEObject)doc).Id, version });
            return l;
        }

		/// <summary>
		/// Unlike LoadDocumentById this goes through FindOrCreate; callers then check IsEarly to
		/// tell a placeholder from a known document.
		/// </summary>
		public IDocument FindOrCreateDocument(Guid id)
		{
			AssertState();
			return (IDocument)m_os.FindOrCreate(null, typeof(Document), id);
		}

		/// <summary>
		/// Appends to l the documents the local peer has checked out, limited to a group or a
		/// folder when id is given. The id is tried as a group first; any id that does not load as
		/// a group is treated as a folder id. Documents that no longer load are skipped.
		/// </summary>
		public void FindCheckedOutDoc(IList l, Guid id)
		{
			AssertState();
			string query;
			
			if (id != Guid.Empty)
			{				
				if (m_gs.LoadGroupById(id) != null)
				{
					//id is a group
					query = " select distinct tco.fk_document_id " +
							" from t_check_out tco " +
							" join t_document td on td.pk_document_id = tco.fk_document_id " +
							" join t_group tg on tg.pk_group_id = td.fk_group_id " +
							" where tg.pk_group_id = @id and tco.fk_peer_id =@pid";
				}
				else
				{
					//id is a folder
					query = " select distinct tco.fk_document_id " +
							" from t_check_out tco " +
							" join t_document td on td.pk_document_id = tco.fk_document_id " +
							" join t_folder tf on tf.pk_folder_id = td.fk_folder_id " +
							" where tf.pk_folder_id = @id and tco.fk_peer_id =@pid";
				}

				var p = new IDbDataParameter[]{
					DbManager.GetDbParameter("@id", id),
					DbManager.GetDbParameter("@pid", Data.PeerId)
				};

				using (var r = DbManager.ExecuteReader(null, query, p))
				{
					while (r.Read())
					{
						var d = (IDocument)LoadDocumentById(r.GetGuid(0));
						if (d != null)	l.Add(d);
					}
				}
			}
			else
			{
				//id isn't specified -> we load all the checked out documents of the user in the database
				query = " select distinct fk_document_id from t_check_out where fk_peer_id = @pid";
				var p =new IDbDataParameter[] {DbManager.GetDbParameter("@pid", Data.PeerId)};
				using (var r = DbManager.ExecuteReader(null, query, p))
				{
					while (r.Read())
					{
						var d = (IDocument)LoadDocumentById(r.GetGuid(0));
						if (d != null)
							l.Add(d);
					}
				}
			}
		}

		/// <summary>
		/// Guid.Empty short-circuits to null without touching the object service.
		/// </summary>
		public IRelease FindRelease(Guid id)
		{
			AssertState();
			if (id == Guid.Empty)
				return null;
			return (IRelease)m_os.Load(null, typeof(Release), id);
		}

		/// <summary>
		/// Copies name, description, modifier and update date from d onto the managed document. An
		/// early document throws InvalidReplayContextException whose Test succeeds once the
		/// document stops being early. The previous name comes from the object service's temporary
		/// copy; after success the redo entry with method index 7 for this document is removed,
		/// while on failure it stays and the data-changed event carries the exception.
		/// </summary>
		public void CommitChanges(IDocument d)
		{
            Trace.WriteLine(String.Format("(!)> CommitChanges. name={0}", d.Name));
			string oldname = null;
			Assert.Argument(d, "d");
			AssertState();
			var document = (Document)FindOrCreateDocument(d.Id);
			if (document.IsEarly)
				throw new InvalidReplayContextException("CommitEarlyDoc", new Test(() => !document.IsEarly));
			try
			{
				lock (document)
				{
					object o = m_os.ExtractTempObject(null, document.GetType(), document.Id);
					if (o != null && o is Document)
					{
						oldname = ((Document)o).Name;
					}
					// Case-insensitive: renaming 'Report.doc' to 'report.doc' counts as no change
					// here, so the disk file is not renamed and FullPath is kept; for a real
					// change a failed disk rename is only traced and FullPath is reset either way.
					if (oldname != null && String.Compare(oldname, d.Name, true) != 0)
					{
						try
						{
							// Try rename file on HDD
							FileSystemManager.RenameDocumentTo(document, (string)d.Name);
						}
						catch (Exception e)
						{ Trace.WriteLine(String.Format("File rename error: {0}", e)); }
						// Force path refresh
						document.FullPath = null;
					}
					document.Name = (string)d.Name;
					document.Description = d.Description;
					document.ModifierId = ((IFSObject)d).ModifierId;
					document.DateUpdate = ((IFSObject)d).DateUpdate;
					m_os.Save(null, document);
				}

				// Index the document
				SearchClientFactory.Intance.Index(document);
				document.OnFSChanged(FSChangedArgs.None);
			}
			catch (Exception e)
			{
				DocumentDataChangedInvoke(e, document.Group, document.Folder, document, oldname);
				throw;
			}
			DocumentDataChangedInvoke(null, document.Group, document.Folder, document, oldname);
			EntityMapping m = m_os.FindEntityMapping(typeof(DocumentManager));
			m_vss.RedoLogService.DeleteMethodInvocation(document.GroupId, Guid.Empty, Guid.Empty, m.TypeId, m_id, ((ISEObject)d).Id, 7, true);
		}

		public bool FileExists(String filename, Guid fid)
		{
			Assert.String(filename, "invalid_name");
            AssertState();
            // Both the stored name and filename are upper-cased, so 'a.txt' and 'A.TXT' collide.
            // Only rows of that folder whose date_delete equals TimeManager.MinInvalid and that
            // are not early count, which is how these queries select live documents.
            object o = DbManager.ExecuteScalar(null,
                "SELECT 1 FROM t_document WHERE fk_folder_id=@fid and date_delete=@deleted and UPPER(name)=@name and early=0"//is early
                , new IDbDataParameter[]{
                DbManager.GetDbParameter("@fid", fid),
                DbManager.GetDbParameter("@deleted", TimeManager.MinInvalid),
                DbManager.GetDbParameter("@name", filename.ToUpper())
            });
			return o != null && !(o is DBNull);
		}

		/// <summary>
		/// Writes the document's latest release to disk and reports success. When no file exists at
		/// FullPath, FullPath is cleared and, for documents outside the SE folder, the document is
		/// committed locally first. Any failure is traced, the file at FullPath is deleted and
		/// false is returned; an unknown id also gives false.
		/// </summary>
		public bool SaveDocument(Guid did)
		{
			Document d = LoadDocumentById(did) as Document;

            if (d != null)
            {
                try
                {
                    if (!System.IO.File.Exists(d.FullPath))
                    {
                        lock (d)
                        {
                            bool inSE = d.IsInSEFolder();
                            d.FullPath = null;
                            if (!inSE)
                                d.CommitLocally();
                        }
                    }

                    FileSystemManager.SaveLatestReleaseOnFS(d, true);
                    return true;
                }
                catch (Exception e)
                {
                    Trace.WriteLine("!> err_in_save_doc: " + e);
                    FileHelper.SecureFileDelete(d.FullPath);
                }
            }
            return false;
		}

		/// <summary>
		/// Returns what SaveReleaseOnFS returns on success and the exception message on any
		/// failure, an unknown release id included, so callers receive a string in both cases.
		/// </summary>
		public string SaveRelease(Guid rid, string savePath)
		{
            try
            {
                IRelease r;
                Assert.IsValid(r = m_os.Load(typeof(Release), rid) as IRelease, "invalid_release");
                return FileSystemManager.SaveReleaseOnFS(r, savePath, true);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error when saving release: {0}", ex));
                return ex.Message;
            }
		}

        /// <summary>
        /// Documents whose real_path does not begin with the folder service root: only the first
        /// RootPath.Length characters are compared, e.g. a root of 12 characters compares
        /// left(real_path, 12) with it.
        /// </summary>
        public System.Collections.IList FindLinkBrokenDocuments()
        {
            System.Collections.IList l = new ArrayList();
            m_os.FindObjects(l, null, typeof(Document), false, false, false,
                new string[] { String.Format("left(real_path, {0}) != @rootPath ", m_fs.RootPath.Length) },
                m_fs.RootPath);
            return l;
        }

		/// <summary>
		/// Counts live, non-early documents still marked incomplete.
		/// </summary>
		public int CountIncomplete()
		{
            AssertState();
            object o = DbManager.ExecuteScalar(null,
                "SELECT count(*) FROM t_document WHERE complete=0 and date_delete=@deleted and early=0",
                new IDbDataParameter[]{
                DbManager.GetDbParameter("@deleted", TimeManager.MinInvalid)
            });
			return (int)o;
		}
        /// <summary>
        /// Ids of live, non-early incomplete releases whose document is live and belongs to a group
        /// other than Guid.Empty.
        /// </summary>
        public IList<Guid> IncompleteReleaseId()
        {
            AssertState();
            
            List<Guid> l = new List<Guid>();
            using (DbDataReader r = DbManager.ExecuteReader(null,
                "SELECT pk_release_id FROM t_release tr " +
                "WHERE complete=0 and date_delete=@deleted and early=0 and " +
                "exists (select 1 from t_document td where tr.fk_document_id = td.pk_document_id and fk_group_id != @gid and td.date_delete=@deleted2)  " // exclude linked release
                ,
                new IDbDataParameter[]{
                DbManager.GetDbParameter("@deleted", TimeManager.MinInvalid),
                DbManager.GetDbParameter("@gid", System.Guid.Empty),
                DbManager.GetDbParameter("@deleted2", TimeManager.MinInvalid)
                }))
            {
                while (r.Read())
                    l.Add(r.GetGuid(0));
            }
            return l;
        }

        /// <summary>
        /// Message form without the result release id: the first release in history whose base is
        /// one of the sources is taken as the merge result, later matches are traced and ignored,
        /// and the call is forwarded to the four-argument overload. No match, like a missing or
        /// early document, throws InvalidReplayContextException.
        /// </summary>
        public void SaveMergeSource(Guid gid, Guid did, List<Guid> source)
        {
            // can't find the resulting release -> delegate the invalid replay exception
            Document document = LoadDocumentById(did) as Document;
            if (document == null || document.IsEarly)
                throw new InvalidReplayContextException();

            Trace.WriteLine("!> Use of deprecated SaveMergeSouce !!!! for '" + did);

            // Left for instance legacy Replay purpose -> try to guess last release
            Release merge = null;
            foreach (Release r in document.ReleaseHistory)
            {
                if (source.Contains(r.BaseReleaseId))
                {
                    if (merge == null)
                        merge = r;
                    else
                        Trace.WriteLine("?> Ignore release '" + r.Id + "' for result of merge");
                }
            }
            if (merge == null)
                throw new InvalidReplayContextException();

            Trace.WriteLine("!> > Use of of release '" + merge.Id + "' as resulting Release");
            SaveMergeSource(gid, did, merge.Id, source);
        }

        /// <summary>
        /// Records which releases were merged into release rid, replacing any earlier record, and
        /// lets VersionManager adjust the disk copy, all in one activity. Every source must appear
        /// in the document history; the check counts history entries found in source, so a list
        /// with a duplicate id, e.g. [A, A] with A present once, gives 1 against 2 and throws as
        /// missing_sources. The attached Test repeats the same count.
        /// </summary>
        public void SaveMergeSource(Guid gid, Guid did, Guid rid, List<Guid> source)
        {
            Document document = LoadDocumentById(did) as Document;
            if (document == null || document.IsEarly)
                throw new InvalidReplayContextException("doc_early");
            Release merge = FindRelease(rid) as Release;
            if (merge == null)
                throw new InvalidReplayContextException("missing_result");

            lock (document)
            {
                // Testing if all the releases are present
                int nb = 0;
                foreach (Release r in document.ReleaseHistory)
                {
                    if (source.Contains(r.Id))
                        nb++;
                }
                if (nb != source.Count)
                {
                    throw new InvalidReplayContextException("missing_sources",
                        new Test(() => { int i = 0; foreach (Release s in document.ReleaseHistory) { if (source.Contains(s.Id)) i++; } return i == source.Count; }));
                }

                // Starting a transaction
                IDbTransaction tr = DbManager.StartActivity();
                // Delete-then-insert makes the call repeatable: replaying it leaves exactly one
                // row per source id for rid.
                try
                {
                    // Creating or updating a row in the t_release_merge table -> Cleaning existing merge info
                    DbManager.ExecuteNonQuerySimple(tr, "delete from t_release_merge where fk_release_id = @rid", new IDbDataParameter[]{
                        DbManager.GetDbParameter("@rid", rid)
                    });
                    foreach (Guid sid in source)
                    {
                        // Inserting merge info
                        DbManager.ExecuteNonQuery(tr, "insert into t_release_merge (fk_release_id, fk_source_id) values (@rid, @sid)", new IDbDataParameter[]{
                            DbManager.GetDbParameter("@rid", rid),
                            DbManager.GetDbParameter("@sid", sid)
                        });
                    }

                    // Modify the disk representation of the document
                    VersionManager.AfterMergeSourceReceived(tr, document, merge);
                    DbManager.CompleteActivity(tr);
                }
                catch (Exception)
                {
                    // Whether this abort runs or the activity completes, the finally block clears
                    // MergeSource on the document's current head release.
                    DbManager.AbortActivity(tr);
                    throw;
                }
                finally
                {
                    ((Release)document.Release).MergeSource = null;
                }
            }
        }

        /// <summary>
        /// Thread-pool callback queued by CreateOrModifyDocument for zero-length documents: stores
        /// an empty stream as the content of v0 (content id equals the document id, no base) with
        /// size 0 and the same fixed signature string for document and content.
        /// </summary>
        private void AddEmptyDocument(object id)
        {
            Guid did = (Guid)id;
            using (MemoryStream stream = new MemoryStream(0))
            {
                AddContent(did, "1B2M2Y8AsgTpgAmY7PhCfg==", Guid.Empty, did, "1B2M2Y8AsgTpgAmY7PhCfg==", 0, stream);
            }
        }
		
		/// <summary>
		/// Obtain the list of release source for result of a <see cref="Com.EltaNex.Common.CalneDex.MergeWizard.MergeOperation"/>
		/// </summary>
		/// <param name="r">The <see cref="IRelease"/> object</param>
		/// <returns>A <see cref="List`1"/> of <see cref="IRelease"/></returns>
		public IList<IRelease> LoadMergeSource(IRelease r)
		{
			// A null release yields null rather than an empty list; source ids that no longer
			// resolve to a release are skipped.
			if (r == null)
				return null;
			List<IRelease> l = new List<IRelease>();
			string query = "select fk_release_id, fk_source_id from t_release_merge where fk_release_id = @rid";
            using (DbDataReader reader = DbManager.ExecuteReader(null, query, new IDbDataParameter[] { 
                DbManager.GetDbParameter("@rid", ((ISEObject)r).Id) }))
            {
                while (reader.Read())
                {
                    Guid sid = reader.GetGuid(1);
                    IRelease rs = FindRelease(sid);
                    if (rs != null)
                        l.Add(rs);
                }
            }
			return (l);
		}

		/// <summary>
		/// Loads every release row of the document, sorts them with Release.GetComparer and hands
		/// the sorted list to AddReleases. Always returns true.
		/// </summary>
		internal bool LoadReleases(Document d, bool append)
		{
			Assert.Argument(d, "d");
			AssertState();
			List<IRelease> l = new List<IRelease>();
            this.m_os.FindObjects(l, null, typeof(Release), false, true, true, 
                new string[] { "fk_document_id = @did" }, 
                d.Id);
            
            //Sorting the list -> indispensable to correctly re-create forked doc
            l.Sort(Release.GetComparer());
            
            // Try to add remotely found releases into document
            d.AddReleases(l);

            return true;
        }

        /// <summary>
        /// Rebuilds the check-out list of a document from t_check_out. Returns null, not an empty
        /// list, for a missing, early or deleted document; rows whose peer or release no longer
        /// loads are dropped.
        /// </summary>
        internal List<CheckOut> LoadCheckOuts(Guid did)
        {
            Document doc = LoadDocumentById(did) as Document;
            if (doc == null || doc.IsEarly || doc.IsDeleted)
                return null;

            List<CheckOut> l = new List<CheckOut>();
            //The peer with did to us is checkouted
            string query = "select fk_peer_id, fk_release_id, date_checkout from t_check_out where fk_document_id = @did";

            using (DbDataReader reader = DbManager.ExecuteReader(null, query, new IDbDataParameter[] { 
                DbManager.GetDbParameter("@did", did) }))
            {

                while (reader.Read())
                {
                    IPeer p = m_ps.LoadPeerById(reader.GetGuid(0));
                    IRelease r = FindRelease(reader.GetGuid(1));
                    if (p != null && r != null)
                        l.Add(new CheckOut(p, r, reader.GetDateTime(2)));
                }
            }
            return l;
        }
        /// <summary>
        /// Adds to the document any release row of it, one FindRelease per id, and traces each one
        /// that AddRelease reports as newly added. Always returns true.
        /// </summary>
        internal bool RefreshReleases(Document d, bool append)
        {
            Assert.Argument(d, "d");
            AssertState();

            string query = "select pk_release_id from t_release where fk_document_id = @did";
            using (DbDataReader reader = DbManager.ExecuteReader(null, query, new IDbDataParameter[] { 
                DbManager.GetDbParameter("@did", d.Id) }))
            {
                while (reader.Read())
                {
                    Release r = this.FindRelease(reader.GetGuid(0)) as Release;
                    if (r != null)
                        if (d.AddRelease(r))
                            Trace.WriteLine(String.Format("(!)> Release History Require Refresh: (+) rid: {0} To did: {1}", r.Id, d.Id));
                }
            }
            return true;
        }

		/// <summary>
		/// For each release row of the document, inside the caller's transaction: destroys the
		/// release object, releases transfer data held for it and destroys its stored content; a
		/// backward delta stored under a different id is destroyed too. NULL columns read as
		/// Guid.Empty and are skipped.
		/// </summary>
		private void DestroyAllDocumentReleases(IDbTransaction tr, Guid did)
		{
			AssertState();
			string query = "select pk_release_id, backward_delta_id from t_release where fk_document_id = @did";
            using (DbDataReader reader = DbManager.ExecuteReader(tr, query, new IDbDataParameter[] { 
                DbManager.GetDbParameter("@did", did) }))
            {
                while (reader.Read())
                {
                    Guid rid = Guid.Empty;
                    Guid bd = Guid.Empty;
                    if (!reader.IsDBNull(0))
                        rid = reader.GetGuid(0);
                    if(!reader.IsDBNull(1))
                        bd = reader.GetGuid(1);

                    if (rid != Guid.Empty)
                    {
                        //Release are still available when a document is undeleted
                        m_os.Destroy(tr, typeof(Release), rid);
                        m_vss.ReleaseData(rid);
                        DbManager.DestroyContent(tr, rid);

                    }
                    if (bd != Guid.Empty && bd != rid)
                        DbManager.DestroyContent(tr, bd);
                }
            }
		}
        /// <summary>
        /// Removes every check-out row of the document, whatever the peer, within tr; the in-memory
        /// CheckOuts list is not changed here.
        /// </summary>
        private static void RemoveCheckOutData(IDbTransaction tr, Guid did)
        {
            DbManager.ExecuteNonQuerySimple(tr,
                "DELETE FROM t_check_out WHERE fk_document_id = @did",
                    new IDbDataParameter[] { DbManager.GetDbParameter("@did", did) });
        }

		/// <summary>
		/// Applies a permission change replayed for a document; the document must exist or
		/// InvalidReplayContextException is thrown. The first SavePermissionContext in extra
		/// decides the path: with one, the default permission is updated (for children too when
		/// ApplySon is set) and the lines of each changed peer removed; without one, every peer's
		/// permission on the object is removed. Custom permissions are then saved and the redo
		/// entry with method index 14 for sid is deleted.
		/// </summary>
		public void SavePermissionDocument(Guid gid, Guid pid, Guid sid, List<Permission> lstPerm, Permission defaultPerm, Guid parentId, List<object> extra)
		{
			if (LoadDocumentById(defaultPerm.ConcernedObject) == null)
				throw new InvalidReplayContextException();

            SEInterfaces.Permissions.SavePermissionContext ctx = null;
            foreach (object o in extra)
            {
                ctx = o as SEInterfaces.Permissions.SavePermissionContext;
                if (ctx != null)
                    break;
            }

            if (ctx != null)
            {
                PermissionManager.AddOrUpdateDefaultPermission(defaultPerm.ConcernedObject, defaultPerm.Perm, ctx.ApplySon);
                if (ctx.ChangedPeers != null && ctx.ChangedPeers.Count > 0)
                {
                    foreach (IPeer p in ctx.ChangedPeers)
                    {
                        PermissionManager.RemovePermissionLine(defaultPerm.ConcernedObject, p.Id);
                    }
                }
            }
            else
            {
                PermissionManager.RemovePermissionAllPeers(defaultPerm);
            }

			PermissionManager.saveCustom(defaultPerm.Perm, lstPerm);

			EntityMapping m = m_os.FindEntityMapping(typeof(DocumentManager));
			m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty, m.TypeId, m_id, sid, 14, true);
		}
		/// <summary>
		/// This form leaves default and custom permissions to a single PermissionManager.save call,
		/// and the redo entry removed afterwards uses method index 13.
		/// </summary>
		public void SavePermissionDocument(Guid gid, Guid pid, Guid sid, List<Permission> listCustomPerm, Permission defaultPerm, Guid parentId)
		{
			if (LoadDocumentById(defaultPerm.ConcernedObject) == null)
			{
				throw new InvalidReplayContextException();
			}
			PermissionManager.save(gid, listCustomPerm, parentId, defaultPerm, true);

			// Save a redo log entry for permission
			EntityMapping m = m_os.FindEntityMapping(typeof(DocumentManager));
			m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty, m.TypeId, m_id, sid, 13, true);
		}

		#endregion
		#region -     Class methods     -
        /// <summary>
        /// Remove all redo logs for a groupid
        /// </summary>
        /// <param name="gid">Group id</param>
        public void RemovePermissionRedoLogOfGroup(Guid gid)
        {
            // Clears the redo entries with indices 13 and 14, the two kinds removed by the
            // SavePermissionDocument overloads, for the whole group by passing Guid.Empty as
            // object id; failures are traced and not rethrown.
            try
            {
                EntityMapping m = m_os.FindEntityMapping(typeof(DocumentManager));
                m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty, m.TypeId, m_id, Guid.Empty, 13, true);
                m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty, m.TypeId, m_id, Guid.Empty, 14, true);
            }
            catch (Exception e)
            {
                Trace.WriteLine("!> RPRLOfGrpD: " + e);
            }
        }

		/// <summary>
		/// Marks one release deleted on behalf of a peer whose signed request is in props:
		/// 'release' (the release object), 'deletor' (peer id), 't' (ticks as long) and 'sign'
		/// (bytes). A bag lacking the first two or a release object is traced and ignored. The
		/// release must be known and not early, and may be neither the document head nor checked
		/// out by anyone; otherwise InvalidReplayContextException is thrown with a Test that
		/// becomes true once those conditions hold.
		/// </summary>
		internal void DeleteRelease(Guid gid, Guid did, Dictionary<string, object> props)
		{
			Console.WriteLine("(!)> Try delete release for doc: " + did);
			if (props == null || !props.ContainsKey("release") || !props.ContainsKey("deletor") || (props["release"] as Release) == null)
			{
				Trace.WriteLine("!> Invalid Release delete");
				return;
			}
			Release r = (Release)(props["release"] as Release);
			IPeer deletor = m_os.Load(null, typeof(Peer), (Guid)props["deletor"]) as IPeer;

			if (deletor == null)
				throw new InvalidReplayContextException("Error.NoDeletorDefined");

			Release br = m_os.FindOrCreate(null, typeof(Release), r.Id, r) as Release;
			if (br == null || br.IsEarly)
				throw new InvalidReplayContextException("Error.ReleaseNotFound");

			Document d = br.Document as Document;
			if (d == null || d.IsEarly || d.ReleaseId == br.Id || d.IsCheckedOutRelease(br.Id) != null)
			{
				Test t = null;
				if (d != null)
					t = new Test(() => !d.IsEarly && d.ReleaseId != br.Id && d.IsCheckedOutRelease(br.Id) == null);

                throw new InvalidReplayContextException(LocalizedString.Get("Error.DeleteCheckOutRelease", br.Sequence, (br.Author != null ? br.Author.Name : "")), t);
			}

			DateTime t1 = new DateTime((long)props["t"]);
			byte[] sign = (byte[])props["sign"];
			// The signature must verify with the deletor's public key over group id, document id,
			// release id and deletor id followed by t1's ticks: four Guids of 16 bytes plus 8
			// bytes, a 72-byte buffer.
			if (!CheckSign(deletor, t1, sign, d.GroupId, d.Id, br.Id, deletor.Id))
				throw new Exception("Error.Release.Delete.InvalidDeletorSign");
			Console.WriteLine("(!)> Ready to delete release: " + br.Id);

            lock (d)
            {
                // Only the release author, or a moderator of a group that has moderators, may
                // delete; any other peer gets an exception before anything has been changed.
                if (deletor.Id != br.AuthorId
                    && (!d.Group.HasModerator || !d.Group.IsModerator(deletor.Id)))
                    throw new Exception(LocalizedString.Get("Error.Release.Delete.NotAllowed", deletor.Id));

                // Doit être accompli avant le changement du head de la release
                VersionManager.BeforeReleaseDeletion(null, d, br);

                // Démarrage d'une transaction pour synchroniser les changements
                // sur la base et sur le disque
                IDbTransaction tr = DbManager.StartActivity();
                try
                {
                    // Nettoyage des logs de redoLogService
                    m_vss.RedoLogService.DeleteMethodInvocations(
                        typeof(DocumentManager),
                        m_id,
                        br.Document.GroupId,
                        Guid.Empty,
                        br.DocumentId,
                        -1,
                        delegate(RedoLogEntry rle)
                        {
                            // Selects redo entries with method index 8 or 3 whose fourth argument
                            // is this release id, so those entries are removed along with the
                            // deletion.
                            if (rle.MethodIndex != 8 && rle.MethodIndex != 3)
                                return false;
                            object[] args = rle.UnCryptArguments();
                            return (Guid)args[3] == br.Id;
                        });

                    // Changement d'état en mode early
                    updateEarlyRelease(tr, br, d);

                    // Vérification des releases enfants : mettre en mode early
                    VersionManager.CompleteReleaseDeletion(tr, d, br);

                    // Marquer la release
                    br.DateDelete = t1;
                    // br.DateDelete was just set to the signed t1 rather than the local clock, so
                    // every peer applying the same request stores the same deletion time.
                    m_os.Save(tr, br);

                    DbManager.CompleteActivity(tr);
                }
                catch (Exception)
                {
                    DbManager.AbortActivity(tr);
                    throw;
                }
            }
            Console.WriteLine("(!)> Deletion of release: " + r.Id + " done");

            // Search index removal and the release-deleted event happen after the lock and only
            // when the activity completed.
            SearchClientFactory.Intance.DeleteRelease(br.Id);

			ReleaseDeletedInvoke(null, br);
		}
        /// <summary>
        /// Soft delete: the row is marked deleted and the modifier recorded in one activity; an
        /// unknown or already deleted document returns silently, so replays are harmless.
        /// Afterwards the deleted event fires and redo entries 100 and 101 held under the
        /// FolderManager mapping for this document id are removed.
        /// </summary>
        internal void DeleteDocument(Guid gid, Guid did, Guid cid)
        {
            AssertState();

            IGroup g;
            IPeer p;

            Document d = LoadDocumentById(did) as Document;
            if (d == null || d.IsDeleted)
                return;

            Assert.IsValid(g = m_gs.FindOrCreateGroup(gid));
            Assert.IsValid(p = m_ps.FindOrCreatePeer(cid));

            lock (d)
            {
                IDbTransaction tr = DbManager.StartActivity();
                try
                {
                    m_os.Delete(tr, typeof(Document), did);
                    d.IsDeleted = true;
                    d.ModifierId = cid;
                    m_os.Save(tr, d);
                    DbManager.CompleteActivity(tr);
                }
                catch (Exception)
                {
                    DbManager.AbortActivity(tr);
                    throw;
                }
            }

            DocumentDeletedInvoke(null, g, d, p);

            EntityMapping mapping = m_os.FindEntityMapping(typeof(FolderManager));
            m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty,
                mapping.TypeId, Folder.m_manager.m_id, did, 100, true);
            m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty,
                mapping.TypeId, Folder.m_manager.m_id, did, 101, true);
        }

		/// <summary>
		/// Permanent removal in one activity: the merge state kept under the document id is dropped
		/// and the inner overload destroys the document. The destroyed event is raised with the
		/// exception on failure and without one on success.
		/// </summary>
		internal void DestroyDocument(Guid gid, Guid did, Guid cid)
		{
			AssertState();

            IGroup g; 
            Assert.IsValid(g = m_gs.FindOrCreateGroup(gid));
            IPeer p;
            Assert.IsValid(p = m_ps.FindOrCreatePeer(cid));
            Document d;
            Assert.IsValid(d = LoadDocumentById(did) as Document);
            
            IDbTransaction tr = DbManager.StartActivity();
            try
            {
                RemoveMergeState(tr, did);
                DestroyDocument(tr, g, d, p);
                DbManager.CompleteActivity(tr);
                DocumentDestroyedInvoke(null, g, d, p, true);
            }
            catch (Exception e)
            {
                DbManager.AbortActivity(tr);
                DocumentDestroyedInvoke(e, g, d, p, true);
                throw;
            }
		}
        /// <summary>
        /// Destroys the document object inside tr and removes every permission on it. Redo entries
        /// for the document under both the DocumentManager and FolderManager mappings are then
        /// deleted for this peer, except those with method index 100, and finally the file on disk
        /// and the search index entry are removed. AfterDestroy, registered for Document in the
        /// constructor, holds the release and check-out cleanup for a destroyed key.
        /// </summary>
        internal void DestroyDocument(IDbTransaction tr, IGroup g, IDocument d, IPeer p)
        {
            Guid did = ((ISEObject)d).Id;
            lock (d)
            {
                m_os.Destroy(tr, typeof(Document), did);

                // Removing all permissions set on the document : a document exist only once 
                // for all peers, thus, all permissions are no longer useful
                PermissionManager.RemovePermissionAllPeers(d);
            }

            List<RedoLogEntry> l = new List<RedoLogEntry>();
            IRedoLogService service = m_vss.RedoLogService;

            EntityMapping mapping = m_os.FindEntityMapping(typeof(DocumentManager));
            service.FindMethodInvocation(l, d.GroupId, Guid.Empty, mapping.TypeId, m_id, did, -1, true);
            foreach (RedoLogEntry e in l)
            {
                //Update request are obsoletes and garbage collector couldn't delete all of them (Double Undelete -> Update)
                if(e.MethodIndex != 100)
                    service.DeleteMethodInvocationForPeer(tr, e.MessageId, did);
            }

            mapping = m_os.FindEntityMapping(typeof(FolderManager));
            service.FindMethodInvocation(l, d.GroupId, Guid.Empty, mapping.TypeId, Folder.m_manager.m_id, did, -1, true);
            foreach (RedoLogEntry e in l)
            {
                //Update request are obsoletes and garbage collector couldn't delete all of them (Double Undelete -> Update)
                if (e.MethodIndex != 100)
                    service.DeleteMethodInvocationForPeer(tr, e.MessageId, did);
            }

            FileSystemManager.DeleteFromFS(d);

            SearchClientFactory.Intance.DestroyDocument(d.Id);
        }

        /// <summary>
        /// Restores a deleted document and every deleted folder between it and the group root, all
        /// in one activity. Acknowledgements for the document and each restored folder are reset,
        /// and their redo entries 100 and 101 under the FolderManager mapping are removed.
        /// </summary>
        internal void UndeleteDocument(Guid gid, Guid did, Guid cid, bool Refresh)
        {
            IGroup g;
            IPeer p;
            EntityMapping mapping = m_os.FindEntityMapping(typeof(FolderManager));

            AssertState();

            Assert.IsValid(g = m_gs.FindOrCreateGroup(gid));
            Assert.IsValid(p = m_ps.FindOrCreatePeer(cid));

            Document d = LoadDocumentById(did) as Document;
            // A missing or early document throws without a Test attached.
            if (d == null || d.IsEarly)
                throw new InvalidReplayContextException();

            DateTime t = DateTime.Now;
            lock (d)
            {
                IDbTransaction tr = DbManager.StartActivity();
                try
                {
                    m_os.Undelete(tr, typeof(Document), did);
                    d.IsDeleted = false;
                    d.ModifierId = cid;
                    m_os.Save(tr, d);

                    m_vss.RedoLogService.ResetMethodInvocationAckForObject(cid, this.m_os.FindEntityMapping(typeof(DocumentManager)).TypeId, this.m_id, did);

                    Folder parent = d.Folder as Folder;
                    List<Guid> ldid = new List<Guid>();
                    // Walks upward from the document's folder and stops before the root folder;
                    // ldid accumulates the ids visited so far, the path folders that the
                    // re-deletion below leaves alone.
                    while (parent != null && parent.Id != g.RootFolder.Id)
                    {
                        ldid.Add(parent.Id);
                        if (parent.IsDeleted)
                        {
                            parent.IsDeleted = false;
                            // Restoring a folder also resets HasFolders and HasFoldersDeleted on
                            // its parent to null.
                            m_os.Undelete(tr, typeof(Folder), parent.Id);

                            ((Folder)parent.Parent).HasFolders = null;
                            ((Folder)parent.Parent).HasFoldersDeleted = null;
                            m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty,
                                mapping.TypeId, Folder.m_manager.m_id, parent.Id, 100, true);
                            m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty,
                                mapping.TypeId, Folder.m_manager.m_id, parent.Id, 101, true);
                            m_vss.RedoLogService.ResetMethodInvocationAckForObject(cid, mapping.TypeId, Folder.m_manager.m_id, parent.Id);

                            // Restoring documents of the folder
                            List<IDocument> l = new List<IDocument>();
                            // Every document returned for the restored folder that is not deleted
                            // and is not the one being restored is deleted again. Example:
                            // restoring doc in A/B with A and B deleted brings back A, B and doc,
                            // but no other live content of A or B.
                            Folder.m_manager.GetDocuments(tr, l, parent.Id, true);
                            foreach (Document doc in l)
                            {
                                if (doc.Id != did && !doc.IsDeleted)
                                {
                                    m_os.Delete(tr, typeof(Document), doc.Id);
                                    doc.IsDeleted = true;
                                    doc.ModifierId = cid;

                                    m_os.Save(tr, doc);
                                    m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty,
                                        mapping.TypeId, Folder.m_manager.m_id, doc.Id, 100, true);
                                    m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty,
                                        mapping.TypeId, Folder.m_manager.m_id, doc.Id, 101, true);
                                }
                            }

                            //Indentify folder deleted into complete path
                            List<IFolder> lf = new List<IFolder>();
                            // Subfolders on the path (in ldid) and subfolders already deleted are
                            // left alone; every other subfolder of the restored folder is deleted.
                            Folder.m_manager.GetFolders(tr, lf, parent.Id);
                            foreach (Folder fold in lf)
                            {
                                if (!ldid.Contains(fold.Id) && !fold.IsDeleted)
                                {
                                    fold.IsDeleted = true;
                                    m_os.Delete(tr, typeof(Folder), fold.Id);
                                    m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty,
                                        mapping.TypeId, Folder.m_manager.m_id, fold.Id, 100, true);
                                    m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty,
                                        mapping.TypeId, Folder.m_manager.m_id, fold.Id, 101, true);
                                }
                            }
                        }
                        parent = parent.Parent as Folder;
                    }                       

                    DbManager.CompleteActivity(tr);
                }
                catch (Exception e)
                {
                    DbManager.AbortActivity(tr);
                    DocumentUndeletedInvoke(e, g, d, p);
                    throw;
                }
            }

            DocumentUndeletedInvoke(null, g, d, p);

            m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty,
                mapping.TypeId, Folder.m_manager.m_id, did, 100, true);
            m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty,
                mapping.TypeId, Folder.m_manager.m_id, did, 101, true);
        }
		/// <summary>
		/// An empty id gives null; otherwise the object service finds or creates the release.
		/// </summary>
		public IRelease FindOrCreateRelease(Guid id)
		{
			AssertState();
			if (id == Guid.Empty) return null;
			return (IRelease)m_os.FindOrCreate(null, 
                    typeof(Release), id);
        }

		/// <summary>
		/// Caches d under its own id, saves it and raises its change notification; the release
		/// overload does the same for a release.
		/// </summary>
		internal void CommitLocally(IDocument d)
		{
			Assert.Argument(d, "d");
			AssertState();
			m_os.AddObjectToCache(typeof(Document), ((ISEObject)d).Id, d);
			m_os.Save(d);
			((IFSChangable)d).OnFSChanged(FSChangedArgs.None);
		}

		internal void CommitLocally(IRelease r)
		{
			Assert.Argument(r, "r");
			AssertState();
			m_os.AddObjectToCache(typeof(Release), ((ISEObject)r).Id, r);
			m_os.Save(r);
			((IFSChangable)r).OnFSChanged(FSChangedArgs.None);
		}
		/// <summary>
		/// Lookups through the held services after AssertState.
		/// </summary>
		internal IGroup GetGroup(Guid gid)
		{
			Assert.Argument(gid, "gid");
			AssertState();
			return m_gs.LoadGroupById(gid);
		}
		internal IFolder GetFolder(Guid fid)
		{
			AssertState();
			return m_fs.LoadFolderById(fid);
		}
		internal IPeer GetPeer(Guid pid)
		{
			AssertState();
			return m_ps.LoadPeerById(pid);
		}

		/// <summary>
		/// Exact match on real_path among live documents, without the upper-casing FileExists uses;
		/// returns null when no row matches.
		/// </summary>
		public IDocument IsFileManaged(string filepath)
		{
			Assert.String(filepath, "invalid_path");
            AssertState();
            object o = DbManager.ExecuteScalar(null,
                "SELECT pk_document_id FROM t_document WHERE date_delete=@deleted and real_path=@path", new IDbDataParameter[]{
                    DbManager.GetDbParameter("@path", filepath),
                    DbManager.GetDbParameter("@deleted", TimeManager.MinInvalid)
            });

			if (o == null || o is DBNull)
			{
				return null;
			}
			else
			{
				return (IDocument)m_os.Load(null, typeof(Document), (Guid)o);
			}
		}

		#endregion
		#region -   Externalized Methods   -

		/// <summary>
		/// Stores received content for release cid and applies it to the document. A release that
		/// is already complete and already stored is a no-op, so duplicate deliveries are harmless.
		/// </summary>
		/// <summary>
		/// The content is already in the content folder (received from a peer).
		/// </summary>
		public void AddContent(Guid did, String dsig, Guid brid, Guid cid, string csig, int csize)
		{
			AddContent(did, dsig, brid, cid, csig, csize, null);
		}

		/// <summary>
		/// Under the document lock: stores the content, marks the release complete, records brid as
		/// delta base when it differs from the release's base, lets VersionManager apply the
		/// version with the document's previous signature (empty for an early document), then marks
		/// the document complete and takes its signature when VersionManager reports completion.
		/// Indexing follows outside the lock. The finally block raises change notifications and,
		/// unless the failure event was already raised, the content-added event.
		/// </summary>
		public void AddContent(Guid did, String dsig, Guid brid, Guid cid, string csig, int csize, Stream c)
		{
			Document d = null;
			bool change = false;
			AssertState();
	        Console.Out.WriteLine("\t\t\t\t > AddContent '{0}' for doc '{1}'", cid, did);
	        bool hasMergeExceptionOccurred = false;
            Release r = null;
			try
			{
				Assert.IsValid(d = (Document)FindOrCreateDocument(did));
				string oldSign = d.IsEarly ? String.Empty : d.Signature;
				lock (d)
				{
				    Assert.IsValid(r = FindOrCreateRelease(cid) as Release);
                    // Duplicate delivery: this early return still passes through the finally
                    // block, so listeners receive the content-added event and, for a non-early
                    // document, the release change notification.
                    if (r.IsComplete && DbManager.ExistsContent(null, cid))
                    {
                        Trace.WriteLine("~> Content already added: " +
                            cid + " / v" + r.Sequence + " / " + r.Comment);
                        var st = new StackTrace(); 
                        Trace.WriteLine("~> " + st);
                        return;
                    }
                    DbManager.AddContent(null, cid, csig, csize, c);

                    r.IsComplete = true;
                    // Example: content based on B for a release whose BaseReleaseId is A records B
                    // as BaseDeltaId; brid empty or equal to A leaves it untouched.
                    if (brid != Guid.Empty && brid != r.BaseReleaseId)
                        r.BaseDeltaId = brid;
					VersionManager.ApplyReceivedVersion(null, d, oldSign, r);
                    
					r.IsComplete = true;
					r.IsRead = false;
					m_os.Save(null, r);

					if (VersionManager.IsComplete(d, cid))
					{
						d.IsComplete = true;
						// The signature comes from the document's head release, which is not
						// necessarily release cid.
						d.Signature = d.Release.DocumentSignature;
                        if (r.AuthorId != Data.PeerId)
						    d.IsRead = false;
						m_os.Save(null, d);
						change = true;
					}
					else if (d.IsEarly || d.Release == null)
					{
						Trace.WriteLineIf(Data.DebugMode,
							"\t\t\t\t > Document '" + d.Id + "' " + (d.IsEarly ? "early" : "null"));
					}
					else
						Trace.WriteLineIf(Data.DebugMode,
							string.Format("\t\t\t\t > content {0} | Document release {1}", cid, d.Release.ReleaseContentId));
				}

				if (!r.IsDeleted && VersionManager.IsReleaseComplete(r))
				{
					SearchClientFactory.Intance.Index(r);
				}

				if (change)
				{
					SearchClientFactory.Intance.Index(d);
				}
			}
			catch (Exception e)
			{
	        Console.WriteLine("***********************************");
	        // Set before the failure event so the finally block does not follow it with a success
	        // event.
	        hasMergeExceptionOccurred = true;
				DocumentContentAddedInvoke(e, d);
				throw;
			}
			finally
			{
				if (d != null)
				{
		            Console.Out.WriteLine("\t\t\t\t > End of release save state in AddContent - " + hasMergeExceptionOccurred);
			        if (!d.IsEarly && d.Release != null && r != null)
						r.OnFSChanged(FSChangedArgs.None);
					if (change)
						d.OnFSChanged(FSChangedArgs.None);
					if (!hasMergeExceptionOccurred)
						DocumentContentAddedInvoke(null, d);
                    Console.Out.WriteLine("\t\t\t\t > End of release save on FS state in AddContent - " + hasMergeExceptionOccurred);
				}
			}
		}

		/// <summary>
		/// Handles a replayed announcement of v0 content from the sender in the thread message
		/// header. parameters holds 8 or 9 values: 0 document signature, 1 size as long, 2 folder
		/// id, 3 creator id, 4 name, 5 description, 7 piece size as int and an optional 8. Content
		/// already stored is acknowledged in the redo log and to the sender and nothing else
		/// happens. Otherwise an early document is first created from these values, then content id
		/// did is downloaded from the sender.
		/// </summary>
		internal void AddContentRemote(Guid mid, Guid gid, Guid did, params object[] parameters)
		{
            Guid sid = ThreadMessageHeader.GetHeader().From;
			AssertState();
			if (mid == Guid.Empty || gid == Guid.Empty || did == Guid.Empty || parameters == null || parameters.Length < 8 || parameters.Length > 9)
			{
				Debug.WriteLine(" !> Not able to replay this message > Should update");
				throw new Exception();
			}
			if (DbManager.ExistsContent(null, did))
			{
				Trace.WriteLineIf(Data.DebugMode, String.Format("\t\t > [{0}] > Content already received {1}\n", mid, did));
				m_vss.RedoLogService.AckMethodInvocation(mid);
				m_vss.AcknowledgeMethodInvocation(mid, gid, sid, Data.PeerId, TimeManager.Now);
				return;
			}

			var doc = FindOrCreateDocument(did);
			if (((ISEObject)doc).IsEarly)
			{
				Console.Out.WriteLine("(!)> Doc '{0}' ({1}) not found: \nGroup: {2}\nFolder: {3}\nSize: {4}/{5}\nBy: {6}",
					did, parameters[4], gid, parameters[2], parameters[1], parameters[7], parameters[3]);
				lock (doc)
				{
					// Checked again under the lock so two concurrent messages create the document
					// only once; the creation date is the Local value of the message header, and
					// the storage flags and content type default when position 8 is absent.
					if (((ISEObject)doc).IsEarly)
					{
						var p = new Dictionary<string, object>();
						p.Add("name", parameters[4]);
						p.Add("descr", parameters[5]);
						p.Add("dSize", parameters[1]);
						p.Add("dSign", parameters[0]);
						p.Add("cDate", ThreadMessageHeader.GetHeader().Local);
						p.Add("vStorage", parameters.Length < 9 ? DocCharact.Default : parameters[8]);
						CreateOrModifyDocument(gid, did, (Guid)parameters[2], (Guid)parameters[3], p);
					}
				}
			}

			Console.Out.WriteLine("(!)> Download V0: " + did + " of " + gid);
			DataContentType t = parameters.Length < 9 ? DataContentType.Archive : (DataContentType)parameters[8];
			WaitForContentCallback d = new WaitForContentCallback(mid, gid, did, (string)parameters[0], did, (string)parameters[0], (Guid)parameters[3], t);
			d.AskMsgAcknowledge(mid);
			d.ContentSize = (long)parameters[1];
			d.PieceSize = (int)parameters[7];
			m_vss.DownloadData(d, sid);
		}

		/// <summary>
		/// Named-parameter form: the document must already exist (otherwise
		/// InvalidReplayContextException), a deleted document returns without acknowledging, and
		/// the download always requests Archive content with dsig for both document and content.
		/// </summary>
		internal void AddContentRemote(Guid mid, Guid gid, Guid did, string dsig, Guid fid, Guid pid, string name, string description, string downloaderSign)
		{
            Guid sid = ThreadMessageHeader.GetHeader().From;
			AssertState();

			if (DbManager.ExistsContent(null, did))
			{
				Trace.WriteLineIf(Data.DebugMode, String.Format("\t\t > [{0}] > Content already received {1}\n", mid, did));
				m_vss.RedoLogService.AckMethodInvocation(mid);
				m_vss.AcknowledgeMethodInvocation(mid, gid, sid, Data.PeerId, TimeManager.Now);
				return;
			}
			IDocument doc = LoadDocumentById(did);
			if (doc == null)
				throw new InvalidReplayContextException();
			if (((ISEObject)doc).IsDeleted)
				return;

			DataContentType t = DataContentType.Archive;
			// The download of a content may fail
			// (if the client choked for instance, for purpose of deletion/destruction on upper context)
			WaitForContentCallback cb = new WaitForContentCallback(mid, gid, did, dsig, did, dsig, pid, t);
			cb.AskMsgAcknowledge(mid);

			
			m_vss.DownloadData(cb, sid);
		}

		/// <summary>
		/// Moves a document into folder pid. A document already in pid means the move was applied
		/// before, so it returns; a live document of the same name there throws NotUniqueException.
		/// The file is moved on disk first and failures there are only traced; the database then
		/// records the new folder and update times, and only a failure there raises the moved event
		/// with the exception.
		/// </summary>
		internal void MoveDocumentTo(Guid gid, Guid pid, Guid did, Guid acid)
		{
            AssertState();
			Document doc;
			IGroup g;
			Assert.IsValid(g = m_gs.FindOrCreateGroup(gid), "cannot_create_grp");
			Folder targetParent;
			Assert.IsValid(targetParent = (Folder)m_fs.FindOrCreateFolder(pid), "cannot_create_folder");
			Folder sourceParent;
			IPeer acting;
			Assert.IsValid(acting = m_ps.FindOrCreatePeer(acid), "cannot_create_peer");
			Assert.IsValid(doc = (Document)FindOrCreateDocument(did), "cannot_create_doc");

			lock (doc)
			{
				if (doc.FolderId == pid)
				{
					// If the source folder is the same as the target folder -> it must be accomplished yet (false replay)
					Assert.IsValid(targetParent = (Folder)m_fs.FindOrCreateFolder(pid));
					Trace.WriteLine(String.Format("-\n-\n-\n- Move of {0} to {1} already done !!\n-\n-\n-", doc.Name, targetParent.Name));
					return;
				}
				if (FileExists(doc.Name, pid))
					throw new NotUniqueException("file_already_exists");

				sourceParent = (Folder)doc.Folder;

				try
				{
					FileSystemManager.MoveDocumentTo(doc, targetParent);
				}
				catch (Exception e)
				{ Trace.WriteLine(String.Format("mvd: {0} \n {1} => {2}", e, doc.FullPath, targetParent.FullPath)); }

				//  If an exception is triggered, make a database atomic change
				try
				{
					// FullPath is reset only for documents inside the SE folder; a file still
					// found at FullPath after the save is traced.
					doc.FolderId = targetParent.Id;
					if (doc.IsInSEFolder())
						doc.FullPath = null;
					doc.DateUpdate = TimeManager.Now;
					targetParent.DateUpdate = TimeManager.Now;
					m_os.Save(doc);
					m_os.Save(targetParent);
				}
				catch (Exception e)
				{
					DocumentMovedToInvoke(e, g, sourceParent, targetParent, doc, acting);
					throw;
				}

				string fp = doc.FullPath;
				if (!String.IsNullOrEmpty(fp) && File.Exists(fp))
				{
					Trace.WriteLine(String.Format("Move a document existing on disk !!! ({0} on {1})", doc.Id, fp));
				}
			}

			DocumentMovedToInvoke(null, g, sourceParent, targetParent, doc, acting);

			//	Removing all others Invocations
			EntityMapping m = m_os.FindEntityMapping(typeof(FolderManager));
			// Redo entry 102 under the FolderManager mapping for this document is deleted after
			// the event.
			m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty, 
                m.TypeId, Folder.m_manager.m_id, did, 102, true);
		}

		/// <summary>
		/// Local check-out of release r by peer cid. A peer that already holds a check-out returns
		/// without events. When c is given, the release content is written to it. forced records
		/// that another peer already held a check-out, and only for the local peer is it stored as
		/// IsCheckOutForced. The event reports r even when a different release was recorded.
		/// </summary>
		internal void CheckOut(Stream c, Guid gid, Document d, Release r, Guid cid, string memo)
		{
			Assert.IsValid(d, "document");
			Assert.IsValid(r, "release");
			Assert.String(memo, "memo");
			AssertState();

			IPeer p;
			Assert.IsValid(p = m_ps.FindOrCreatePeer(cid));
			IGroup g;
			Assert.IsValid(g = m_gs.FindOrCreateGroup(gid));

			try
			{
				lock (d)
				{
                    bool forced = d.IsCheckedOut;
					if (d.IsCheckOutByPeer(cid))
						return;

					if (c != null)
						VersionManager.GetReleaseContent(c, d.Id, r.Id);

					Release rm = r;
					// If r is an unvalidated conflict release, the check-out is recorded against
					// the highest-sequence complete, non-deleted, unvalidated conflict release
					// instead. Example: r is v3 and history also holds conflict releases v4
					// (complete) and v5 (incomplete); rm becomes v4.
					if(r.IsInConflict && !r.IsValidated)
					{
						int rmSeq = r.Sequence;
						foreach (Release rforSeq in d.ReleaseHistory)
						{
							if (rforSeq.IsInConflict && !rforSeq.IsValidated && !rforSeq.IsDeleted)
							{
								if (rforSeq.Sequence > rmSeq && VersionManager.IsReleaseComplete(rforSeq))
								{
									rm = rforSeq;
									rmSeq = rforSeq.Sequence;
								}
							}
						}
					}

					BeginCheckout(null, d, p, rm, TimeManager.Now);

					if (forced && cid == Data.PeerId)
					{
						d.IsCheckOutForced = true;
						m_os.Save(d);
					}
				}
			}
			catch (Exception e)
			{
				DocumentCheckedOutInvoke(e, g, d, p, memo, r);
				throw;
			}
			DocumentCheckedOutInvoke(null, g, d, p, memo, r);

			//	Removing all others CheckOut requests
			m_vss.RedoLogService.DeleteMethodInvocations(typeof(DocumentManager), m_id, gid, 
				Guid.Empty, d.Id, 9, delegate(RedoLogEntry rle)
				{
					// Redo entries whose arguments cannot be decrypted are kept, since the catch
					// returns false.
					try
					{
						object[] args = rle.UnCryptArguments();
						return (Guid)args[2] == p.Id;
					}
					catch { return false; }
				});
		}

		/// <summary>
		/// Deletes the dictionary item MERGESTATE_&lt;id&gt;; DestroyDocument and UndoCheckOut pass
		/// a document id, the same key LoadMergeState reads.
		/// </summary>
		internal static void RemoveMergeState(IDbTransaction tr, Guid rid)
		{
			DbManager.DictionnaryService.DeleteItem(tr, string.Format("MERGESTATE_{0}", rid));
		}

		/// <summary>
		/// Keeps the t_check_out row and the in-memory d.CheckOuts list in step; tr may be null for
		/// a write outside an activity. Callers hold the document lock.
		/// </summary>
		internal static void BeginCheckout(IDbTransaction tr, Document d, IPeer p, IRelease r, DateTime dt)
		{
			DbManager.ExecuteNonQuery(tr, "INSERT INTO t_check_out(fk_peer_id, fk_release_id, fk_document_id, date_checkout) VALUES (@pid, @rid, @did, @dt)", new IDbDataParameter[]{
				DbManager.GetDbParameter("@pid", ((ISEObject)p).Id),
				DbManager.GetDbParameter("@rid", ((ISEObject)r).Id),
				DbManager.GetDbParameter("@did", d.Id),
				DbManager.GetDbParameter("@dt", dt)
			});
			d.CheckOuts.Add(new CheckOut(p, r, dt));
		}
		/// <summary>
		/// Removes every check-out of peer p on d, in the table and in memory.
		/// </summary>
		internal static void EndCheckout(IDbTransaction tr, Document d, IPeer p)
		{
			DbManager.ExecuteNonQuery(tr, "DELETE FROM t_check_out WHERE fk_document_id=@did and fk_peer_id=@pid", new IDbDataParameter[]{
				DbManager.GetDbParameter("@did", d.Id),
				DbManager.GetDbParameter("@pid", ((ISEObject)p).Id)
			});
			d.CheckOuts.RemoveAll(delegate(CheckOut co) { return ((ISEObject)co.Peer).Id == ((ISEObject)p).Id; });
		}
		/// <summary>
		/// Applies a check-out replayed from another peer. The document must be known and not early
		/// and the release must exist. The local peer's own check-outs coming back this way are
		/// applied only while a restoration is in progress for it.
		/// </summary>
		internal void CheckOutRemote(Guid gid, Guid did, Guid cid, Guid rid, int rseq, DateTime t, string memo)
		{
			Assert.String(memo, "memo");
			AssertState();

            Document d = FindOrCreateDocument(did) as Document;

			IPeer p;
			Assert.IsValid(p = m_ps.FindOrCreatePeer(cid));
			IGroup g;
			Assert.IsValid(g = m_gs.FindOrCreateGroup(gid));
			IRelease r = FindRelease(rid);
			if (d == null || d.IsEarly || r == null)
				throw new InvalidReplayContextException();

            // Avoid checkOut records comming from redolog or restoration process for this peer
            if (cid == Data.PeerId)
            {
                IRestaurationEntry rce = RestaurationManager.Get().GetCurrentRestaurationForPeer(Data.PeerId);
                //if rce exist then we are doing a restoration
                if (rce == null)
                {
                    return; //not from restoration -> from redolog
                }
            } 

			lock (d)
			{
				if (d.IsCheckOutByPeer(((ISEObject)p).Id))
				{
					Trace.WriteLine(String.Format("(!)> Document ({0} - v{2} - '{1}') already checked out by {3}", ((ISEObject)d).Id, d.Name, d.Version, ((ISEObject)p).Id));
					return;
				}

                d.ForceHistoryLoading();
                // A check-out is stale when this peer already authored a release based on rid or
                // any release newer than r; e.g. a check-out of v2 by P is ignored once history
                // holds P's v3.
                foreach (Release item in d.ReleaseHistory)
                {
                    if ((item.BaseReleaseId == rid && item.AuthorId == cid)
                        || (item.AuthorId == cid && item.Sequence > r.Sequence))
                        return;
                }
				
				Console.WriteLine(String.Format("-- Checkout ({0} - v{1}) by {2}", ((ISEObject)d).Id, d.Version, ((ISEObject)p).Id));
				BeginCheckout(null, d, p, r, t);
			}
			// No event for the local peer's own check-out restored here; the change notification
			// and redo cleanup run in both cases.
			if (cid != Data.PeerId)
				DocumentCheckedOutInvoke(null, g, d, p, memo, d.Release);
			((IFSChangable)d).OnFSChanged(FSChangedArgs.None);

			//	Removing all others CheckOut requests
			m_vss.RedoLogService.DeleteMethodInvocations(typeof(DocumentManager), m_id, gid,
				Guid.Empty, d.Id, 9, delegate(RedoLogEntry rle)
				{
					try
					{
						object[] args = rle.UnCryptArguments();
						return (Guid)args[2] == p.Id;
					}
					catch { return false; }
				});
		}

		internal static List<IRelease> LoadMergeState(IDocument d)
		{
			List<IRelease> l = new List<IRelease>();
			string nd = string.Format("MERGESTATE_{0}", ((ISEObject)d).Id);

			IDbTransaction tr = DbManager.StartActivity();
            try
            {
                if (DbManager.DictionnaryService.ItemExists(tr, nd))
                {
                    IDictionnaryItem di = DbManager.DictionnaryService.GetItem(tr, nd);
                    Guid[] s = (Guid[])di.ItemData;
                    foreach (Guid rid in s)
                    {
                        IRelease r = Release.m_manager.FindRelease(rid);
                        if (r != null && !l.Contains(r))
                            l.Add(r);
                    }
                }

                RemoveMergeState(tr, ((ISEObject)d).Id);
                DbManager.CompleteActivity(tr);
            }
            catch (Exception)
            {
                DbManager.AbortActivity(tr);
                throw;
            }
			return (l);
		}

		/// <summary>
		/// Local check-in of content c by peer cid against the release it checked out. Throws
		/// unless a checked-out release exists, the document is checked out, and cid holds a
		/// check-out. The new release is created, flagged IsLocal, checked for conflicts and made
		/// the document head in one activity. Indexing, the checked-in event and redo cleanup
		/// happen after the lock, and their failures are only traced.
		/// </summary>
		internal IRelease CheckIn(Guid gid, Document d, string dsig, Guid cid, Stream c, string comment, bool fromDisk)
		{
			Assert.IsValid(d, "document");
			Assert.ReadStream(c);
            Assert.String(comment, "comment");
			AssertState();

			Release r = null;
			bool warn = false;
			List<IRelease> warnList = null;
			Guid prevRid = Guid.Empty;

			IPeer p;
			Assert.IsValid(p = m_ps.FindOrCreatePeer(cid));
			
			lock (d)
            {
                d.ForceHistoryLoading();
                IRelease rco = d.GetReleaseICheckedOut();
                if (rco == null)
                    throw new NotCheckedOutException(p, d);

                if (!d.IsCheckedOut)
                    throw new NotCheckedOutException(p, d);

                if (!d.IsCheckOutByPeer(cid))
                    throw new WrongPeerException();

                // Création d'une transaction
                IDbTransaction tr = DbManager.StartActivity();
                try
                {
                    // Création d'une nouvelle release pour le document
                    Guid rid = Guid.NewGuid();
                    Guid prid = ((ISEObject)rco).Id;
                    Release rp = FindRelease(prid) as Release;
                    if (rp == null)
                        throw new InvalidStateException();

                    int crc;
                    Guid backwardId;
                    // CreateNewRelease returns crc, which is stored as the release Size, and
                    // backwardId, which is kept only when the document has UpdatesListCompleted.
                    VersionManager.CreateNewRelease(tr, p, d, dsig, rp, rid, comment, c, out crc, out backwardId);
                    // Example: checking in against v4 produces v5; CreateOrModifyRelease traces an
                    // incoherence if the stored base disagrees with that sequence.
                    int release_seq = rp.Sequence + 1;
                    r = CreateOrModifyRelease(tr, rid, d, c.Length, rp.Id, p.Id,
                        release_seq, TimeManager.Now, dsig, StringUtilities.Genuine(comment), true);
                    r.Size = crc;
                    r.Characteristics |= RelCharact.IsLocal;
                    if ((d.Characteristics & DocCharact.UpdatesListCompleted) == DocCharact.UpdatesListCompleted)
                        r.BackwardDeltaId = backwardId;
                    
                    d.AddRelease(r);
                    
                    warnList = new List<IRelease>();
                    warn = CheckAndMarkConflict(tr, warnList, d, r);

                    d.Size = c.Length;
					d.Signature = dsig;
					d.Description = comment;
					d.DateUpdate = TimeManager.Now;

                    //  Remove check-out flag for the document
                    if (d.IsCheckOutByPeer(Data.PeerId))
                    {
                        // Only the local peer's check-out is ended here, and only when it holds
                        // one.
                        EndCheckout(tr, d, m_ps.Local);
                    }
                    d.IsCheckOutForced = false;
                    // prevRid keeps the former head for the checked-in event.
                    prevRid = d.ReleaseId;
                    d.ReleaseId = r.Id;
                    d.ModifierId = cid;
                    d.Version = r.Sequence;
                    d.IsRead = true;
                    //set quarantine flag if come from disk
                    if (fromDisk)
                        r.IsQuarantine = true;

                    d.IsComplete = true;

                    m_os.Save(tr, r);
                    m_os.Save(tr, d);

                    DbManager.CompleteActivity(tr);
                }
                catch (Exception e)
                {
                    DbManager.AbortActivity(tr);
                    DocumentCheckedInInvoke(e, d, p, r, comment, prevRid);
                    throw;
                }
            }

            try
            {
                SearchClientFactory.Intance.Index(r);
                SearchClientFactory.Intance.Index(d);
            }
            catch (Exception ex)
            {
				Trace.WriteLine("!> IdxEx: " + ex);
            }

            //	Envoi du changement aux clients
            try
            {
			    // The checked-in event is dispatched through BeginInvoke so this method does not
			    // wait for its handlers, whereas the conflicts event is raised synchronously.
			    new MethodInvoker(new MethodInvoker(
				    delegate()
				    {
					    DocumentCheckedInInvoke(null, d, p, r, comment, prevRid);
				    })).BeginInvoke(null, null);// allow UI to switch to newcomming doc
				if (warn)
					DocumentConflictsFoundInvoke(null, d, r, warnList);
                m_vss.RedoLogService.DeleteMethodInvocations(typeof(DocumentManager), m_id, gid,
                    Guid.Empty, d.Id, 4, delegate(RedoLogEntry rle)
                    {
                        try
                        {
                            object[] args = rle.UnCryptArguments();
                            return (Guid)args[2] == p.Id;
                        }
                        catch { return false; }
                    });
            }
            catch (Exception ex)
            {
                Trace.WriteLine("!> ChkIn Ex: " + ex);
            }
            return r;
        }

		/// <summary>
		/// Overload that passes fromDisk true, so the new release is marked quarantined.
		/// </summary>
		internal IRelease CheckIn(Guid gid, Document d, string dsig, Guid cid, Stream c, string comment)
		{
			return CheckIn(gid, d, dsig, cid, c, comment, true);
		}
		/// <summary>
		/// Replays a check-in from another peer. parameters holds 11 or 12 values in the order
		/// AskForSynchronizationFor builds: 0 document signature, 1 document size, 2 base release
		/// id, 3 release signature, 4 content size, 5 sequence, 6 author id, 7 date, 8 comment, 10
		/// piece size, optional 11 content type. Release metadata is applied once, under the
		/// document lock and in one activity; afterwards, if the release is neither deleted nor
		/// complete, its content is downloaded from the sender.
		/// </summary>
		internal void CheckInRemote(Guid mid, Guid gid, Guid did, Guid rid, params object[] parameters)
		{
            Guid sid = ThreadMessageHeader.GetHeader().From;
			AssertState();

			if (mid == Guid.Empty || gid == Guid.Empty || did == Guid.Empty || rid == Guid.Empty || parameters == null
				|| parameters.Length < 11 || parameters.Length > 12)
			{
				Debug.WriteLine(" !> Not able to replay this message > Should update");
				throw new Exception();
			}
			Guid prevRelease = Guid.Empty;
			Release r = FindRelease(rid) as Release;
			if (r == null || r.IsEarly)
			{
				bool chg = false, warn = false;
				List<IRelease> warnList = null;
				IPeer p = m_ps.FindOrCreatePeer((Guid)parameters[6]);
				Document d = FindOrCreateDocument(did) as Document;
				bool forcedCheckInAccepted = false;
				lock (d)
				{
					//Replay the same messages to each new peer (important in order to have forced the WC CheckIn)
					if (!d.IsEarly)
					{
						d.ForceHistoryLoading();
                        // Whether the author holds a check-out is read before the release is
                        // added; that check-out is ended in the activity below.
                        forcedCheckInAccepted = d.IsCheckOutByPeer(((ISEObject)p).Id);
					}
					// Checked again under the lock: when a concurrent call already filled in the
					// release this call returns, skipping the download step as well.
					r = FindRelease(rid) as Release;
					if (r != null && !r.IsEarly)
						return;
                    
                    IDbTransaction tr  = DbManager.StartActivity();
                    try
                    {
                        // The base release is found or created, and CreateOrModifyRelease keeps
                        // the new release early while that base is missing or early.
                        Release base_rel = m_os.FindOrCreate(tr, typeof(Release), (Guid)parameters[2]) as Release;
                        // Completeness already recorded on the release is passed through, so a
                        // replay does not mark a complete release incomplete.
                        Assert.IsValid(r = CreateOrModifyRelease(tr, rid, d, (long)parameters[1], base_rel.Id, ((ISEObject)p).Id,
                            (int)parameters[5], (DateTime)parameters[7], (string)parameters[0], (string)parameters[8], ((r != null && r.IsComplete))));
                        
                        if (r.Sequence != (int)parameters[5] 
                            && r.Sequence != -1)
                        {
                            Trace.WriteLine(String.Format("###################\nnuméro de séquence invalide({0}, attendu {1}) lors de la création de la release\n################", r.Sequence, (int)parameters[5]));
                        }

                        d.AddRelease(r);

                        // If a base release is present add conflict informations
                        if (!r.IsEarly)
                        {
                            // A new child of the base supersedes it as a conflict head, so the
                            // base's unvalidated conflict marker is cleared before conflicts are
                            // recomputed.
                            if (base_rel.IsInConflict && !base_rel.IsValidated)
                            {
                                base_rel.IsInConflict = false;
                                m_os.Save(tr, base_rel);
						        Trace.WriteLineIf(Data.DebugMode, String.Format(" Remove complete conflict to release '{0}'([{1}] / v{2})", base_rel.Comment, base_rel.Id, base_rel.Sequence));
                            }
                            warnList = new List<IRelease>();
                            warn = CheckAndMarkConflict(tr, warnList, d, r);
                        }

						Trace.WriteLineIf(Data.DebugMode, String.Format("- Doc Av CheckIn -  Release: {0} (v{1}):  Checkout? {2}(Forced? {3})",
							d.ReleaseId, d.Version, d.IsCheckOutByPeer(p.Id), d.IsCheckOutForced));
						Trace.WriteLineIf(Data.DebugMode, String.Format("- CheckIn with -  Release: {0} (v{1}):  Checkout by {2}",
							base_rel.Id, (int)parameters[5], ((ISEObject)p).Id));
						if (forcedCheckInAccepted)
						{
							EndCheckout(tr, d, p);
							chg = true;
						}
						// The head moves when the document was at the base of this release or the
						// incoming sequence is higher. Example: head B at v3 and an incoming v4
						// based on B moves the head; an incoming v3 based on v2 leaves the head at
						// B and the conflict check above flags the fork.
						if (d.ReleaseId == base_rel.Id || (int)parameters[5] > d.Version)
						{
							d.ReleaseId = r.Id;
							d.ModifierId = ((ISEObject)p).Id;
							d.Version = r.Sequence == -1 ? (int)parameters[5] : r.Sequence; // old replay
							d.IsComplete = false;
							d.Size = (long)parameters[1];
							d.Description = (string)parameters[8];
							d.DateUpdate = (DateTime)parameters[7];
							chg = true;
						}

						// When the head stays but a conflict was found, a read document is marked
						// unread.
						if (chg)
							m_os.Save(tr, d);
						else if (warn && d.IsRead)
						{
							d.IsRead = false;
							m_os.Save(tr, d);
						}
						
						DbManager.CompleteActivity(tr);
                    }
                    catch (Exception e)
                    {
                        DbManager.AbortActivity(tr);
                        DocumentCheckedInInvoke(e, d, p, r, (string)parameters[8], prevRelease);
                        throw;
                    }
				}

				if (chg)
					((IFSChangable)d).OnFSChanged(FSChangedArgs.None);
				if (warn)
					DocumentConflictsFoundInvoke(null, d, r, warnList);
				// Early documents, still waiting for creation data, do not raise the checked-in
				// event.
				if (!d.IsEarly)
					DocumentCheckedInInvoke(null, d, p, r, (string)parameters[8], prevRelease);

				Trace.WriteLineIf(Data.DebugMode, String.Format("Doc After CheckIn -  Release: {0} (v{1}):  Checkout? {2}(Forced? {3})",
					d.ReleaseId, d.Version, d.IsCheckOutByPeer(p.Id), d.IsCheckOutForced));

				//	Removing all others CheckIn requests
				m_vss.RedoLogService.DeleteMethodInvocations(typeof(DocumentManager), m_id, gid,
					Guid.Empty, d.Id, 4, delegate(RedoLogEntry rle)
					{
						try
						{
							object[] args = rle.UnCryptArguments();
							return (Guid)args[2] == p.Id;
						}
						catch { return false; }
					});
			}

			// Also reached when the release was already known and not early; a deleted release
			// stops here and an incomplete one triggers the download.
			if (r != null)
			{
				if (r.IsDeleted)
				{
					return;
				}
				if (!r.IsComplete)
				{
					//  download required
					Document d = null;

                    if (d == null)
                        d = FindOrCreateDocument(did) as Document;
					var t = parameters.Length < 12 ? DataContentType.Archive : (DataContentType)parameters[11];

					// While VersionManager cannot download this content yet,
					// InvalidReplayContextException carries a Test that rechecks
					// CanDownloadContent.
					if (!VersionManager.CanDownloadContent(d, r))
                    {
                        Console.Out.WriteLine("(!)> Wait for Download V" + r.Sequence + ": " + r.Id + " of " + did);
                        throw new InvalidReplayContextException("Error.ParentReleaseMissing", new Test(() => { return VersionManager.CanDownloadContent(d, r); }));
                    }

                    Console.Out.WriteLine("(!)> Download V" + r.Sequence + ": " + r.Id + " of " + did);
					WaitForContentCallback cb = new WaitForContentCallback(mid, gid, did, (string)parameters[0],
						rid, (string)parameters[3],
						(Guid)parameters[6], t);
					cb.AskMsgAcknowledge(mid);
					FillCallback(cb, d, r, (long)parameters[4], (int)parameters[10]);
					m_vss.DownloadData(cb, sid);
				}
			}
		}

		/// <summary>
		/// Copies content size and piece size into the download callback; exceptions are traced.
		/// </summary>
		static void FillCallback(WaitForContentCallback cb, Document d, Release r, long cSize, int pSize)
		{
			try
			{
                if (d == null || (d.GroupId != cb.GroupId && !d.IsEarly))
                {
                    cb.ContentSize = cSize;
                    cb.PieceSize = pSize;
                    return;
                }

                cb.ContentSize = cSize;
                cb.PieceSize = pSize;

            }
            catch (Exception e)
            {
                Trace.WriteLine("!> get_ti:" + e);
            }
		}

		/// <summary>
		/// Named-parameter variant of the replayed check-in with the same metadata handling, except
		/// that the release creation time is TimeManager.Now and a null document throws. The
		/// download at the end is requested on every call, without checking whether the release is
		/// complete or deleted.
		/// </summary>
		internal void CheckInRemote(Guid mid, Guid gid, Guid did, string dsig, long dSize, Guid brid, Guid rid,
			Guid cid, string rsig, int rseq, DateTime t, string comment, string downloaderSign)
		{
            Guid sid = ThreadMessageHeader.GetHeader().From;
			AssertState();

			Guid prevRelease = Guid.Empty;
			Release r = FindRelease(rid) as Release;
			if (r == null || r.IsEarly)
			{
				bool chg = false, warn = false;
				List<IRelease> warnList = null;
				IPeer p = m_ps.FindOrCreatePeer(cid);
				Document d = FindOrCreateDocument(did) as Document;
				if (d == null)
					throw new InvalidReplayContextException();

				bool forced = false;
				lock (d)
				{
					if (!d.IsEarly)
					{
						d.ForceHistoryLoading();
						forced = d.IsCheckOutByPeer(((ISEObject)p).Id);
					}

                    IDbTransaction tr = DbManager.StartActivity();
                    try
                    {
                        Release br = m_os.FindOrCreate(tr, typeof(Release), brid) as Release;
                        // incomplete for now, mark release complete at the TryComplete operation
                        Assert.IsValid(r = CreateOrModifyRelease(tr, rid, d, dSize, brid, cid, rseq, TimeManager.Now, 
                            dsig, comment, (r != null && r.IsComplete)));
                        
                        if (r.Sequence != rseq && r.Sequence != -1)
                        {
                            Trace.WriteLine(String.Format("###################\nnuméro de séquence invalide({0}, attendu {1}) lors de la création de la release\n################", r.Sequence, rseq));
                        }
                        
                        d.AddRelease(r);
                        
                        // add incomplete conflict state
                        if (!r.IsEarly && br != null)
                        {
                            if (br.IsInConflict && !br.IsValidated)
                            {
                                br.IsInConflict = false;
                                m_os.Save(tr, br);
                                Trace.WriteLineIf(Data.DebugMode, String.Format(" Remove complete conflict to release '{0}'([{1}] / v{2})", br.Comment, br.Id, br.Sequence));
                            }
                            warnList = new List<IRelease>();
                            warn = CheckAndMarkConflict(tr, warnList, d, r);
                        }

						Trace.WriteLineIf(Data.DebugMode, String.Format("- Doc Av CheckIn -  Release: {0} (v{1}):  Checkout? {2}(Forced? {3})",
							d.ReleaseId, d.Version, d.IsCheckOutByPeer(cid), d.IsCheckOutForced));
						Trace.WriteLineIf(Data.DebugMode, String.Format("- CheckIn with -  Release: {0} (v{1}):  Checkout by {2}",
							brid, rseq, cid));
						if (forced)
						{
							EndCheckout(tr, d, p);
							chg = true;
						}
						if (d.ReleaseId == brid || rseq > d.Version)
						{
							d.ReleaseId = r.Id;
							d.ModifierId = cid;
							d.Version = r.Sequence == -1 ? rseq : r.Sequence;
							d.IsComplete = false;
							d.Size = dSize;
							d.Description = comment;
							d.DateUpdate = t;
							chg = true;
						}

						if (chg)
							m_os.Save(tr, d);
						
						DbManager.CompleteActivity(tr);
                    }
                    catch (Exception e)
                    {
                        DbManager.AbortActivity(tr);
                        DocumentCheckedInInvoke(e, d, p, r, comment, prevRelease);
                        throw;
                    }
				}

				if (chg)
					((IFSChangable)d).OnFSChanged(FSChangedArgs.None);
				if (warn)
					DocumentConflictsFoundInvoke(null, d, r, warnList);
				DocumentCheckedInInvoke(null, d, p, r, comment, prevRelease);

				Trace.WriteLineIf(Data.DebugMode, String.Format("Doc After CheckIn -  Release: {0} (v{1}):  Checkout? {2}(Forced? {3})",
					d.ReleaseId, d.Version, d.IsCheckOutByPeer(cid), d.IsCheckOutForced));

				//	Removing all others CheckIn requests
				m_vss.RedoLogService.DeleteMethodInvocations(typeof(DocumentManager), m_id, gid,
					Guid.Empty, d.Id, 4, delegate(RedoLogEntry rle)
					{
						try
						{
							object[] args = rle.UnCryptArguments();
							return (Guid)args[2] == p.Id;
						}
						catch { return false; }
					});
			}

			//	download required
			WaitForContentCallback cb = new WaitForContentCallback(mid, gid, did, dsig, rid, rsig, cid, DataContentType.Archive);
			cb.AskMsgAcknowledge(mid);
			m_vss.DownloadData(cb, sid);
		}

		
		/// <summary>
		/// Cancels peer pid's check-out of a document; a peer without a check-out is traced and
		/// ignored. For the local peer the forced flag is cleared, the file is removed from disk
		/// and the merge state dropped; a document outside the SE folder whose file still exists
		/// after that is made writable and rewritten from its latest release.
		/// </summary>
		internal void UndoCheckOut(Guid gid, Guid did, Guid pid)
		{
			AssertState();

			IGroup g;
			Assert.IsValid(g = m_gs.FindOrCreateGroup(gid));
			IPeer p;
			Assert.IsValid(p = m_ps.FindOrCreatePeer(pid));
			Document d;
			Assert.IsValid(d = FindOrCreateDocument(did) as Document);

            try
            {
                lock (d)
                {
                    if (!d.IsCheckOutByPeer(pid))
                    {
                        Trace.WriteLineIf(Data.DebugMode, String.Format("Illegal undoCheckout of {0} by {1}", did, pid));
                        return;
                    }
						
                    Debug.WriteLineIf(Data.DebugMode, String.Format(" -- UndoCheckout of {0} by {1} (forced? {2})", did, pid, d.IsCheckOutForced));

                    EndCheckout(null, d, p);
					if (((ISEObject)p).Id == Data.PeerId) // undo on local peer
					{
						if (d.IsCheckOutForced)
						{
							d.IsCheckOutForced = false;
							m_os.Save(d);
						}

						FileSystemManager.DeleteFromFS(d);
						RemoveMergeState(null, d.Id);

						// IsCheckOutForced was cleared just above, so only the SE folder test
						// decides here.
						if (!d.IsInSEFolder() && !d.IsCheckOutForced)
						{
							string filepath = d.FullPath;
							if (!string.IsNullOrEmpty(filepath) && File.Exists(filepath))
							{
								if (FileHelper.IsReadOnly(filepath))
									FileHelper.SetReadWrite(filepath);

								FileSystemManager.SaveLatestReleaseOnFS(d, true);
							}
						}
					}
				}
                DocumentCheckOutCancelledInvoke(null, g, d, p);
            }
            catch (Exception e)
            {
                DocumentCheckOutCancelledInvoke(e, g, d, p);
                throw;
            }

			//	Removing all others UndoCheckOut request
			m_vss.RedoLogService.DeleteMethodInvocations(typeof(DocumentManager), m_id, gid,
				Guid.Empty, d.Id, 4, delegate(RedoLogEntry rle)
				{
					try
					{
						object[] args = rle.UnCryptArguments();
						return (Guid)args[2] == p.Id;
					}
					catch { return false; }
				});
			if(!d.IsEarly)
				((IFSChangable)d).OnFSChanged(FSChangedArgs.None);
			else
				Console.Out.WriteLine("Early in Undo ChkOut !!!!");
		}

		internal string GetRealPath(string url)
		{
			if (url != null && url.StartsWith("se://"))
				return url.Replace("se://", m_folders_path);
			return url;
		}

		#endregion
		#region -   Interns Methods   -

		/// <summary>
		/// Only InvalidDataException from VersionManager is traced and swallowed; other exceptions
		/// reach the caller.
		/// </summary>
		internal static void CheckDocumentStorage(Document d, int level)
		{
			try
			{
				VersionManager.CheckDocumentStorage(d);
			}
			catch (InvalidDataException e)
			{
				Trace.WriteLine("!> ChkDS: " + e);
			}
		}

		/// <summary>
		/// Finds or creates release rid, overwrites its metadata and saves it inside tr. A release
		/// is v0 (sequence 0) only when it has no base and its id equals the document id; any other
		/// release takes seq and stays early while its base is missing or early. Once it is not
		/// early, its early children are promoted by updateEarlyRelease and, if any were, conflict
		/// markers are recomputed.
		/// </summary>
		private Release CreateOrModifyRelease(IDbTransaction tr, Guid rid, Document d, long docSize, Guid bid, Guid cid, int seq,
			DateTime dt, string sig, string comment, bool isComplete)
		{
			Release r;
			Release prev_release = null;  //Useful when replaying a document
			AssertState();
			r = (Release)m_os.FindOrCreate(tr, typeof(Release), rid);
			r.IsEarly = false;
			r.DocumentId = d.Id;
			r.DocumentSize = docSize;
			r.AuthorId = cid;
			r.BaseReleaseId = bid;
            // A trailing backspace character marks quarantine: 'notes\b' is stored as comment
            // 'notes' with IsQuarantine set; AskForSynchronizationFor appends the same character
            // when re-logging a quarantined release.
            if (comment.EndsWith("\b"))
            {
                r.IsQuarantine = true;
                r.Comment = comment.TrimEnd('\b');
            }
            else
                r.Comment = comment;
			r.DateCreate = dt;
			r.DocumentSignature = sig;
            // Completion only moves forward: true sets it, false leaves an existing completion in
            // place and just traces the attempt.
            if (isComplete)
				r.IsComplete = isComplete;
			else
			{
                if (r.IsComplete)
                {
                    Trace.WriteLine(" !> Try to cancel completion for release: " + rid);
                }
			}

			if (bid == Guid.Empty
                && rid == d.Id)  // v0
				r.Sequence = 0;
			else
			{
				r.Sequence = seq;   // sequence normally given on entry (lock or replay)
				prev_release = m_os.Load(tr, typeof(Release), bid) as Release;
				if (prev_release == null || prev_release.IsEarly)
					r.IsEarly = true;
			}

			// Example: a base at v2 with seq 4 given traces an incoherence, but seq 4 is still
			// stored.
			if (!r.IsEarly && bid != Guid.Empty && (prev_release != null && prev_release.Sequence + 1 != seq))
			{
				Trace.WriteLine(String.Format("Release sequence incoherent: base seq {0}(+1) | given seq {1}",
					prev_release.Sequence, seq));
			}

			m_os.Save(tr, r);

            Console.Out.WriteLine("\n ++ > Create release {0} (v{1} | early={2} | base={3})\n", r.Id, r.Sequence, r.IsEarly, prev_release != null ? prev_release.Id + "(" + prev_release.IsEarly + ")" : "null");

			if (!r.IsEarly)
			{
				//	Enleve le statut early aux releases dépendantes de la release courrante
				if (updateEarlyRelease(tr, r, d))
				{
					//	Mise à jour des marques de conflit
					List<IRelease> l = new List<IRelease>();
					this.CheckAndMarkConflict(tr, l, d, r);
				}
			}
			
            Console.Out.WriteLine(" ++ > Done");
			return r;
		}

		/// <summary>
		/// Promotes early children of r recursively: each early child found by FindChildren gets
		/// sequence r.Sequence + 1 and loses its early flag, then its own children are processed.
		/// Example: r is v3, its early child becomes v4 and that child's early child v5. Returns
		/// true when at least one direct child was promoted; non-early children and their subtrees
		/// are skipped.
		/// </summary>
		private bool updateEarlyRelease(IDbTransaction tr, IRelease r, Document d)
		{
			string log = String.Format("\t  ** > Update child of release {0} (seg={1} | early={2}) [",
				((ISEObject)r).Id, r.Sequence, ((ISEObject)r).IsEarly);
			bool ret = false;
			ArrayList l = new ArrayList();
			if(FindChildren(l, tr, r, Guid.Empty, d))
			{
				foreach(Release rel in l)
				{
					if (!((ISEObject)rel).IsEarly)
						continue;
					rel.Sequence = r.Sequence + 1;
					rel.IsEarly = false;
					m_os.Save(tr, rel);
					log += ((ISEObject)rel).Id + ",";
					ret = true;
					updateEarlyRelease(tr, rel, d);
				}
			}
			if (ret)
				Trace.WriteLine(log + "]");
			return ret;
		}

		/// <summary>
		/// Validates the releases in order; the first failure stops the rest.
		/// </summary>
		internal void Validate(Guid gid, Guid did, Guid[] rids, Guid cid)
		{
			foreach (Guid rid in rids)
			{
				Validate(gid, did, rid, cid);
			}
		}

		/// <summary>
		/// Marks release rid as the validated answer to a conflict. A missing or early document or
		/// release throws InvalidReplayContextException with a Test that waits for both to be
		/// non-early. An already validated release returns at once without notifications. The
		/// release is flagged in conflict and validated, each ancestor that is an unvalidated
		/// conflict release is cleared and validated too, and every touched release plus the
		/// document gets a change notification.
		/// </summary>
		internal void Validate(Guid gid, Guid did, Guid rid, Guid cid)
		{
            AssertState();

            Document d = LoadDocumentById(did) as Document;
            Release r = FindRelease(rid) as Release;
            if (d == null || d.IsEarly || r == null || r.IsEarly)
            {
                Console.Out.WriteLine(" Wait for Validate release '{0}'([{1}] / {2}) of document {3} ({4})",
                    r == null ? "null" : r.Comment,
                    rid,
                    r == null ? "-" : (r.IsEarly ? "Early" : "Not early"),
                    did,
                    d == null ? "null" : (d.IsEarly ? "Early" : "Not early"));
                
                Test t = null;
                if (d != null && r != null)
                    t = new Test(() => !d.IsEarly && !r.IsEarly);
                throw new InvalidReplayContextException("Error.ValidatedReleaseNotFound", t);
            }
			
            Console.Out.WriteLine(" Start of Validate release '{0}'([{1}] / v{2})", r.Comment, r.Id, r.Sequence);

			try
			{
				List<IRelease> l = new List<IRelease>();
				lock (d)
				{
                    if (r.IsValidated)
                        return;
                    
                    if (!r.IsInConflict)
                    {
						Trace.WriteLineIf(Data.DebugMode, String.Format(" Force conflict to release '{0}'([{1}] / v{2}, based on '{3}')",
							r.Comment, r.Id, r.Sequence, r.BaseReleaseId));
                        r.IsInConflict = true;
                    }

					r.IsValidated = true;
					r.ModifierId = cid;
					m_os.Save(null, r);
					l.Add(r);

					while (r.BaseReleaseId != Guid.Empty)
					{
						r = FindRelease(r.BaseReleaseId) as Release;
						if (r != null && r.IsInConflict && !r.IsValidated)
						{
							r.IsInConflict = false;
							r.IsValidated = true;
							m_os.Save(null, r);
							Trace.WriteLineIf(Data.DebugMode, String.Format(" Remove conflict from release '{0}'([{1}] / v{2})", r.Comment, r.Id, r.Sequence));
							l.Add(r);
						}
					}

					//  If the document is still marked in conflict, check all complete-known releases
					//  if there are two heads, do nothing
					//  if there's only one head, remove Document conflict marker.
					//	Conflict head: release has conflict marker and no Validated children 
					int headCount = 0;
					// Heads are releases still in conflict and not validated. With exactly one
					// left, the document head loses its conflict marker if one of its ancestors is
					// a validated conflict release; e.g. after validating v4, a document head v5
					// that descends from v4 is cleared.
					if (d.IsInConflict)
					{
						foreach (Release rc in d.ReleaseHistory)
						{
							if (rc.IsInConflict && !rc.IsValidated)
								headCount++;
						}
						Trace.WriteLineIf(Data.DebugMode, string.Format(" {0} heads in document tree: '{1}'", headCount, d.Id));
						if (headCount == 1)
						{
							r = d.Release as Release;
							IRelease validated = FindRelease(r.BaseReleaseId);
							while (validated != null && (!validated.IsInConflict || !validated.IsValidated))
							{
								Console.Out.Write("#");
								validated = FindRelease(validated.BaseReleaseId);
							}
							if (validated != null && validated.IsInConflict && validated.IsValidated)
							{
								r.IsInConflict = false;
								m_os.Save(null, r);
                                if (!l.Contains(r))
								    l.Add(r);
								Trace.WriteLineIf(Data.DebugMode, string.Format(" Remove conflict from the doc release '{0}'([{1}] / v{2})", r.Comment, r.Id, r.Sequence));
							}
						}
					}
				}

				foreach (IRelease rc in l)
				{
					((IFSChangable)rc).OnFSChanged(FSChangedArgs.None);
				}

				((IFSChangable)d).OnFSChanged(FSChangedArgs.None);
			}
			catch (Exception e)
			{
				// Any failure inside is wrapped as cannot_validate_release with the original as
				// inner exception.
				throw new Exception("cannot_validate_release", e);
			}
			r = FindRelease(rid) as Release;
			Trace.WriteLineIf(Data.DebugMode, string.Format(" End of Validate release [{0}] (v{1} / validated? {2})", r.Id, r.Sequence, r.IsValidated));
		}

		/// <summary>
		/// Creates release nrid on base brid that reuses release rid (ReleaseValidateId points to
		/// rid), with a localized validation_of comment naming the reused sequence and author. rid
		/// must be non-early and either deleted or complete, otherwise
		/// InvalidReplayContextException with a Test is thrown. The metadata commits first; the
		/// version is then applied outside the transaction, and failures there become
		/// InvalidReplayContextException.
		/// </summary>
		internal void ReuseRelease(Guid gid, Guid did, Guid brid, Guid rid, Guid nrid, int seq, long dSize, string dSign, Guid pid)
		{
            AssertState();

            Release r;
            Release rn;
            bool chg = false;
            bool warn;
            List<IRelease> l;
			Global.ThreadMessageHeader th = Global.ThreadMessageHeader.GetHeader();
			DateTime t = th.Local;

            Document d = FindOrCreateDocument(did) as Document;
            r = FindRelease(rid) as Release;
            
            if (d == null || d.IsEarly || r == null || r.IsEarly || (!r.IsDeleted && !VersionManager.IsReleaseComplete(r)))
            {
                Test tt = null;
                if (d != null && r != null)
                    tt = new Test(() => !d.IsEarly && !r.IsEarly && (r.IsDeleted || VersionManager.IsReleaseComplete(r)));
                throw new InvalidReplayContextException("Error.ReusedReleaseNotFound", tt);
            }

            lock (d)
            {
                d.ForceHistoryLoading();
                IDbTransaction tr = null;
                try
                {
                    tr = DbManager.StartActivity();
                    rn = CreateOrModifyRelease(tr, nrid, d, dSize, brid, pid, seq, t, dSign, 
                        LocalizedString.Get("validation_of", r.Sequence, (r.Author != null ? r.Author.Name : "")), true);
                    rn.ReleaseValidateId = rid;
					m_os.Save(tr, rn);
                    d.AddRelease(rn);

                    l = new List<IRelease>();
                    warn = CheckAndMarkConflict(tr, l, d, rn);

                    // Signature before any head change, handed to ApplyReceivedVersion as the
                    // previous signature.
                    string sign = d.Signature;
                    // Same head rule as the replayed check-in: the head moves when it is the base
                    // or seq is higher than the current version.
                    if (d.ReleaseId == brid || d.Version < seq)
                    {
                        Console.Out.WriteLine("\t > Reuse release {0} ({1}, Early?{2}, complet?{3})", rid, seq, rn.IsEarly, d.IsComplete);
                        d.IsComplete = false;
                        d.ModifierId = pid;
                        d.ReleaseId = rn.Id;
                        d.Version = rn.Sequence;
                        d.Signature = rn.DocumentSignature;
                        d.Description = r.Comment;
                        d.DateUpdate = t;
                        d.Size = dSize;
                        m_os.Save(tr, d);
                    }
                    m_os.Save(tr, rn);

                    DbManager.CompleteActivity(tr);
                    // Cleared after commit so the catch blocks below do not abort a completed
                    // activity.
                    tr = null;

                    try
                    {
                        VersionManager.ApplyReceivedVersion(null, d, sign, rn);

                        if (VersionManager.IsComplete(d, rn.Id))
                        {
                            d.IsComplete = true;
                            d.Signature = rn.DocumentSignature;
                            if (r.AuthorId != Data.PeerId)
                                d.IsRead = false;
                            m_os.Save(null, d);
                            chg = true;
                        }
                    }
                    catch(Exception ex1)
                    {
                        throw new InvalidReplayContextException(ex1.Message);
					}
                }
                catch (InvalidReplayContextException)
                {
                    if (tr != null)
                        DbManager.AbortActivity(tr);
                    throw;
                }
                catch (Exception ex2)
                {
                    // Other failures are reported through the validation-conflicts event with the
                    // exception and rethrown wrapped as cannot_reuse_release.
                    Trace.WriteLine(String.Format("Reuse error: {0}", ex2));
                    if (tr != null)
                        DbManager.AbortActivity(tr);
                    DocumentValidationConflictsFoundInvoke(ex2, d, r, null);
                    throw new Exception("cannot_reuse_release", ex2);
                }
            }

            ((IFSChangable)d).OnFSChanged(FSChangedArgs.None);

            if (warn)
                DocumentConflictsFoundInvoke(null, d, r, l);

            // The validation event runs asynchronously through BeginInvoke; the conflicts event
            // above reports r, the reused release, with the list found for rn.
            new MethodInvoker(new MethodInvoker(delegate()
            {
                DocumentValidationConflictsFoundInvoke(null, d, r, null);
            })).BeginInvoke(null, null);

            SearchClientFactory.Intance.Index(rn);

            if(chg)
                SearchClientFactory.Intance.Index(d);
        }

		/// <summary>
		/// Fills l with the heads found by CheckForConflicts; when there is more than one, each is
		/// flagged IsInConflict, saved in tr and notified. Returns whether a conflict was found.
		/// </summary>
		internal bool CheckAndMarkConflict(IDbTransaction tr, List<IRelease> l, Document d, IRelease r)
		{
			bool conflict = CheckForConflicts(tr, l, d, r);
			if (conflict)
			{
				foreach (Release r1 in l)
				{
					if(conflict)
					{
						r1.IsInConflict = true;
						m_os.Save(tr, r1);
					}
					((IFSChangable)r1).OnFSChanged(FSChangedArgs.None); // refresh parent not required during replay (as early document will not be displayed)
				}
			}
			return conflict;
		}

		/// <summary>
		/// Check for causal tree conflicts (a -> b and a -> c)
		/// </summary>
		/// <param name="doc">The document</param>
		/// <param name="l">List of conflicting releases to fill</param>
		/// <param name="tr">The database transaction to user</param>
		/// <returns>True if conflict detected, otherwise false</returns>
		internal static bool CheckForConflicts(IDbTransaction tr, List<IRelease> l, Document doc, IRelease release)
		{
            Assert.IsValid(l, "invalid_list");
			// Walks the history from its end: each non-early release taken there is a head
			// candidate (added to l unless validated), and its ancestors are removed by scanning
			// backwards for its base, then that base's base, and so on. Example with A, B (base
			// A), C (base A): C is taken and A removed as its base, then B is taken, so l holds C
			// and B and the result is true. For A, B (base A), C (base B), C removes B and A, l
			// holds only C and the result is false.
			List<IRelease> lt = doc.ReleaseHistory;
			List<IRelease> lfork = l;
			do
			{
				IRelease t = lt[lt.Count - 1];
				//Early release don't have to create conflict
				if (!t.IsEarly)
				{
					if (!t.IsValidated) // if t validated not a conflict
					{
						lfork.Add(t); // Candidate for conflicts
					}
					lt.RemoveAt(lt.Count - 1); // remove
					Guid tbrid = t.BaseReleaseId; // if found another head with the same base release then
					for (int i = lt.Count - 1; i >= 0; i--)	//	only one conflicting head 
					{
						if (lt[i].Id == tbrid)
						{
							// Ligne ajoutée pour ne pas prendre en compte les releases validated comme des head de conflict
							// dans l'algo de recherche des conflits
							tbrid = lt[i].BaseReleaseId;
							// Ancestors that were unvalidated conflict heads lose the flag on the
							// object; CheckAndMarkConflict saves only the releases it flags.
							if (lt[i].IsInConflict && !lt[i].IsValidated)
								((Release)lt[i]).IsInConflict = false;
							lt.RemoveAt(i);
						}
					}
				}
				else
					lt.RemoveAt(lt.Count - 1);

			} while (lt.Count > 0);

			// A single remaining head is not a conflict, so its unvalidated conflict flag is
			// cleared.
			if (lfork.Count == 1)
			{
				if (lfork[0].IsInConflict && !lfork[0].IsValidated)
					((Release)lfork[0]).IsInConflict = false;
			}

			// Entries l already held on entry count toward this result; callers in this class pass
			// new lists.
			return lfork.Count > 1;
		}

		/// <summary>
		/// Null when the document has no head release yet.
		/// </summary>
		internal Release FindBaseline(IDocument doc)
		{
			AssertState();
            if (doc.ReleaseId == Guid.Empty)
                return null;

			return FindRelease(doc.ReleaseId) as Release;
		}

		/// <summary>
		/// Appends releases of document d whose base is br, excluding release rid, and returns
		/// whether anything was appended; passing Guid.Empty, as updateEarlyRelease does, excludes
		/// only a release whose id is empty.
		/// </summary>
		internal bool FindChildren(System.Collections.IList l, IDbTransaction tr, IRelease br, Guid rid, Document d)
		{
			Assert.Argument(l, "l");
			AssertState();
			int tc = l.Count;

			m_os.FindObjects(l, tr, typeof(Release), false, false, false, new string[] { "fk_base_id=@brid", "fk_document_id=@did", "pk_release_id<>@rid" },
				((ISEObject)br).Id, d.Id, rid);

			return l.Count != tc;
		}
		#endregion
		#region -   Events   -

		/// <summary>
		/// Custom accessors store subscribers in the private delegate fields declared at the top;
		/// the *Invoke methods below raise them.
		/// </summary>
		public event DocumentCreatedOrModifiedHandler DocumentCreatedOrModified
		{
			add { m_document_created_or_modified += value; }
			remove { m_document_created_or_modified -= value; }
		}

		public event DocumentDataChangedHandler DocumentDataChanged
		{
			add { m_document_data_changed += value; }
			remove { m_document_data_changed -= value; }
		}

		public event DocumentContentAddedHandler DocumentContentAdded
		{
			add { m_document_content_added += value; }
			remove { m_document_content_added -= value; }
		}

		public event DocumentCheckedOutHandler DocumentCheckedOut
		{
			add { m_document_checked_out += value; }
			remove { m_document_checked_out -= value; }
		}

		public event DocumentCheckOutCancelledHandler DocumentCheckOutCancelled
		{
			add { m_document_checkout_cancelled += value; }
			remove { m_document_checkout_cancelled -= value; }
		}

		/// <summary>
		/// Field-like event raised by DocumentTransfertDataArrivedInvoke without the message header
		/// value.
		/// </summary>
		public event DocumentTransfertDataArrivedHandler DocumentTransfertDataArrived;

		public event DocumentCheckedInHandler DocumentCheckedIn
		{
			add { m_document_checked_in += value; }
			remove { m_document_checked_in -= value; }
		}

		public event DocumentConflictsFoundHandler DocumentConflictsFound
		{
			add { m_document_conflicts_found += value; }
			remove { m_document_conflicts_found -= value; }
		}

		public event DocumentValidationConflictsFoundHandler DocumentValidationConflictsFound
		{
			add { m_document_validation_conflicts_found += value; }
			remove { m_document_validation_conflicts_found -= value; }
		}

		public event DocumentMovedToHandler DocumentMoved
		{
			add { m_document_moved_to += value; }
			remove { m_document_moved_to -= value; }
		}

		public event ReleaseDeletedHandler ReleaseDeleted
		{
			add { m_release_deleted += value; }
			remove { m_release_deleted -= value; }
		}

		public event DocumentDeletedHandler DocumentDeleted
		{
			add { m_document_deleted += value; }
			remove { m_document_deleted -= value; }
		}

		public event DocumentDeletedHandler DocumentDestroyed
		{
			add { m_document_destroyed += value; }
			remove { m_document_destroyed -= value; }
		}

		public event DocumentUndeletedHandler DocumentUndeleted
		{
			add { m_document_undeleted += value; }
			remove { m_document_undeleted -= value; }
		}

		public event EventHandler<RightsEventArgs> LackOfRights;

		public event EventHandler DocumentChanged;
		public event EventHandler ReleasedChanged;

		/// <summary>
		/// Raised when a document signals a change (Document.OnFSChanged); sender is the document.
		/// </summary>
		internal void DocumentChangedInvoke(IDocument d)
		{
			// Copying to a local first means a handler removed on another thread cannot null the
			// delegate between the check and the call.
			EventHandler h = DocumentChanged;
			if (h != null)
				h(d, EventArgs.Empty);
		}

		internal void ReleasedChangedInvoke(IRelease r)
		{
			EventHandler h = ReleasedChanged;
			if (h != null)
				h(r, EventArgs.Empty);
		}

		/// <summary>
		/// Each of these invokers passes the LocalCall value of the current thread's message header
		/// as second argument, after the exception.
		/// </summary>
		public void DocumentCreatedOrModifiedInvoke(Exception e, IGroup g, IFolder f, IPeer ac, IDocument d)
		{
			if (m_document_created_or_modified != null)
				m_document_created_or_modified(e, ThreadMessageHeader.GetHeader().LocalCall, g, f, ac, d);
		}

		public void DocumentDataChangedInvoke(Exception e, IGroup g, IFolder f, IDocument d, string oldName)
		{
			if (m_document_data_changed != null)
				m_document_data_changed(e, ThreadMessageHeader.GetHeader().LocalCall, g, f, d, oldName);
		}

		public void DocumentMovedToInvoke(Exception e, IGroup g, IFolder from, IFolder to, IDocument d, IPeer ac)
		{
			if (m_document_moved_to != null)
				m_document_moved_to(e, ThreadMessageHeader.GetHeader().LocalCall, g, from, to, d, ac);
		}

		public void DocumentContentAddedInvoke(Exception e, IDocument d)
		{
			if (m_document_content_added != null)
				m_document_content_added(e, ThreadMessageHeader.GetHeader().LocalCall, d);
		}

		public void DocumentCheckedOutInvoke(Exception e, IGroup g, IDocument d, IPeer p, string memo, IRelease release)
		{
			if (m_document_checked_out != null)
				m_document_checked_out(e, ThreadMessageHeader.GetHeader().LocalCall, g, d, p, memo, release);
		}

		public void DocumentCheckOutCancelledInvoke(Exception e, IGroup g, IDocument d, IPeer p)
		{
			if (m_document_checkout_cancelled != null)
				m_document_checkout_cancelled(e, ThreadMessageHeader.GetHeader().LocalCall, g, d, p);
		}

		public void DocumentCheckedInInvoke(Exception e, IDocument d, IPeer p, IRelease r, string comment, Guid pReleaseId)
		{
			if (m_document_checked_in != null)
				m_document_checked_in(e, ThreadMessageHeader.GetHeader().LocalCall, d, p, r, comment, pReleaseId);
		}

		public void DocumentTransfertDataArrivedInvoke(Exception e, IDocument d, Guid rid)
		{
			if (DocumentTransfertDataArrived != null)
				DocumentTransfertDataArrived(e, d, rid);
		}

		public void DocumentConflictsFoundInvoke(Exception e, IDocument d, IRelease r, List<IRelease> cl)
		{
			if (m_document_conflicts_found != null)
				m_document_conflicts_found(e, ThreadMessageHeader.GetHeader().LocalCall, d, r, cl);
		}

		public void DocumentValidationConflictsFoundInvoke(Exception e, IDocument d, IRelease r, IList cl)
		{
			if (m_document_validation_conflicts_found != null)
				m_document_validation_conflicts_found(e, ThreadMessageHeader.GetHeader().LocalCall, d, r, cl);
		}

		public void DocumentDeletedInvoke(Exception e, IGroup g, IDocument d, IPeer ac)
		{
			if (m_document_deleted != null)
				m_document_deleted(e, ThreadMessageHeader.GetHeader().LocalCall, g, d, ac);
		}

		/// <summary>
		/// Unlike the others, the release-deleted event gets no message header value.
		/// </summary>
		public void ReleaseDeletedInvoke(Exception e, IRelease r)
		{
			if (m_release_deleted != null)
				m_release_deleted(e, r);
		}

		public void DocumentDestroyedInvoke(Exception e, IGroup g, IDocument d, IPeer ac, bool refreshUI)
		{
			if (m_document_destroyed != null)
				m_document_destroyed(e, ThreadMessageHeader.GetHeader().LocalCall, g, d, ac);
		}

		public void DocumentUndeletedInvoke(Exception e, IGroup g, IDocument d, IPeer ac)
		{
			if (m_document_undeleted != null)
				m_document_undeleted(e, ThreadMessageHeader.GetHeader().LocalCall, g, d, ac);
		}

		internal void OnLackOfRights(RightsEventArgs args)
		{
			if (LackOfRights != null)
				LackOfRights(this, args);
		}

		#endregion
		#region -   Triggers   -

		/// <summary>
		/// Trigger callbacks registered for Document: every Can* check allows the operation, and
		/// only AfterLoad, AfterDestroy and AfterDelete do work.
		/// </summary>
		public bool CanCreate(IDbTransaction tr, Type t, object k)
		{
			return true;
		}

		public void AfterCreate(IDbTransaction tr, Type t, object o)
		{
		}

		public bool CanSave(IDbTransaction tr, Type t, object o)
		{
			return true;
		}

		public void AfterSave(IDbTransaction tr, Type t, object o)
		{
		}

		public bool CanLoad(IDbTransaction tr, Type t, object k)
		{
			return true;
		}

		/// <summary>
		/// A loaded document inside the SE folder, or whose path starts with Data.SEPath, gets
		/// FullPath cleared, so the stored path is not used for it.
		/// </summary>
		public void AfterLoad(IDbTransaction tr, Type t, object o)
		{
			if (o != null && o is Document)
			{
				Document d = (Document)o;
				if (d.IsInSEFolder() || d.FullPath.StartsWith(Data.SEPath))
					d.FullPath = null;
			}
		}

		public bool CanDestroy(IDbTransaction tr, Type t, object k)
		{
			return true;
		}

		/// <summary>
		/// For a Guid key, removes all release rows and content and every check-out row of that
		/// document inside the same transaction.
		/// </summary>
		public void AfterDestroy(IDbTransaction tr, Type t, object k)
		{
			Assert.Argument(t, "t");
			if (k != null && k is Guid)
			{
				DestroyAllDocumentReleases(tr, (Guid)k);
				RemoveCheckOutData(tr, (Guid)k);
			}
		}

		public bool CanDelete(IDbTransaction tr, Type t, object k)
		{
			return true;
		}

		/// <summary>
		/// Frees transfer data held under the key; k must be a Guid or the cast throws.
		/// </summary>
		public void AfterDelete(IDbTransaction tr, Type t, object k)
		{
			m_vss.ReleaseData((Guid)k);
		}

		public bool CanUndelete(IDbTransaction tr, Type t, object k)
		{
			return true;
		}

		public void AfterUndelete(IDbTransaction tr, Type t, object k)
		{
		}

		#endregion
		#region -   Synchronization   -

		/// <summary>
		/// All documents must belong to one group; a missing document or a second group stops the
		/// loop without requesting synchronization.
		/// </summary>
		/// <summary>
		/// With a level above 0, the whole group of the documents is asked again as well.
		/// </summary>
		public void AskForSynchronizationFor(List<Guid> dids, int level)
		{
			// Example: level 1 with documents of group G first re-logs and requests them
			// individually, then asks for all of G using the first document's group.
			AskForSynchronizationFor(dids);
			if (level <= 0 || dids == null || dids.Count == 0)
				return;
			IDocument doc = LoadDocumentById(dids[0]);
			if (doc != null)
				m_vss.AskForSynchronizationGroup(doc.GroupId, Data.PeerId);
		}

		/// <summary>
		/// For each document: collects its redo entries, re-logs with method index 8 every release
		/// that has none, except deleted releases, v0 and reuse releases (ReleaseValidateId set),
		/// and checks its stored state. Finally one synchronization request goes out for the group
		/// and the whole id list. A null list does nothing.
		/// </summary>
		public void AskForSynchronizationFor(List<Guid> dids)
		{
			if (dids == null)
				return;

			Guid gid = Guid.Empty;
			foreach (Guid did in dids)
			{
				IDocument doc = LoadDocumentById(did);
				if (doc == null)
					return;
				if (gid != Guid.Empty && gid != doc.GroupId)
					return;
				if (gid == Guid.Empty)
					gid = doc.GroupId;

				List<RedoLogEntry> l = new List<RedoLogEntry>();
				IRedoLogService service = m_vss.RedoLogService;
				EntityMapping m = m_os.FindEntityMapping(typeof(DocumentManager));
				service.FindMethodInvocation(l, doc.GroupId, Guid.Empty, m.TypeId, m_id, ((ISEObject)doc).Id, -1, true);

				foreach (IRelease r in doc.ReleaseHistory)
				{
					if (((ISEObject)r).IsDeleted || r.Sequence == 0 || r.ReleaseValidateId != Guid.Empty)
						continue;

					// Log again the check-in of releases missing from the redo log
					if (l.Find(new Predicate<RedoLogEntry>(new RedologEntryFinder(r).PredicateCheckInRemote)) == null)
					{
						// Layout read by the params overload of CheckInRemote: position 5 is the
						// sequence, 8 the comment with the quarantine marker, and 10, here 131072,
						// is read there as piece size for the download.
						object[] checkInArgs = new object[] {
							r.DocumentSignature,
							r.DocumentSize,
							r.BaseReleaseId,
							r.Signature,
							r.Size,
							r.Sequence,
							((IFSObject)r).AuthorId,
							((IFSObject)r).DateCreate,
							r.IsQuarantine ? r.Comment + "\b" : r.Comment,
							null,
							131072,
							(int)r.Characteristics
						};
						// The release id serves as message id, first argument and logged message
						// id; RedologEntryFinder compares the logged message id with it to decide
						// whether a release is already logged.
						object[] args = new object[] {
							((ISEObject)r).Id,
							doc.GroupId,
							((ISEObject)doc).Id,
							((ISEObject)r).Id,
							checkInArgs
						};
						service.LogMethodInvocation(((ISEObject)r).Id, doc.GroupId, Data.PeerId, Guid.Empty, TimeManager.Now,
							m.TypeId, m_id, m.FindMethodByIndex(8), args, true);
					}
				}
				CheckDocumentState(doc as Document);
			}
			m_vss.AskForSynchronizationGroupFor(gid, Data.PeerId, dids);
		}

		#endregion
		#region -   Signatures   -

		/// <summary>
		/// Signs the buffer from BuildRefBuffer with RSA over SHA1, using the key XML in
		/// p.Properties; CheckSign verifies with p.PublicKey, so both sides must pass the same
		/// values in the same order with the same t.
		/// </summary>
		internal static byte[] CreateSign(IPeer p, DateTime t, params object[] data)
		{
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
			rsa.FromXmlString(p.Properties);
			using (MemoryStream buffer = BuildRefBuffer(t, data))
			{
				return rsa.SignData(buffer, new SHA1CryptoServiceProvider());
			}
		}

		/// <summary>
		/// Concatenates data without separators: a Guid adds its 16 bytes, an int 4, a long 8, a
		/// DateTime its 8 tick bytes, a string its UTF-8 bytes; any other type throws
		/// NotSupportedException. The ticks of t are appended last and the stream is rewound.
		/// Example: three Guids and t give 56 bytes.
		/// </summary>
		private static MemoryStream BuildRefBuffer(DateTime t, params object[] data)
		{
			MemoryStream s = new MemoryStream();
			try
			{
				foreach (object o in data)
				{
					if (o is Guid)
						s.Write(((Guid)o).ToByteArray(), 0, 16);
					else if (o is int)
						s.Write(BitConverter.GetBytes((int)o), 0, 4);
					else if (o is long)
						s.Write(BitConverter.GetBytes((long)o), 0, 8);
					else if (o is DateTime)
						s.Write(BitConverter.GetBytes(((DateTime)o).Ticks), 0, 8);
					else if (o is string)
					{
						byte[] bytes = Encoding.UTF8.GetBytes((string)o);
						s.Write(bytes, 0, bytes.Length);
					}
					else
						throw new NotSupportedException("sign_with " + o.GetType().FullName);
				}
				s.Write(BitConverter.GetBytes(t.Ticks), 0, 8);
				s.Seek(0, SeekOrigin.Begin);
			}
			catch
			{
				s.Dispose();
			}
			return s;
		}

		/// <summary>
		/// Verification takes the whole buffer as an array; false means data, t or key does not
		/// match the signature.
		/// </summary>
		private static bool CheckSign(IPeer p, DateTime t, byte[] sign, params object[] data)
		{
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
			rsa.FromXmlString(p.PublicKey);
			using (MemoryStream buffer = BuildRefBuffer(t, data))
			{
				return rsa.VerifyData(buffer.ToArray(), new SHA1CryptoServiceProvider(), sign);
			}
		}

		#endregion
		#region -   Document state checks   -

		/// <summary>
		/// Repairs the stored-content bookkeeping of a document under its lock. v0 is the release
		/// whose id is the document id; without it nothing is done and false is returned. IsLocal
		/// releases are verified as reference copies; when none or several remain, backward deltas
		/// newer than the reference are destroyed, and releases whose content or delta is missing
		/// lose them. If anything changed and no reference is left, v0's content is copied into a
		/// new delta or v0 is made incomplete; stale check-outs are ended last.
		/// </summary>
		private bool CheckDocumentState(Document d)
		{
			if (d == null)
				throw new ArgumentNullException("d");

			bool changed = false;
			Release v0 = FindRelease(d.Id) as Release;
			if (v0 == null)
			{
				Trace.WriteLine("!> V0 not found");
				return false;
			}

			lock (d)
			{
				d.ForceHistoryLoading();
				Release reference = null;
				List<Release> references = new List<Release>();
				try
				{
					List<IRelease> history = d.ReleaseHistory;
					int count = 0;
					// Scans from the newest end, so the first IsLocal release found becomes the
					// reference and each further one is traced as an extra reference.
					for (int i = history.Count - 1; i >= 0; i--)
					{
						if ((history[i].Characteristics & RelCharact.IsLocal) == RelCharact.IsLocal)
						{
							if (reference == null)
							{
								reference = history[i] as Release;
								references.Add(reference);
							}
							else
							{
								if (count == 0)
									Trace.WriteLine("!> Multiple Ref Release: 0] " + reference.Id + " (v" + reference.Sequence + ")");
								count++;
								Trace.WriteLine("!> " + count + "] " + ((ISEObject)history[i]).Id + " (v" + history[i].Sequence + ")");
								references.Add(history[i] as Release);
							}
						}
					}
				}
				catch (Exception e)
				{
					Trace.WriteLine("!> Chk Ref State Ex: " + e);
				}

				bool invalid = false;
				// Stepping i back after RemoveAt keeps the next element from being skipped.
				for (int i = 0; i < references.Count; i++)
				{
					if (!VerifyReferenceRelease(d, references[i]))
					{
						references.RemoveAt(i);
						i--;
						invalid = true;
					}
				}

				if (references.Count == 0)
				{
					Trace.WriteLine("!> No Reference Release!");
					invalid = true;
					reference = null;
				}
				else if (references.Count > 1)
				{
					Trace.WriteLine("!> Still more than 1 Reference Release! (" + references.Count + ")");
					invalid = true;
					reference = references[0];
				}

				if (invalid)
				{
					foreach (IRelease ir in d.ReleaseHistory)
					{
						Release rel = (Release)ir;
						// Cutoff example: with reference v3, deltas of v4 and above are destroyed;
						// with no reference the cutoff is -1, so every release with a delta, v0
						// included, loses it.
						if (rel.BackwardDeltaId != Guid.Empty && rel.Sequence > (reference == null ? -1 : reference.Sequence))
						{
							DbManager.DestroyContent(null, rel.BackwardDeltaId);
							rel.BackwardDeltaId = Guid.Empty;
							m_os.Save(null, rel);
						}
					}
					changed = true;
				}

				foreach (IRelease ir in d.ReleaseHistory)
				{
					Release rel = (Release)ir;
					// Reuse releases (ReleaseValidateId set) are not turned incomplete by missing
					// content under their own id; for them only the delta check below applies.
					if (!DbManager.ExistsContent(null, rel.Id) && rel.IsComplete && rel.ReleaseValidateId == Guid.Empty)
					{
						if (rel.BackwardDeltaId != Guid.Empty)
						{
							DbManager.DestroyContent(null, rel.BackwardDeltaId);
							rel.BackwardDeltaId = Guid.Empty;
						}
						rel.IsComplete = false;
						m_os.Save(null, rel);
						changed = true;
					}
					else if (rel.BackwardDeltaId != Guid.Empty && !DbManager.ExistsContent(null, rel.BackwardDeltaId))
					{
						DbManager.DestroyContent(null, rel.BackwardDeltaId);
						rel.BackwardDeltaId = Guid.Empty;
						m_os.Save(null, rel);
						changed = true;
					}
				}

				if (changed)
				{
					if (reference == null)
					{
						// Rebuild the reference content from the first release
						if (DbManager.ExistsContent(null, d.Id))
						{
							// Copies v0's content in 8192-byte chunks into a new content id,
							// registers it with v0's signature and size, and flags v0 IsLocal so
							// it is a reference again.
							v0.BackwardDeltaId = Guid.NewGuid();
							using (Stream output = DbManager.GetNewContentStream(null, v0.BackwardDeltaId, true))
							{
								byte[] buffer = new byte[8192];
								using (Stream input = DbManager.GetContentById(null, v0.Id))
								{
									int read;
									while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
									{
										output.Write(buffer, 0, read);
									}
									output.Flush();
								}
							}
							DbManager.AddContent(null, v0.BackwardDeltaId, v0.DocumentSignature, (int)v0.DocumentSize);
							v0.Characteristics |= RelCharact.IsLocal;
						}
						else
						{
							v0.IsComplete = false;
						}
						m_os.Save(null, v0);
					}
					// TryComplete runs whenever something changed, with or without a rebuilt
					// reference.
					VersionManager.TryComplete(null, d, v0);
				}

				List<CheckOut> invalidCheckOuts = new List<CheckOut>();
				// Invalid check-outs are collected first and ended afterwards, because EndCheckout
				// removes entries from d.CheckOuts, which would break the enumeration.
				foreach (CheckOut co in d.CheckOuts)
				{
					if (!VerifyCheckOut(d, co))
						invalidCheckOuts.Add(co);
				}
				foreach (CheckOut co in invalidCheckOuts)
				{
					// Copy for the delegate below, which removes redo entries with method index 4
					// whose third argument is that peer.
					CheckOut checkOut = co;
					EndCheckout(null, d, checkOut.Peer);
					m_vss.RedoLogService.DeleteMethodInvocations(typeof(DocumentManager), m_id, d.GroupId,
						Guid.Empty, d.Id, 4, delegate(RedoLogEntry rle)
						{
							try
							{
								object[] args = rle.UnCryptArguments();
								return (Guid)args[2] == ((ISEObject)checkOut.Peer).Id;
							}
							catch { return false; }
						});
				}
			}
			return true;
		}

		/// <summary>
		/// Rebuilds the release content into memory and compares its length with DocumentSize, then
		/// its MD5Signature with DocumentSignature. On a mismatch or any exception the release
		/// loses IsLocal and its backward delta, is saved, and false is returned. Throws for a null
		/// or non-local release.
		/// </summary>
		private bool VerifyReferenceRelease(Document d, Release r)
		{
			if (r == null)
				throw new ArgumentNullException();
			if ((r.Characteristics & RelCharact.IsLocal) != RelCharact.IsLocal)
				throw new NotSupportedException();

			string error = null;
			bool valid = true;
			try
			{
				using (MemoryStream s = new MemoryStream())
				{
					VersionManager.GetReleaseContent(null, s, d.Id, r.Id);
					if (r.DocumentSize != s.Length)
						error = "Invalid Reference Release Size for " + r.Id;
					else if (MD5Signature.Process(s) != r.DocumentSignature)
						error = "Invalid Reference Release Sign for " + r.Id;
				}
			}
			catch (Exception e)
			{
				error = "!> Check doc {" + d.Id + "} state Error: " + e;
			}

			if (error != null)
			{
				Trace.WriteLine(error);
				r.Characteristics &= ~RelCharact.IsLocal;
				if (r.BackwardDeltaId != Guid.Empty)
				{
					DbManager.DestroyContent(null, r.BackwardDeltaId);
					r.BackwardDeltaId = Guid.Empty;
				}
				m_os.Save(null, r);
				valid = false;
			}
			return valid;
		}

		/// <summary>
		/// A check-out is invalid once its peer authored a release with a higher sequence than the
		/// checked-out one; e.g. checked out v2, authored v3.
		/// </summary>
		private bool VerifyCheckOut(Document d, CheckOut co)
		{
			foreach (Release r in d.ReleaseHistory)
			{
				if (r.AuthorId == ((ISEObject)co.Peer).Id && r.Sequence > co.Release.Sequence)
				{
					Trace.WriteLine("!> Invalid Checkout: " + ((ISEObject)co.Release).Id + "/" + ((ISEObject)co.Peer).Id + "/" + co.CheckedOutDate.ToString("dd/MM/yy HH:mm:ss"));
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Predicate holder for List.Find: matches redo entries with method index 8 whose message
		/// id equals the id of the release passed as state; any other state never matches.
		/// </summary>
		private class RedologEntryFinder
		{
			private readonly object state;

			public RedologEntryFinder(object state)
			{
				this.state = state;
			}

			public bool PredicateCheckInRemote(IRedoLogEntry rle)
			{
				bool found = false;
				IRelease r = state as IRelease;
				if (rle != null && r != null)
					found = rle.MethodIndex == 8 && rle.MessageId == ((ISEObject)r).Id;
				return found;
			}
		}

		#endregion
	}
}
