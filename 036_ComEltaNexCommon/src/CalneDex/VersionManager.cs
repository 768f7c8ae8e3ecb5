using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;

using SEInterfaces;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.Exceptions;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.XDelta;

namespace Com.EltaNex.Common.CalneDex
{
	internal class VersionManager
	{
		static private readonly IObjectService os = ObjectServiceSingleton.Get();
		
		public VersionManager()
		{
		}

		#region Public methods

		public static void CheckDocumentStorage(Document d)
		{
			if((d.Characteristics & DocCharact.DescVersioning) == DocCharact.DescVersioning)
			{
				CheckDocumentDescStorage(d);
			}
		}

		public static bool IsComplete(Document d, Guid receivedContentId)
		{
			if((d.Characteristics & DocCharact.DescVersioning) == DocCharact.DescVersioning)
			{
				// For desc versioning the received content id is ignored; a backward delta on the
				// current release decides.
				return !d.IsEarly &&
					d.Release != null &&
					((Release)d.Release).BackwardDeltaId != Guid.Empty;
			}
			else
			{
				return !d.IsEarly &&
					d.Release != null &&
					d.Release.ReleaseContentId == receivedContentId;
			}
		}

		public static bool IsComplete(Document d)
		{
			if ((d.Characteristics & DocCharact.DescVersioning) == DocCharact.DescVersioning)
			{
				return !d.IsEarly &&
					d.Release != null &&
					IsReleaseComplete(d.Release as Release);
			}
			else
			{
				return !d.IsEarly &&
					d.Release != null &&
					d.Release.IsComplete;
			}
		}

		/// <summary>
		/// Desc versioning: a release counts as complete when it has a backward delta, or when it
		/// validates a non-deleted complete release. Otherwise the base release of sequence 0 must
		/// be complete.
		/// </summary>
		public static bool IsReleaseComplete(Release r)
		{
			if(r == null)
				return false;

			Document d = r.Document as Document;

			if((d.Characteristics & DocCharact.DescVersioning) == DocCharact.DescVersioning)
			{
				if(d.IsEarly || !r.IsComplete)
					return false;
				else if(r.BackwardDeltaId != Guid.Empty)
					return true;
				else if(r.ReleaseValidateId != Guid.Empty)
				{
					Release rV0 = os.Load(null, typeof(Release), r.ReleaseValidateId) as Release;
					return rV0 != null && !rV0.IsDeleted && IsReleaseComplete(rV0);
				}
				else
					return false;
			}
			else
			{
				if(d.IsEarly || !r.IsComplete)
					return false;
				else if(r.Sequence == 0)
					return true;
				else
				{
					IList<IRelease> r0List = r.Document.FindReleases(0);
					return r0List != null &&
						r0List.Count > 0 &&
						r0List[0].IsComplete;
				}
			}
		}

		public static void AfterMergeSourceReceived(IDbTransaction tr, Document doc, Release resultR)
		{
			if((doc.Characteristics & DocCharact.DescVersioning) != DocCharact.DescVersioning)
				return;
			
			resultR.Characteristics |= RelCharact.ReceivedCompleted;
			os.Save(tr, resultR);
		}

		public static void ApplyReceivedVersion(IDbTransaction tr, Document d, string lastDocSign, Release r)
		{
			try
			{
				if((d.Characteristics & DocCharact.DescVersioning) == DocCharact.DescVersioning)
				{
					Release rV0 = os.Load(tr, typeof(Release), d.Id) as Release;
					ApplyReceivedDescVersion(tr, d, r, rV0);
				}
				else
				{
					// Modifiée pendant le transfert ?
					if(d.IsInSEFolder())
						return;
					
					if(d.ReleaseId == r.Id && !d.IsCheckOutByPeer(Data.PeerId))
					{
						// The disk file is overwritten only when it still matches the document.
						// For this peer's own documents, a missing file, or a file equal to the
						// previous signature, is also overwritten.
						bool doSynchrone = d.IsDiskDocSync();
						if(d.AuthorId == Data.PeerId)
						{
							// Les .new ou documents devenus privés ne doivent pas être écrasés
							if(!File.Exists(d.FullPath))
								doSynchrone = true;
							else
							{
								// Le fichier doit toujours contenir la dernière version reçue
								doSynchrone = doSynchrone || lastDocSign == d.GetDiskSignature();
							}
						}

						if(doSynchrone)
                            FileSystemManager.SaveLatestReleaseOnFS(d, false);
						else
						{
							Trace.WriteLine(string.Format("\n {0} was modified on the disk ({1}), so it cannot be updated to release {2} (v{3})\n", d.Id, d.FullPath, r.Id, r.Sequence));
						}
					}
				}
			}
			catch(Exception e)
			{
				// Errors are only traced, so a failed apply never stops the caller.
				Trace.WriteLineIf(Data.DebugMode, string.Format("!> ARcvVers {0}/{1}: {2}", r.Id, lastDocSign, e));
			}
		}
		
		internal static void ApplyReceivedDescVersion(IDbTransaction tr, Document d, Release r, Release rV0)
		{
			// Early or incomplete releases that are not deleted are skipped, because their content
			// cannot be applied yet.
			if((r.IsEarly && !r.IsDeleted) || (!r.IsComplete && !r.IsDeleted))
			{
				// Final release is not received yet
				/* Early / not Complete && !Deleted:
				 * Éventuellement on peut répercuter une modification sur l'extérieur de l'historique
				 * mais c'est trop long de se souvenir des releases jusqu'à retrouver une copie exportée !*/
				return;
			}
			
			try
			{
				// Children are applied only after their parent succeeds, since each child's
				// backward delta is built against the parent's rebuilt content.
				if(ApplyDeltaToDoc(tr, d, rV0, r))
				{
					List<IRelease> children = d.GetDirectChildReleases(r);
					
					foreach(Release forwardR in children)
					{
						ApplyReceivedDescVersion(tr, d, forwardR, rV0);
					}
				}
			}
			catch(Exception e)
			{
				Trace.WriteLine("!> ARcvdDsc " + r.Id + ": " + e);
				throw;
			}

			// Bug #2937: Must Check if the Reference Flag is not lost somewhere
			// Culprit: A not fully integrated DEV_NODE pushes a release that breaks the chain.
			try
			{
				// Walks from newest to oldest. The first Reference flag found is kept, and every
				// older one is cleared, so at most one release stays the reference.
				List<IRelease> rels = d.ReleaseHistory;
				IRelease curRef = null;
				int removed = 0;
				for(int i=rels.Count-1; i >= 0; i--)
				{
					if((((Release)rels[i]).Characteristics & RelCharact.Reference) == RelCharact.Reference)
					{
						if(curRef == null)
						{
							curRef = (Release)rels[i];
						}
						else
						{
							removed++;
							Trace.WriteLine("!> " + removed + " reference release: " + curRef.Id + " / " + ((Release)rels[i]).Id + " (v" + ((Release)rels[i]).Sequence + ")");
							((Release)rels[i]).Characteristics &= ~RelCharact.Reference;
							os.Save(tr, ((Release)rels[i]));
						}
					}
				}
			}
			catch(Exception e)
			{
				Trace.WriteLine("!> ARcvdDsc Chk Ex: " + e);
				throw;
			}
		}

