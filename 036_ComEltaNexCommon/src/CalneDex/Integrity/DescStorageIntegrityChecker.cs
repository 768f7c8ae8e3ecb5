/*
 * Verifies that a document's stored releases rebuild to their recorded size and MD5 signature.
 * Check picks a reference release and writes its content to a temporary file. It then walks base
 * releases backward by applying backward deltas, and walks child releases forward by applying each
 * child's stored delta. Failures are caught and logged per release, so one bad release stops only
 * its own branch of the walk.
 */
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;
using System.Diagnostics;

using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.TimeService;
using Com.EltaNex.Common.XDelta;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.FileTransfer;

namespace Com.EltaNex.Common.CalneDex.Integrity {
	/// <summary>
	/// integrity checker
	/// </summary>
	class DescStorageIntegrityChecker {
		/// <summary>
		/// Object service
		/// </summary>
		private readonly IObjectService m_os;

		public DescStorageIntegrityChecker(IObjectService os) {
			m_os = os;
		}

		public void Check(Document d) {
			Debug("(!)> -----------------------------");
			Debug("(!)> StChck for {0}", d.Id);
			IDbTransaction tr = null;
			// The first release is loaded under the document's own id. tr stays null and is passed
			// unchanged to every load and content read below.
			Release rV0 = m_os.Load(tr, typeof(Release), d.Id) as Release;
			try {
				Release refR = CheckRefRelease(tr, d, rV0, 0);
				if (refR == null) {
					// early tagged... or empty document
					return;
				}

				Debug("(!)> Ref Release {0} (v{1})", refR.Id, refR.Sequence);

				Debug("(!)> Check Release and Parent");
				string refFilename = Path.GetTempFileName();
				Stream refStream = null;
				try {
					refStream = new FileStream(refFilename, FileMode.Create);
					VersionManager.GetReleaseContent(refStream, d.Id, refR.Id);

					// This pass leaves refStream holding rebuilt base content instead of the
					// reference, because CheckAndCopyRelease truncates it and each patch writes
					// into it. That is why the reference content is fetched again before the child
					// pass.
					CheckRefAndParentReleases(tr, d, rV0, refR, refStream);
				} finally {
					if (refStream != null) refStream.Dispose();
					refStream = null;
					if (refFilename != null) File.Delete(refFilename);
				}

				Debug("(!)> Check Child Releases");
				refFilename = Path.GetTempFileName();
				try {
					refStream = new FileStream(refFilename, FileMode.Create);
					VersionManager.GetReleaseContent(refStream, d.Id, refR.Id);

					CheckChildReleases(tr, d, rV0, refR, refStream);
				} finally {
					if (refStream != null) refStream.Dispose();
					if (refFilename != null) File.Delete(refFilename);
				}
			} catch (Exception x) {
				Trace.WriteLine("!> ChckDoc: " + x);
			} finally {
				Debug("(!)> Chck Done for {0}", d.Id);
				Debug("(!)> -----------------------------");
			}
		}

		/// <summary>
		/// Find a complete reference release; may invoke a backward rebuild
		/// of releases
		/// </summary>
		/// <returns>Valid release or null if all complete releases are early</returns>
		private Release CheckRefRelease(IDbTransaction tr, Document d, Release rV0, int level) {
			Release refR = GetReferenceRelease(d);
			// Only accepted at level 0
			if (refR == null && level > 0) throw new InvalidDataException("Invalid.Reference");

			// With no reference and no complete first release, no backward rebuild is tried and null is returned.
			if (refR == null && (rV0 == null || rV0.IsComplete == false)) {
				refR = null;
			} else {
				if (refR == null) {
					try {
						// Reached only at level 0 with a complete rV0. The level-1 call rereads
						// the history and throws if the rebuild produced no reference. That throw
						// lands in the catch below, so after one attempt refR stays null.
						VersionManager.ApplyReceivedDescVersion(tr, d, rV0, rV0);
						refR = CheckRefRelease(tr, d, rV0, ++level);
					} catch (Exception x) {
						Trace.WriteLine("!>BwdRebuildFailed: " + x);
					}
				}
			}
			return refR;
		}