		private static bool ApplyDeltaToDoc(IDbTransaction tr, Document d, Release rV0, Release r)
		{
			if(r.BackwardDeltaId != Guid.Empty)
			{
				// Dont worry about that. If we should not, we do not have the contents.
				return true;
			}
			
			if(r.IsDeleted)
			{
				// If it's a [g]old release, it will be kept in the database anyway,
				// until a promotion (or a delete of the new ref). No other release will use delta on it
				// If it's not the core release deletion
				// until there will be a file deletion operation on the disk, which will delete the whole thing
				return true;
			}
			
			// Receiving the root release itself as deleted: its content is moved to a fresh id,
			// and the root becomes the reference holding that content.
			if(rV0.Id == r.Id)
			{
				// It was the first release on the server. Some (if not all) previous releases
				// were deleted, and the reference release deletion can be applied
				Guid newDoc0 = Guid.NewGuid();

				// In the case where the first release is deleted, its content is destroyed too.
				DbManager.Move(tr, r.Id, newDoc0, true);
				DbManager.AddContent(tr, newDoc0, r.DocumentSignature, (int)r.DocumentSize);
				rV0.BackwardDeltaId = newDoc0;
				rV0.Characteristics |= RelCharact.Reference;
				rV0.IsComplete = true;
				os.Save(tr, rV0);
				return true;
			}
			
			//      .
			//     /| <- This reference is not applied yet
			// ... | <- Therefore these releases cannot be].. Release r might even be deleted too.
			//    \|
			//     ' <- This is the base release
			//     |
			//     | <- Release r
			Release realBase = GetRealBaseRelease(tr, r);
			// Nothing can be rebuilt until the root holds content and the real base is complete.
			// Returning false stops ApplyReceivedDescVersion from walking into the children.
			if(rV0.BackwardDeltaId == Guid.Empty || realBase == null || !IsReleaseComplete(realBase))
			{
				return false;
			}

			Guid newDoc = Guid.NewGuid();

			long oldSize = -1;
			long newSize = -1;
			bool changeReference = false;
			bool applyComplete = false;
			Release oldRef = null;
			
			try
			{
				IDeltaService engine = DeltaServiceSingleton.Get();
				Stream vOldStr, vNewStr;
				if((realBase.Characteristics & RelCharact.Reference) == RelCharact.Reference)
				{
					vOldStr = DbManager.GetContentById(tr, rV0.BackwardDeltaId);
					if(vOldStr == null)
						throw new Exception("base_release_not_found");
					// Only the document's current release, or a release older than the current
					// one, may take over the reference.
					if(d.ReleaseId == r.Id ||                       // Should be a Final release...
							r.Sequence < d.Release.Sequence)        // ... Or a not committed local release 
					{
						// Check to see it is not Final but not the Local release
						// Give Reference to the received Release
						changeReference = true;
						oldRef = realBase;
					}
				}
				else
				{
					Debug.WriteLine("~> Received Release not based on ref? "
								+ r.Id + "(" + r.IsInConflict + " - " + r.Comment + ") of " +d.Id);
					oldRef = GetReferenceRelease(d);

					if(oldRef == null)
						throw new Exception("ref_not_found");

					// Off-reference case: the reference moves for the current release, for a
					// release authored by this peer, or for one at least two sequences past the
					// current reference. Example: reference at v3 means v5 or later.
					if(d.ReleaseId == r.Id ||                       // Should be a Final release...
						r.AuthorId == Data.PeerId ||                // Should be a comming from local...
						r.Sequence >= oldRef.Sequence + 2)          // Must be after a commited local release for the doc
					{
						// Check to see it is not Final but not the Local release
						// Give Reference to the received Release
						Debug.WriteLine("~> Change Ref rel to " + r.Id + "(from " + r.AuthorId + ") (doc curr rel: " + d.ReleaseId + ")");
				
						changeReference = true;
						Debug.WriteLine("~> New Ref = " + oldRef.Id);

					}
					else
					{
						oldRef = null;
						changeReference = false;
					}
	
					vOldStr = new MemoryStream((int)realBase.DocumentSize);
					GetReleaseContentFromDescStorage(tr, vOldStr, d, realBase.Id);
				}
				
				using(vOldStr)
				using(Stream delta0 = DbManager.GetTmpContentStream(rV0.BackwardDeltaId))
				{
					// Without a validation release the new content comes from patching base +
					// forward delta. With one, the full content is read back from the validation
					// release.
					if(r.ReleaseValidateId == Guid.Empty)
					{
						// Real work here : create a new backward delta
						vOldStr.Seek(0, SeekOrigin.Begin);
						delta0.Seek(0, SeekOrigin.Begin);
						using(vNewStr = DbManager.GetContentById(tr, r.Id))
						{
							vNewStr.Seek(0, SeekOrigin.Begin);
							engine.Patch(vOldStr, vNewStr, delta0);
							vNewStr.Close();
						}
					}
					else
					{
						// Use the already computed Validation Document (faster)
						GetReleaseContentFromDescStorage(tr, delta0, d, r.ReleaseValidateId);
					}
					
					delta0.Flush();
					// The rebuilt version must match both the announced size and the MD5 signature
					// before anything is stored. Otherwise an InvalidDataException aborts, and the
					// finally cleans up.
					if(delta0.Length != r.DocumentSize)
					{
						throw new InvalidDataException("invalid_rebuild_v_size: " + delta0.Length + "/" + r.DocumentSize);
					}
					string releaseSign = MD5Signature.Process(delta0);
					if(releaseSign != r.DocumentSignature)
						throw new InvalidDataException("invalid_rebuild_v_md5: " + releaseSign + "/" + r.DocumentSignature);
					
					vOldStr.Seek(0, SeekOrigin.Begin);
					delta0.Seek(0, SeekOrigin.Begin);
					// The backward delta is computed from the rebuilt new version (delta0) back to
					// the base content. Its result size is then checked against the base length
					// before it is stored.
					using(Stream delta = DbManager.GetNewContentStream(tr, newDoc, false))
					{
						releaseSign = ComputeReleaseXDelta(delta0, vOldStr, delta);
						newSize = delta.Length;
						
						// Check
						delta.Seek(0, SeekOrigin.Begin);
						engine = DeltaServiceSingleton.Get();
						long patchResultSize = engine.GetResultSizeFromPatch(delta);
						if(patchResultSize != vOldStr.Length)
						{
							Trace.WriteLine("!>incompatible sizes: " + patchResultSize + "/" + vOldStr.Length);
							throw new InvalidDataException("incompatible sizes: " + patchResultSize + "/" + vOldStr.Length);
						}
						delta.Close();
					}
					DbManager.AddContent(tr, newDoc, releaseSign, (int)newSize);
					r.BackwardDeltaId = newDoc;
					delta0.Close();
				}
				vOldStr.Close();
				
				// When the reference does not move, the rebuilt full copy held in the temporary
				// stream is thrown away. Only the new backward delta is kept.
				if(!changeReference)
				{
					DbManager.RemoveTmpContentStream(rV0.BackwardDeltaId);
					r.IsEarly = false;
					r.IsComplete = true;
					os.Save(tr, r);
					applyComplete = true;
					return true;
				}

				// From here on the received release takes over the reference. The temporary full
				// copy written into delta0 replaces the stored reference content, so oldSize must
				// be the full document size and not the delta size.
				oldSize = r.DocumentSize;
				
				// Reference transfer
				DbManager.ReplaceWithTmpContentStream(rV0.BackwardDeltaId);
				DbManager.AddContent(tr, rV0.BackwardDeltaId, r.DocumentSignature, (int)oldSize);
				r.Characteristics |= RelCharact.Reference;
				oldRef.Characteristics &= ~RelCharact.Reference;
				r.IsEarly = false;
				r.IsComplete = true;
				os.Save(tr, oldRef);
				os.Save(tr, r);
				applyComplete = true;
				
				// Check to see the up to date is in the disk (if it's not a [g]old one)
				if(!d.IsInSEFolder() &&
					r.Id == d.ReleaseId &&							// Should be a Final release...
					!d.IsCheckOutByPeer(Data.PeerId))
				{
					string totalMv0Sign = d.GetDiskSignature();


					bool doSynchrone = (totalMv0Sign != null && totalMv0Sign == d.Signature);
					if(d.AuthorId == Data.PeerId)
					{
						// Les .new ou documents devenus privés ne doivent pas être écrasés
						if(!File.Exists(d.FullPath))
							doSynchrone = true;
						else
						{
							// Le fichier doit toujours contenir la dernière version reçue
							doSynchrone = doSynchrone || realBase.DocumentSignature == totalMv0Sign;
						}
					}

					if(doSynchrone)
                        FileSystemManager.SaveLatestReleaseOnFS(d, false);
					else
					{
						string m = "\n {0} was modified on the disk ({1}), so it cannot be updated to release {2} (v{3})\n";
						Trace.WriteLine(string.Format(m, d.Id, d.FullPath, r.Id, r.Sequence));
					}
				}
			}
			finally
			{
				// On failure the temporary full copy and the partly written delta are removed. On
				// success with a reference change, the flags are checked again so that exactly one
				// of r and oldRef keeps Reference.
				if(!applyComplete)
				{
					DbManager.RemoveTmpContentStream(rV0.BackwardDeltaId);
					DbManager.CleanNewFailedContent(newDoc);
				}
				else if(changeReference)
				{
					if((r.Characteristics & RelCharact.Reference) != RelCharact.Reference)
					{
						Trace.WriteLine("!> Reference not changed for " + r.Id);
						r.Characteristics |= RelCharact.Reference;
						r.IsEarly = false;
						r.IsComplete = true;
						os.Save(tr, r);
					}
					if((oldRef.Characteristics & RelCharact.Reference) == RelCharact.Reference)
					{
						Trace.WriteLine("!> Reference not removed from " + oldRef.Id + " for " + r.Id);
						oldRef.Characteristics &= ~RelCharact.Reference;
						os.Save(tr, oldRef);
					}
				}
			}

			return true;
		}
		
		internal static void GetReleaseContent(Stream c, Guid did, Guid rid)
		{
			GetReleaseContent(null, c, did, rid);
		}

		internal static void GetReleaseContent(IDbTransaction tr, Stream c, Guid did, Guid rid)
		{
			Assert.WriteStream(c);
			
			Document d = os.Load(tr, typeof(Document), did) as Document;
			if(d == null)
				throw new InvalidStateException();
			
			if((d.Characteristics & DocCharact.DescVersioning) == DocCharact.DescVersioning)
			{
				GetReleaseContentFromDescStorage(tr, c, d, rid);
			}
			else
			{
				GetReleaseContentFromV0Storage(tr, c, d, rid);
			}
		}
		
		public static IRelease GetLastCompleteRelease(IDbTransaction tr, Guid did)
		{
			Document d = os.Load(tr, typeof(Document), did) as Document;
			if(d == null)
				throw new InvalidStateException();

			Release rLC = null;
			int maxseq = -1;

			lock(d)
			{
				if((d.Characteristics & DocCharact.DescVersioning) == DocCharact.DescVersioning)
				{
					foreach(IRelease iR in d.ReleaseHistory)
					{
						Release r = (Release) iR;
						
						if(r.Sequence > maxseq && !r.IsDeleted && IsReleaseComplete(r))
						{
							maxseq = r.Sequence;
							rLC = r;
						}
					}
				}
				else
				{
					foreach(IRelease iR in d.ReleaseHistory)
					{
						Release r = (Release) iR;
						
						if(r.Sequence == 0 && !r.IsComplete)
							return null;
						
						if(!r.IsComplete)
							break;
						
						rLC = r;
					}
				}
			}

			return rLC;
		}

		public static void BeforeReleaseDeletion(IDbTransaction tr, Document d, Release r)
		{
			// d.Release is reinitialised from the database content when the release is deleted
			if(d == null)
				throw new Exception("document_not_linked");

			bool isDescVersioningDoc = (d.Characteristics & DocCharact.DescVersioning) == DocCharact.DescVersioning;

			if(!isDescVersioningDoc)
				return;

			if(r.BackwardDeltaId == Guid.Empty)
				return;

			if((r.Characteristics & RelCharact.Reference) == RelCharact.Reference)
			{
				/*        /-+--
				 *       / to be deleted
				 *  --- /
				 *      \ --
				 *       \________
				 */

				List<IRelease> dependents = d.GetDependentReleases(r);
				
				foreach(Release dR in dependents)
				{
					// Dependents are applied before the reference is moved, so their backward
					// deltas exist against the current content.
					ApplyReceivedVersion(tr, d, null, dR);
					os.Save(tr, dR);
				}

				// If we don't subscribe the whole doc, even after the deletion of this Release, we might have dependent release that will not be updated by the common operation "ApplyDeletionOnDependentReleases"
				if((r.Characteristics & RelCharact.Reference) == RelCharact.Reference)
				{
					PrepareReferenceReleaseDeletion(tr, d, r);
				}
			}
		}

		private static void PrepareReferenceReleaseDeletion(IDbTransaction tr, Document d, Release r)
		{
			Release rV0;

			Trace.WriteLine("(!)>PrepRefRelDel: " + r.Id + " of " + d.Id);
			rV0 = GetRealBaseRelease(tr, r);
			
			if(rV0 == null || rV0.IsEarly || !IsReleaseComplete(rV0))
			{
				Trace.WriteLine("!>CntDelRel: " + (rV0 == null ? "null" : rV0.IsEarly ? "Early" : "NotEarly") + " / " + r.BackwardDeltaId);
				throw new Exception("Error.DeletingRefRelease");
			}
			
			// Create a local copy of document0
			Release rV0Root = os.Load(tr, typeof(Release), d.Id) as Release;
			
			try
			{
				// 2 step replace to ensure integrity of the release even when there is a server crash.
				using(Stream buffout = DbManager.GetTmpContentStream(rV0Root.BackwardDeltaId))
				{
					GetReleaseContentFromDescStorage(tr, buffout, d, rV0.Id);
					
					buffout.Flush();
					buffout.Close();
				}
				DbManager.ReplaceWithTmpContentStream(rV0Root.BackwardDeltaId);
			}
			catch(Exception e)
			{
				DbManager.RemoveTmpContentStream(rV0Root.BackwardDeltaId);
				throw e;
			}
			
			try
			{
				// Now that we are absolutly sure the release content is here, we can
				//  change the characteristics of the relases
				r.Characteristics &= ~RelCharact.Reference;
				rV0.Characteristics |= RelCharact.Reference;
				
				os.Save(tr, r);
				os.Save(tr, rV0);
			}
			catch(Exception e)
			{
				Trace.WriteLine("!> Critical Error: ref on disk is " + rV0.Id + " but in db still " +
					r.Id + "(" + ((r.Characteristics & RelCharact.Reference) != 0) + ")");
				throw e;
			}
		}