		/// <summary>
		/// Checks refR against refStream, rebuilds its base into refStream from refR's backward
		/// delta, and recurses on that base until it reaches the release whose id equals the
		/// document id. Each level owns one temporary file, which is deleted in its finally.
		/// </summary>
		private void CheckRefAndParentReleases(IDbTransaction tr, Document d, Release rV0, Release refR, Stream refStream) {
			Release currentR = null;
			Release nextR = refR;

			string futurStreamName = Path.GetTempFileName();
			try {
				using (var futureRefStream = new FileStream(futurStreamName, FileMode.Create)) {
					CheckAndCopyRelease(tr, refR, refStream, futureRefStream);
					// The release sharing the document's id ends the walk. If refR and rV0 compare
					// unequal with != here, TwoV0Release is thrown.
					if (refR.Id == d.Id) {
						if (refR != rV0) throw new InvalidDataException("TwoV0Release");
						return;
					}

					// Rebuild all parent releases.
					do {
						// Deleted bases are stepped over: nextR advances to each one so the loop
						// follows its BaseReleaseId, and it stops at the first non-deleted or
						// missing base. The skipped releases are never checked themselves.
						currentR = m_os.Load(tr, typeof(Release), nextR.BaseReleaseId) as Release;
						if (currentR != null && currentR.IsDeleted) {
							nextR = currentR;
							Debug("(!)> BaseRelease.Deleted: {0} (v{1}) | Bwd: {2}", currentR.Id, currentR.Sequence, currentR.BackwardDeltaId);
						}
					} while (currentR != null && currentR.IsDeleted);
					if (currentR == null) throw new InvalidDataException("BaseRelease.Null " + refR.BaseReleaseId);
					if (currentR.BackwardDeltaId == Guid.Empty) {
						Debug("(!)> BaseRelease.BwdIDEmpty: {0}", currentR.Id);
						throw new InvalidDataException("BaseRelease.BwdIDEmpty");
					}

					// with streams
					Stream backward = DbManager.GetContentById(tr, refR.BackwardDeltaId);
					try {
						// Rebuild next parent release from refrelease and bwd...
						futureRefStream.Seek(0, SeekOrigin.Begin);
						IDeltaService deltaService = DeltaServiceSingleton.Get();
						// The rewound copy of refR is the source, backward is the delta and
						// refStream is the target, so refStream now holds the base's content for
						// the recursive check.
						deltaService.Patch(futureRefStream, backward, refStream);
					} finally {
						if (backward != null) backward.Dispose();
					}

					futureRefStream.Dispose();
				}

				Debug("(!)> BaseRelease.BuildOK: {0} (v{1})", currentR.Id, currentR.Sequence);

				CheckRefAndParentReleases(tr, d, rV0, currentR, refStream);
			} catch (Exception x) {
				// Any failure ends the walk at this level without propagating. Debug is compiled
				// only under DEBUG, so other builds record nothing here.
				Debug("!> Error for BaseRelease {0}", currentR == null ? "Null [Base of " + refR.Id + "(v" + refR.Sequence + ")]" : currentR.Id.ToString());
				Debug("!> Inner Exception: {0}", x);
			} finally {
				File.Delete(futurStreamName);
			}
		}

		/// <summary>
		/// Walks the child tree depth-first, with refStream holding refR's content. Each usable
		/// child is rebuilt into ms by patching refStream with the delta stored under the child's
		/// id, then checked, then used as the base for its own children.
		/// </summary>
		private void CheckChildReleases(IDbTransaction tr, Document d, Release rV0, Release refR, Stream refStream) {
			// Resolve all child releases of V0Release that are not incompatible with
			// V0Release balise characteristics
			Debug("(!)> Check Childs of Release: {0} (v{1})", refR.Id, refR.Sequence);
			List<IRelease> childs = d.GetDirectChildReleases(refR);
			Debug("(!)>      {0} Child Releases", childs.Count);

			using (MemoryStream ms = new MemoryStream()) {
				foreach (Release childR in childs) {
					// Unusable children are not verified, but their children are still tried
					// against the same refStream, so a grandchild is patched against its nearest
					// checked ancestor.
					if (childR.IsEarly || !childR.IsComplete || childR.IsDeleted) {
						Debug("(!)> Child Release {0} (v{1}) Skipped: {2} / {3} / {4}", childR.Id, childR.Sequence,
							childR.IsEarly ? "Early" : "Not Early",
							childR.IsComplete ? "Complete" : "Not Complete",
							childR.IsDeleted ? "Deleted" : "Not Deleted");
						CheckChildReleases(tr, d, rV0, childR, refStream);
						continue;
					}

					try {
						// refStream is rewound because the previous sibling's patch consumed it.
						// ms is emptied so that a shorter result keeps no bytes of a longer
						// earlier one.
						refStream.Seek(0, SeekOrigin.Begin);
						ms.SetLength(0);
						ms.Seek(0, SeekOrigin.Begin);

						Stream xdelta = DbManager.GetContentById(tr, childR.Id);
						try {
							IDeltaService deltaService = DeltaServiceSingleton.Get();
							deltaService.Patch(refStream, xdelta, ms);
							xdelta.Close();
						} finally {
							if (xdelta != null) xdelta.Dispose();
						}

						// Checks version integrity.
						long resultSize = ms.Length;
						// Example: a 1500-byte result for a child whose DocumentSize is 1536
						// throws here. The catch below logs it, and that child's subtree is not
						// checked.
						if (resultSize != childR.DocumentSize) {
							Debug("(!)> Invalid Child Release {0} (v{1}) Size: {2}/{3}", childR.Id, childR.Sequence, resultSize, childR.DocumentSize);
							throw new InvalidDataException("Invalid.ChildReleaseSize " + childR.Id);
						}
						ms.Seek(0, SeekOrigin.Begin);
						string resultSignature = MD5Signature.Process(ms);
						if (resultSignature != childR.DocumentSignature) {
							Debug("(!)> Invalid ChildRelease {0} (v{1}) Sign: {2}/{3}", childR.Id, childR.Sequence, resultSignature, childR.DocumentSignature);
							throw new InvalidDataException("Invalid.ChildReleaseSign " + childR.Id);
						}
						Debug("(!)> Child Release {0} (v{1}): OK", childR.Id, childR.Sequence);

						// ms becomes the next level's refStream. The deeper call only rewinds and
						// reads it, and it is cleared before the next sibling.
						CheckChildReleases(tr, d, rV0, childR, ms);
					} catch (Exception x) {
						Debug("!> Error for Child Release {0} (v{1})", childR.Id, childR.Sequence);
						Debug("!> Inner Exception: {0}", x);
					}
				}
			}
		}