		public static void CompleteReleaseDeletion(IDbTransaction tr, Document d, Release r)
		{
			// d.Release can be reinitialised from the database when the release is deleted.
			if(d == null)
				throw new Exception("document_not_linked");

			bool isDescVersioningDoc = (d.Characteristics & DocCharact.DescVersioning) == DocCharact.DescVersioning;

			if(isDescVersioningDoc)
			{
				// A release without a backward delta is a core release, so its own content is
				// destroyed outright.
				if(r.BackwardDeltaId == Guid.Empty)
				{
					List<IRelease> children = d.GetAllChildReleases(r);

					foreach(IRelease c in children)
					{
						// Can be actually a 'not impossible' situation that some releases are still in medium states
						// DBRel.Cd == Complete? Cancel this part + update anyway (Inconsistency)
						if(c.IsComplete)
						{
							Trace.WriteLine("(!)> CR " + c.Id + " complete but delete " + r.Id);
						}
					}
					
					// Core release
					// Advise : No check on the children releases: One could try
					// to call this API for a whole document (Ouille-Boum)
					DbManager.DestroyContent(tr, r.Id);
				}
				else
				{
					if((r.Characteristics & RelCharact.Reference) == RelCharact.Reference)
					{
						Trace.WriteLine("!> CRD: DelRefRel");
						throw new InvalidReplayContextException("Error.CannotDeleteRefRelease",
							new Test(() => (r.Characteristics & RelCharact.Reference) != RelCharact.Reference)
							);
					}
					
					Release realBase = GetRealBaseRelease(tr, r);
					if(realBase == null || realBase.IsEarly)
					{
						throw new InvalidReplayContextException("Error.Delete.EarlyBR", realBase != null && realBase.IsEarly ? new Test(() => realBase.IsEarly) : null);
					}
					if(!IsReleaseComplete(realBase))
					{
						// Still apply the operation (? This is a misbehavior)
						// But don't stop the deletion
						Trace.WriteLine("(!)> CRD: Incomplete BR: " + realBase.Id);
					}
					else
					{
						ApplyDeletionOnDependentReleases(tr, d, realBase, r);
						
						// Release is still in DB, but the content is deleted
						r.BackwardDeltaId = Guid.Empty;
					}
				}
			}
			else
			{
				// In v0.9 the Validation content is transient
				if(r.ReleaseValidateId != Guid.Empty)
				{
					IRelease rV1 = r.ReleaseValidated;
					if(rV1 != null && !rV1.IsEarly && rV1.IsDeleted)
						DbManager.DestroyContent(tr, r.ReleaseValidateId);
				}
				else
				{
					// Content is destroyed only when no other release names this one as its
					// validation.
					ArrayList content = new ArrayList();
					os.FindObjects(content, null, typeof(Release), false, true, false, new string[] { "fk_release_val_id=@rid" }, new object[] { r.Id });
					if(content.Count == 0)
					{
						DbManager.DestroyContent(tr, r.Id);
					}
				}
			}
		}
		
		private static void ApplyDeletionOnDependentReleases(IDbTransaction tr, Document d, Release br, Release r)
		{
			// baseDeltaId est un Guid.empty en cas de mise à jour du SSI
			Guid base0RSrc = r.BaseDeltaId == Guid.Empty ? r.BaseReleaseId : r.BaseDeltaId;

			if(base0RSrc != br.Id)  // SSI Issue (Wrong model value)
			{
				Trace.WriteLine("!> Deletion of " + r.Id + ": invalid baseDeltaId: " + base0RSrc + "/" + br.Id);
			}

			// Each complete dependent gets a new backward delta toward br. If it holds
			// full-release content it also gets a new forward delta from br. Its BaseDeltaId is
			// then set to br.
			Stream buff0 = new MemoryStream((int)br.DocumentSize);

			try
			{
				GetReleaseContentFromDescStorage(tr, buff0, d, br.Id);

				List<IRelease> fwdRel = d.GetDependentReleases(r);

				foreach(Release iR in fwdRel)
				{
					Trace.WriteLine("(!)> ADelODR: " + iR.Id + " from " + r.Id + " to " + br.Id);

					if(!iR.IsComplete)
					{
						continue;
					}

					Stream buff1 = new MemoryStream((int)iR.DocumentSize);

					try
					{
						GetReleaseContentFromDescStorage(tr, buff1, d, iR.Id);
						
						buff0.Seek(0, SeekOrigin.Begin);
						buff1.Seek(0, SeekOrigin.Begin);
						string releaseSign;
						long oldSize, newSize;

						// 1
						using(Stream delta = DbManager.GetNewContentStream(tr, iR.BackwardDeltaId))
						{
							releaseSign = ComputeReleaseXDelta(buff1, buff0, delta);
							delta.Flush();
							oldSize = delta.Length;

							// Check
							delta.Seek(0, SeekOrigin.Begin);
							IDeltaService engine = DeltaServiceSingleton.Get();
							long patchResultSize = engine.GetResultSizeFromPatch(delta);
							if(patchResultSize != buff0.Length)
							{
								Trace.WriteLine("!>incompatible sizes bwd: " + patchResultSize + "/" + buff0.Length);
								throw new InvalidDataException("incompatible sizes: " + patchResultSize + "/" + buff0.Length);
							}

							delta.Close();
						}

						DbManager.AddContent(tr, iR.BackwardDeltaId, releaseSign, (int)oldSize);

						// 2 cases. (complete : delta and not the last release)
						if(iR.ReleaseValidateId == Guid.Empty)
						{
							// The release has a full release content. Update the delta content.
							buff0.Seek(0, SeekOrigin.Begin);
							buff1.Seek(0, SeekOrigin.Begin);
							// 2
							using(Stream delta = DbManager.GetNewContentStream(tr, iR.Id))
							{
								releaseSign = ComputeReleaseXDelta(buff0, buff1, delta);
								delta.Flush();
								newSize = delta.Length;

								// Check
								delta.Seek(0, SeekOrigin.Begin);
								IDeltaService engine = DeltaServiceSingleton.Get();
								long patchResultSize = engine.GetResultSizeFromPatch(delta);
								if(patchResultSize != buff1.Length)
								{
									Trace.WriteLine("!>incompatible sizes fwd: " + patchResultSize + "/" + buff1.Length);
									throw new InvalidDataException("incompatible sizes: " + patchResultSize + "/" + buff1.Length);
								}

								delta.Close();
							}
							DbManager.AddContent(tr, iR.Id, releaseSign, (int)newSize);
							iR.Size = newSize;
						}
	
						// Update the relations in the DB
						iR.BaseDeltaId = br.Id;

						os.Save(tr, iR);
					}
					finally
					{
						buff1.Close();
					}
				}
				
				// No dependents means no release will ever use this backward delta again.
				if(fwdRel.Count == 0)
				{
					// The release was the last release on the server.
					// No more releases will use backward delta of this release. Never.
					r.Characteristics |= RelCharact.LastRelease;
				}

				DbManager.DestroyContent(tr, r.Id);
				DbManager.DestroyContent(tr, r.BackwardDeltaId);
			}
			finally
			{
				buff0.Close();
			}
		}
		
		public static void CreateNewRelease(IDbTransaction tr, IPeer pc, Document d, string docSign, IRelease br,
			Guid rid, string comment, Stream c, out int rsize, out Guid bckid)
		{
			bckid = Guid.NewGuid();

			bool isDescVersioningDoc = (d.Characteristics & DocCharact.DescVersioning) == DocCharact.DescVersioning;
			
			if(isDescVersioningDoc)
			{
				SaveNewDescReleaseContent(tr, rid, (Release)br, bckid, d, c, out rsize);
			}
			else
			{
				SaveNewV0ReleaseContent(tr, rid, d, c, out rsize);
			}
		}
		
		public static bool CanOpenRelease(Release r)
		{
			if(r == null)
				return false;
			
			Document d = r.Document as Document;

			if(d == null)
				return false;

			bool isDescVersioningDoc;
			lock(d)
			{
				isDescVersioningDoc = (d.Characteristics & DocCharact.DescVersioning) == DocCharact.DescVersioning;

				if(isDescVersioningDoc)
				{
					if(!r.IsComplete || r.IsDeleted)
						return false;

					if(IsReleaseComplete(r))
						return true;
					else
					{
						Trace.WriteLine("!> CO Release Incomplete => Try to complete");
						return TryComplete(null, d, r);
					}
				}
				else
				{
					Release rV0 = os.Load(null, typeof(Release), d.Id) as Release;
					return r.IsComplete && rV0 != null && rV0.IsComplete;
				}
			}
		}

		#endregion

		#region Private methods

		#region Util methods

		/// <summary>
		/// Compute the delta from two streams and return the signature of the delta.
		/// </summary>
		/// <param name="oldStr">The stream of the reference release</param>
		/// <param name="newStr">The stream of the current release</param>
		/// <param name="patch">The stream of the delta to create</param>
		private static string ComputeReleaseXDelta(Stream oldStr, Stream newStr, Stream patch)
		{
			IDeltaService engine;
			Assert.IsValid(engine = DeltaServiceSingleton.Get());
			
			if(oldStr.Position != 0)
				oldStr.Seek(0, SeekOrigin.Begin);
			if(newStr.Position != 0)
				newStr.Seek(0, SeekOrigin.Begin);
			if(patch.Position != 0)
				patch.Seek(0, SeekOrigin.Begin);

			// Create backward delta
			engine.ComputeDelta(oldStr, newStr, patch);

			return MD5Signature.Process(patch);
		}

		#endregion

		private static void GetReleaseContentFromDescStorage(IDbTransaction tr, Stream c, Document d, Guid rid)
		{
			Release rV0 = os.Load(tr, typeof(Release), d.Id) as Release;
			if(rV0 == null || rV0.BackwardDeltaId == Guid.Empty)
			{
				throw new Exception("Error.V0Incomplete " + (rV0 == null ? Guid.Empty : rV0.BackwardDeltaId));
			}

			Release r = os.Load(tr, typeof(Release), rid) as Release;
			// A deleted release has no content of its own, so the nearest non-deleted ancestor is
			// read instead.
			while(r != null && r.IsDeleted)
			{
				r = os.Load(tr, typeof(Release), r.BaseReleaseId) as Release;
			}

			if(r == null || !r.IsComplete || !IsReleaseComplete(r))
			{
				if(r != null && r.IsComplete)
				{
					Trace.WriteLine("!> Release Incomplete => Try to complete");
					if(!TryComplete(null, d, r))
					{
						throw new Exception("Error.ReleaseIncomplete");
					}
				}
				else
					throw new Exception("Error.ReleaseIncomplete");
			}

			if((r.Characteristics & RelCharact.Reference) == RelCharact.Reference)
			{
				DbManager.LoadContentById(tr, rV0.BackwardDeltaId, c);
			}
			else
			{
				List<IRelease> fwdChain = GetReleasesChain(d, r);
				
				if(fwdChain == null)
				{
					throw new InvalidDataException("invalid_releases_chain");
				}

				// A chain that does not start at the reference, or holds only the release itself,
				// is rebuilt through the conflict path from a common ancestor instead.
				if(fwdChain.Count < 2 || (((Release)fwdChain[0]).Characteristics & RelCharact.Reference) != RelCharact.Reference)
				{
					if((((Release)fwdChain[0]).Characteristics & RelCharact.InConflict) != RelCharact.InConflict)
						Trace.WriteLine("?> Get '" + fwdChain[0].Id + "' not based on reference release chain and Not in conflict");
					GetConflictRelease(tr, d, rV0, r, c);
					return;
				}

				// Deleted entries are dropped. An entry whose validation release is next in the
				// chain is dropped too, because the validation holds the full content. The index
				// is not decremented in that case, so the next entry is checked at the same
				// position.
				for(int i = 0 ; i < fwdChain.Count; i++)
				{
					// Bug #2937
					// Patch the double Reference bug if encounted
					if(fwdChain[i].IsDeleted)
					{
						fwdChain.RemoveAt(i);
						i--;
					}
					// There is no point to go into a release without knowing the validation
					else if(i < fwdChain.Count - 1 &&
							fwdChain[i].ReleaseValidateId == fwdChain[i + 1].Id
							&& !fwdChain[i + 1].IsDeleted)
					{
						fwdChain.RemoveAt(i);
					}
				}
				
				// The chain reduced to one release whose content is r itself: the reference
				// content is returned directly.
				if(fwdChain.Count == 1 && fwdChain[0].ReleaseContentId == r.Id)
				{
					if((r.Characteristics & RelCharact.Reference) != RelCharact.Reference && !IsReferenceRelease(d, r))
						throw new Exception("cannot_open_ref_rel");

					// Yes, the desired as well is ont base (this is a final and first release)
					DbManager.LoadContentById(tr, rV0.BackwardDeltaId, c);
					return;
				}
				
				// Verify that all the releases are complete and have a correct back delta
				foreach(Release fwdR in fwdChain)
				{
					if(!fwdR.IsComplete || fwdR.BackwardDeltaId == Guid.Empty)
					{
						GetConflictRelease(tr, d, rV0, r, c);
						return;
					}
				}
				
				IDeltaService engine = DeltaServiceSingleton.Get();
				MemoryStream memBuff0 = null;
				MemoryStream memBuff1 = null;
				
				// Two intermediate buffers are needed only when there are at least two
				// intermediate results. A chain of 2 patches straight into c, a chain of 3 needs
				// memBuff0, and a chain of 4 or more needs both.
				if(fwdChain.Count > 2)
					memBuff0 = new MemoryStream();
				if(fwdChain.Count > 3)
					memBuff1 = new MemoryStream();
				try
				{
					// The first chain entry must be the reference, either by flag or by being the
					// content of the flagged release.
					if((((Release)fwdChain[0]).Characteristics & RelCharact.Reference) != RelCharact.Reference
						&& !IsReferenceRelease(d, fwdChain[0]))
						throw new Exception("invalid_ref_rel");

					Stream bBuff = DbManager.GetContentById(tr, rV0.BackwardDeltaId);

					try
					{
						for(int i = 0; i < fwdChain.Count-1; i++)
						{
							using(Stream cBuff = DbManager.GetContentById(tr, ((Release)fwdChain[i]).BackwardDeltaId))
							{
								if(cBuff == null)
									throw new InvalidDataException("delta_null_for " + fwdChain[i].ReleaseContentId);

								// The last delta in the chain patches straight into the caller's
								// stream. Earlier steps swap between memBuff0 and memBuff1, so a
								// patch never reads and writes the same buffer. Example: with 4
								// releases in the chain there are 3 patches, reference→memBuff0,
								// memBuff0→memBuff1, memBuff1→c.
								if(i == fwdChain.Count-2)
									engine.Patch(bBuff, cBuff, c);
								else if(bBuff == memBuff0)
								{
									memBuff1.Seek(0, SeekOrigin.Begin);
									memBuff1.SetLength(0);
									engine.Patch(bBuff, cBuff, memBuff1);
									bBuff = memBuff1;
								}
								else if(bBuff == memBuff1)
								{
									memBuff0.Seek(0, SeekOrigin.Begin);
									memBuff0.SetLength(0);
									engine.Patch(bBuff, cBuff, memBuff0);
									bBuff = memBuff0;
								}
								else
								{
									engine.Patch(bBuff, cBuff, memBuff0);
									bBuff.Dispose();
									bBuff = memBuff0;
								}

								cBuff.Close();
							}
						}
					}
					finally
					{
						// Dispose whichever stream is current and null the matching buffer field,
						// so the outer finally does not dispose it twice.
						if(bBuff != null)
						{
							bBuff.Dispose();
							if(bBuff == memBuff0)
								memBuff0 = null;
							if(bBuff == memBuff1)
								memBuff1 = null;
						}
					}
				}
				finally
				{
					if(memBuff0 != null)
						memBuff0.Dispose();
					if(memBuff1 != null)
						memBuff1.Dispose();
				}
			}
			
			c.Flush();
			// Every rebuild path must produce exactly DocumentSize bytes in the caller's stream.
			if(c.Length != r.DocumentSize)
			{
				Trace.WriteLine("!> GRCFDS [" + r.Id + "] invalid_size: " + c.Length + "/" + r.DocumentSize);
				throw new InvalidDataException("Error.InvalidSize");
			}
		}
		