		/// <summary>
		/// print a debug message if conditional compilation symbol DEBUG
		/// is defined.
		/// </summary>
		[Conditional("DEBUG")]
		private static void Debug(string format, params object[] args) {
			// The Conditional attribute drops both the calls and their argument evaluation when
			// DEBUG is undefined at the call site. Without arguments the text bypasses
			// string.Format, so braces in it print literally.
			if (args != null && args.Length > 0) Trace.WriteLine(string.Format(format, args));
			else Trace.WriteLine(format);
		}

		/// <summary>
		/// Checks and copies release content.
		/// </summary>
		private void CheckAndCopyRelease(IDbTransaction tr, Release refR, Stream refStream, Stream copy) {
			// Release Deltas
			if (refR.BaseDeltaId != Guid.Empty) {
				Release baseR = m_os.Load(tr, typeof(Release), refR.BaseDeltaId) as Release;
				if (baseR == null || baseR.IsDeleted) {
					Debug("(!)> Invalid Base Delta Release {0} - {1}", refR.BaseDeltaId, baseR == null ? "Null" : "Deleted");
					throw new InvalidDataException("Invalid.BaseDeltaRelease " + refR.BaseDeltaId + " for " + refR.Id);
				}
			}

			// Checks version integrity.
			long resultSize = refStream.Length;
			if (resultSize != refR.DocumentSize) {
				Debug("(!)> Invalid Release {0} Size: {1}/{2}", refR.Id, resultSize, refR.DocumentSize);
				throw new InvalidDataException("Invalid.ReleaseSize " + refR.Id);
			}
			string resultSignature = MD5Signature.Process(refStream);
			if (resultSignature != refR.DocumentSignature) {
				Debug("(!)> Invalid Release {0} Sign: {1}/{2}", refR.Id, resultSignature, refR.DocumentSignature);
				throw new InvalidDataException("Invalid.ReleaseSign " + refR.Id);
			}
			Debug("(!)> Release {0} OK", refR.Id);

			refStream.Seek(0, SeekOrigin.Begin);
			byte[] buf = new byte[8192];
			int read;
			// Copies from the start in 8192-byte chunks: a 20000-byte release goes as 8192, 8192
			// and 3616 bytes before Read returns 0.
			while ((read = refStream.Read(buf, 0, buf.Length)) != 0) {
				copy.Write(buf, 0, read);
			}
			copy.Flush();
			// Emptying refStream lets the caller reuse it as the patch target for the base
			// release.
			refStream.SetLength(0);
		}

		/// <summary>
		/// Gets the current reference release for document d.
		/// </summary>
		/// <param name="d">The document instance</param>
		/// <returns>The most recent reference release.</returns>
		private static Release GetReferenceRelease(Document d) {
			// Returns the first release in ReleaseHistory order whose Characteristics include the
			// Reference bit, whatever other bits are set. Returns null when none has it.
			foreach (Release r in d.ReleaseHistory) if ( (r.Characteristics & SEInterfaces.RelCharact.Reference) == SEInterfaces.RelCharact.Reference) return r;
			return null;
		}
	}
}