		private static void GetConflictRelease(IDbTransaction tr, Document d, Release rV0, Release r, Stream c)
		{
			List<IRelease> lastComplete = GetReleasesChain(d, rV0);
			List<IRelease> fwdChain = new List<IRelease>();
			fwdChain.Add(r);
			Release newRel = r;
			// Climbs base links from r, falling back to the validation release when a base is
			// unusable, until it reaches a non-deleted release on the reference chain of rV0. The
			// list is then reversed so it runs from ancestor to r.
			while(true)
			{
				if(newRel.BaseReleaseId == Guid.Empty)
					throw new Exception("forward_chain_not_found");
				Release releaseBase = os.Load(tr, typeof(Release), newRel.BaseReleaseId) as Release;
				if(releaseBase == null || releaseBase.IsEarly || !releaseBase.IsComplete && !releaseBase.IsDeleted)
				{
					if(newRel.ReleaseValidateId == Guid.Empty)
						throw new Exception("conflict_release_incomplete");
					releaseBase = os.Load(tr, typeof(Release), newRel.ReleaseValidateId) as Release;
					if(releaseBase == null || releaseBase.IsEarly || !releaseBase.IsComplete && !releaseBase.IsDeleted)
						throw new Exception("val_release_incomplete");
				}
				
				fwdChain.Add(releaseBase);
				
				if(!releaseBase.IsDeleted && lastComplete.Contains(releaseBase))
				{
					// We have found the common ancestor.
					break;
				}
				newRel = releaseBase;
			}

			fwdChain.Reverse();
			
			GetDescConflictVersion(tr, d, fwdChain, c);
		}
			
		/// <summary>
		/// A release also counts as the reference when the flagged release stores its content.
		/// </summary>
		private static bool IsReferenceRelease(Document d, IRelease r)
		{
			if((r.Characteristics & RelCharact.Reference) == RelCharact.Reference)
				return true;

			List<IRelease> rels = d.ReleaseHistory;
			for(int i=rels.Count-1; i >= 0; i--)
			{
				if((((Release)rels[i]).Characteristics & RelCharact.Reference) == RelCharact.Reference
					&& ((Release)rels[i]).ReleaseContentId == r.Id)
					return true;
			}
			return false;
		}
		
		internal static Release GetReferenceRelease(Document d)
		{
			List<IRelease> rels = d.ReleaseHistory;
			for(int i=rels.Count-1; i >= 0; i--)
			{
				if((((Release)rels[i]).Characteristics & RelCharact.Reference) == RelCharact.Reference)
					return rels[i] as Release;
			}
			return null;
		}
		
		private static List<IRelease> GetReleasesChain(Document d, Release r)
		{
			List<IRelease> rels = d.ReleaseHistory;
			List<IRelease> chain = new List<IRelease>();
			if((r.Characteristics & RelCharact.Reference) == RelCharact.Reference)
				return chain;
			
			// The reference release : last release where the references bit is true
			Release actual;

			Release evenOldReleaseRef = GetReferenceRelease(d);
			if(evenOldReleaseRef == null)
				throw new Exception("no_ref_release");

			actual = evenOldReleaseRef;
			chain.Add(actual);
			int pos = rels.Count-1;
			// Climbs from the current reference through base links until r or the root (whose id
			// equals the document id) is reached. The search position only moves toward older
			// entries, so each entry of the history is visited at most once.
			while(actual.Id != r.Id
				&& actual.Id != d.Id)
			{
				// Could happens during --d-- operation ... (really?)
				while(pos >= 0 && (((Release)rels[pos]).Id != actual.BaseReleaseId))
					pos--;
				
				if(pos < 0)
				{
					// Cannot climb up anymore
					// This implies that base release of the reference release is Left.
					// In this case the search has to be tried from the base of the last release
					// rV0 is in both case the last root release
					break;
				}

				actual = rels[pos] as Release;

				chain.Add(actual);
			}

			// If r was not reached, the chain holds only r. Callers treat a chain of fewer than 2
			// entries as a conflict case.
			if(actual.Id != r.Id)
			{
				// Prospective has failed. Return a chain with only the release.
				// This is a corner case (that articicial way to manage misrelias)
				chain.Clear();
				chain.Add(r);
				return chain;
			}

			// Base release update
			for(int i = 0; i < chain.Count; i++)
			{
				// Entries between a release and its validation, or its delta base, are cut out,
				// since the content can be taken directly from that point.
				if(chain[i].ReleaseValidateId != Guid.Empty && chain[i].ReleaseValidated != null
					&& !chain[i].ReleaseValidated.IsDeleted)
				{
					// Complexe Case: should be taken into account if a validation exist
					// Same remark as before
					int valI = chain.IndexOf(chain[i].ReleaseValidated);

					if(valI > 0 && !chain[i].IsDeleted)
					{
						for(int j = i+1; j < valI; j++)
							chain.RemoveAt(i+1);
					}
				}
				else if(((Release)chain[i]).BaseDeltaId != Guid.Empty)
				{
					// Case ...
					Guid bdrid = ((Release)chain[i]).BaseDeltaId;

					int bdrIndex = chain.FindIndex(delegate(IRelease rel){return rel.Id == bdrid;});

					if(bdrIndex > 0)
					{
						for(int j = i+1; j < bdrIndex; j++)
							chain.RemoveAt(i+1);
					}
				}
			}

			return chain;
		}

		private static void GetDescConflictVersion(IDbTransaction tr, Document d, List<IRelease> fwdChain, Stream c)
		{
			// Walks backwards. A release with a validation is replaced by its validated full
			// image, and the entries that image already covers are removed. The chain then starts
			// at the nearest full content.
			for(int i = fwdChain.Count - 1; i >= 0; i--)
			{
				if(fwdChain[i].IsDeleted)
				{
					fwdChain.RemoveAt(i);
					continue;
				}

				if(fwdChain[i].ReleaseValidateId != Guid.Empty)
				{
					// The release content is lighten by an image of the wholed content
					fwdChain[i] = fwdChain[i].ReleaseValidated;

					// Remove the all wasted content
					for(int j = i-1; j >= 0; j--)
					{
						// We can be certain the whole image update is from i to j excluded 
						if(fwdChain[j].Id == fwdChain[i].Id)
						{
							// The first delta version used to create this image
							fwdChain.RemoveAt(j);
							if(i == fwdChain.Count)
								i--;
							break;
						}

						fwdChain.RemoveAt(j);
						if(i == fwdChain.Count)
							i--;
					}

					// Update the index position
					i++;
				}
				else if(((Release)fwdChain[i]).BaseDeltaId != Guid.Empty)
				{
					// There is no point to go into a release without knowing the base delta source

					// Find the i index of the source value
					Guid rel = ((Release)fwdChain[i]).BaseDeltaId;

					for(int j = i-1; j >= 0; j--)
					{
						// We can be certain the whole image update is from i to j excluded 
						if(fwdChain[j].Id == rel)
						{
							break;
						}

						fwdChain.RemoveAt(j);
						i--;
					}
				}
			}

			Release r0t = fwdChain[0] as Release;
			
			if(fwdChain.Count == 1)
			{
				GetReleaseContentFromDescStorage(tr, c, d, r0t.Id);
			}
			else
			{
				IDeltaService engine = DeltaServiceSingleton.Get();
				
				MemoryStream memBuff0 = null;
				MemoryStream memBuff1 = null;
				
				if(fwdChain.Count-1 > 1)
					memBuff0 = new MemoryStream();
				if(fwdChain.Count-1 > 2)
					memBuff1 = new MemoryStream();
				
				try
				{
					using(MemoryStream buff0 = new MemoryStream((int)r0t.DocumentSize))
					{
						GetReleaseContentFromDescStorage(tr, buff0, d, r0t.Id);
						
						buff0.Seek(0, SeekOrigin.Begin);
						Stream bBuff = buff0;
						
						try
						{
							for(int i = 1; i < fwdChain.Count; i++)
							{
								using(Stream cBuff = DbManager.GetContentById(tr, ((Release)fwdChain[i]).Id))
								{
									if(cBuff == null)
										throw new InvalidDataException("delta_null_for " + fwdChain[i].Id);
									
									if(i == fwdChain.Count-1)
										engine.Patch(bBuff, cBuff, c);
									else if(bBuff == memBuff0)
									{
										memBuff1.Seek(0, SeekOrigin.Begin);
										memBuff1.SetLength(0);
										engine.Patch(bBuff, cBuff, memBuff1);
										bBuff = memBuff1;
									}
									else if(bBuff == memBuff1)
									{
										memBuff0.Seek(0, SeekOrigin.Begin);
										memBuff0.SetLength(0);
										engine.Patch(bBuff, cBuff, memBuff0);
										bBuff = memBuff0;
									}
									else
									{
										engine.Patch(bBuff, cBuff, memBuff0);
										bBuff.Dispose();
										bBuff = memBuff0;
									}

									cBuff.Close();
								}
							}
						}
						finally
						{
							if(bBuff != null)
							{
								bBuff.Dispose();
								if(bBuff == memBuff0)
									memBuff0 = null;
								if(bBuff == memBuff1)
									memBuff1 = null;
							}
						}
					}
				}
				finally
				{
					if(memBuff0 != null)
						memBuff0.Dispose();
					if(memBuff1 != null)
						memBuff1.Dispose();
				}
			}
		}
		
		/// <summary>
		/// Save a release delta content based on the expected backwardsDeltaId and the base used
		/// for the generation of the delta
		/// </summary>
		/// <param name="t"></param>
		/// <param name="rid"></param>
		/// <param name="br"></param>
		/// <param name="bckId"></param>
		/// <param name="d"></param>
		/// <param name="c"></param>
		/// <param name="rsize"></param>
		private static void SaveNewDescReleaseContent(IDbTransaction t, Guid rid,
			Release br, Guid bckId, Document d, Stream c,
			out int rsize)
		{
			// The step flags tell the finally which new contents were started, so a failure
			// removes only those. The root's temporary content is always cleaned.
			bool step1 = false;
			bool step2 = false;
			bool completed = false;
			rsize = -1;

			Release v0 = os.Load(t, typeof(Release), d.Id) as Release;

			if(v0 == null || v0.BackwardDeltaId == Guid.Empty || !IsReleaseComplete(br))
				throw new Exception("invalid_br");
			
			try
			{
				string releaseSign;

				int bckSize;
				
				Stream vOldStr;
				if((br.Characteristics & RelCharact.Reference) == RelCharact.Reference)
				{
					vOldStr = DbManager.GetContentById(t, v0.BackwardDeltaId);
					if(vOldStr == null)
						throw new Exception("base_release_not_found");
				}
				else
				{
					// Maybe a more cleaver backwards delta could be done (with a windows that fit the release size)
					Debug.WriteLine("~> Save a Release in conflict: " + rid + " of " + d.Id);
					vOldStr = new MemoryStream((int)br.DocumentSize);
					GetReleaseContentFromDescStorage(t, vOldStr, d, br.Id);
					vOldStr.Seek(0, SeekOrigin.Begin);
				}

				using(vOldStr)
				{
					// Forward delta base→new is stored under the release id. The backward delta
					// new→base is stored under bckId.
					using(Stream ftrg = DbManager.GetNewContentStream(t, rid))
					{
						releaseSign = ComputeReleaseXDelta(vOldStr, c, ftrg);
						ftrg.Flush();
						step1 = true;
						rsize = (int)ftrg.Length;
						ftrg.Close();
					}
					
					DbManager.AddContent(t, rid, releaseSign, rsize);

					vOldStr.Seek(0, SeekOrigin.Begin);
					c.Seek(0, SeekOrigin.Begin);
					using(Stream ftrg = DbManager.GetNewContentStream(t, bckId))
					{
						releaseSign = ComputeReleaseXDelta(c, vOldStr, ftrg);
						ftrg.Flush();
						step2 = true;
						bckSize = (int)ftrg.Length;
						ftrg.Close();
					}
					
					DbManager.AddContent(t, bckId, releaseSign, bckSize);
					vOldStr.Close();
				}

				// The full new content becomes the root's content, written first to a temporary
				// stream and then swapped in. The previous reference then loses its flag, which
				// leaves the new release as the content holder.
				using(Stream tmp = DbManager.GetTmpContentStream(v0.BackwardDeltaId))
				{
					c.Seek(0, SeekOrigin.Begin);
					byte[] bytes = new byte[8192];
					int rd;
					while((rd = c.Read(bytes, 0, bytes.Length)) > 0)
					{
						tmp.Write(bytes, 0, rd);
					}
					tmp.Flush();
					bckSize = (int)tmp.Length;
					releaseSign = MD5Signature.Process(tmp);
					tmp.Close();
				}
				
				DbManager.AddContent(t, v0.BackwardDeltaId, releaseSign, bckSize);
				DbManager.ReplaceWithTmpContentStream(v0.BackwardDeltaId);

				Release refr = GetReferenceRelease(d);
				if(refr != null)
				{
					refr.Characteristics &= ~RelCharact.Reference;
					os.Save(t, refr);
				}

				completed = true;
			}
			finally
			{
				if(!completed)
				{
					if(step1)
						DbManager.CleanNewFailedContent(rid);
					if(step2)
						DbManager.CleanNewFailedContent(bckId);
					DbManager.RemoveTmpContentStream(v0.BackwardDeltaId);
				}
			}
		}
		
		private static Release GetRealBaseRelease(IDbTransaction tr, Release r)
		{
			Release br = os.Load(tr, typeof(Release), r.BaseReleaseId) as Release;
			
			// We don't want to base a new release on a deleted release (the version is lost).
			// The best for that is the release above.
			while(br != null && br.IsDeleted)
				br = os.Load(tr, typeof(Release), br.BaseReleaseId) as Release;

			if(br != null)
			{
				// The first non-deleted ancestor must equal BaseDeltaId when set, otherwise
				// BaseReleaseId. On a mismatch the expected release is loaded directly, and null
				// is returned if it is gone or deleted.
				if(
					(r.BaseDeltaId == Guid.Empty && br.Id != r.BaseReleaseId) ||
					(r.BaseDeltaId != Guid.Empty && br.Id != r.BaseDeltaId)
					)
				{
					Trace.WriteLine("!>Incoherence in base release for " + r.Id + " : baseRelease " + r.BaseDeltaId + " / " + br.Id);

					// Recover the good one if any (in case that can happens to have BaseDeltaId set)
					if(r.BaseDeltaId != Guid.Empty)
						br = os.Load(tr, typeof(Release), r.BaseDeltaId) as Release;
					else
						// In case of a real error (you have all releases in the db Traces are above
						br = os.Load(tr, typeof(Release), br.Id) as Release;

					// Release not applied on the database (deleted)
					if(br == null || br.IsDeleted)
					{
						Trace.WriteLine("!>Deleted base release for " + r.Id + " : baseRelease " + r.BaseDeltaId);
						return null;
					}
				}
			}

			return br;
		}
		
		private static void CheckDocumentDescStorage(Document d)
		{
			CalneDex.Integrity.DescStorageIntegrityChecker dSic = new Integrity.DescStorageIntegrityChecker(os);
			dSic.Check(d);
		}
		
		private static void GetReleaseContentFromV0Storage(IDbTransaction tr, Stream c, Document d, Guid rid)
		{
			IRelease r = os.Load(tr, typeof(Release), rid) as Release;
			// Follows validation links to the release whose delta applies against the document's
			// base content. Sequence 0 is the base content itself.
			while(r.ReleaseValidateId != Guid.Empty)
				r = os.Load(tr, typeof(Release), r.ReleaseValidateId) as Release;
			
			if(r.Sequence == 0)
			{
				DbManager.LoadContentById(tr, d.Id, c);
			}
			else
			{
				using(Stream buff0 = DbManager.GetContentById(tr, d.Id))
				{
					// A missing base or delta content returns without writing anything into c.
					if(buff0 == null)
						return;

					using(Stream buff1 = DbManager.GetContentById(tr, r.ReleaseContentId))
					{
						if(buff1 == null)
							return;
						
						IDeltaService engine = DeltaServiceSingleton.Get();
						engine.Patch(buff0, buff1, c);
						buff1.Close();
					}
					buff0.Close();
				}
			}

			c.Flush();
		}
		
		private static void SaveNewV0ReleaseContent(IDbTransaction t, Guid rid, Document d, Stream c, out int rsize)
		{
			rsize = -1;
			
			try
			{
				string backupSign;
				using(Stream delta = DbManager.GetNewContentStream(t ,rid))
				{
					using(Stream bBuff = DbManager.GetContentById(t, d.Id))
					{
						backupSign = ComputeReleaseXDelta(bBuff, c, delta);
						delta.Flush();
						bBuff.Close();
					}
					rsize = (int)delta.Length;
					delta.Close();
				}
				DbManager.AddContent(t, rid, backupSign, rsize);
			}
			finally
			{
				// rsize stays -1 until the delta is fully written, so -1 marks a failed save to
				// clean up.
				if(rsize == -1)
					DbManager.CleanNewFailedContent(rid);
			}
		}

		#endregion

		#region Downloading Release content management

		/// <summary>
		/// Indicates if the content of the release can be downloaded with the actual state of the database.
		/// </summary>
		/// <param name="d">Document</param>
		/// <param name="r">Relase</param>
		/// <returns></returns>
		internal static bool CanDownloadContent(Document d, Release r)
		{
			// Nothing to wait for when the release is already complete, or the document is
			// complete and not desc versioned. The root release and releases with a complete base
			// are downloadable as well.
			if(d == null || r.IsComplete || (d.Characteristics & DocCharact.DescVersioning) != DocCharact.DescVersioning && !d.IsEarly)
				return true;

			if(r.Id == d.Id)
				return true;
			
			Release br = GetRealBaseRelease(null, r);
			
			if(br != null && br.Document != null && !br.IsDeleted && IsReleaseComplete(br))
				return true;

			return false;
		}

		internal static bool TryComplete(IDbTransaction tr, Document d, Release r)
		{
			lock(d)
			{
				// Completion is checked both before and after applying, so the document flag, its
				// signature and the change event follow as soon as the state allows.
				if(!d.IsComplete && IsComplete(d))
				{
					d.IsComplete = true;
					d.Signature = d.Release.DocumentSignature;
					os.Save(tr, d);
					d.OnFSChanged(FSChangedArgs.None);
				}

				if(r != null && !r.IsComplete)
					return false;

				Release rV0 = os.Load(tr, typeof(Release), d.Id) as Release;
				if(rV0 == null || rV0.BackwardDeltaId == Guid.Empty)
				{
					return false;
				}

				// With no release given, the walk starts from the root.
				ApplyReceivedDescVersion(tr, d, (r != null ? r : rV0), rV0);

				if(r != null && r.BackwardDeltaId != Guid.Empty)
				{
					os.Save(tr, r); // In case of a ruined release (last release of the document)
				}

				if(!d.IsComplete && IsComplete(d))
				{
					d.IsComplete = true;
					d.Signature = d.Release.DocumentSignature;
					os.Save(tr, d);
					d.OnFSChanged(FSChangedArgs.None);
				}

				return IsComplete(d);
			}
		}
		#endregion
	}
}
