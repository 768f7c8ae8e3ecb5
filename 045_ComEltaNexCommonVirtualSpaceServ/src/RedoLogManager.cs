namespace Com.EltaNex.Common.VirtualSpaceService {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Text;
    using System.Security.Cryptography;
    using MonoTorrent.BEncoding;
	using Db.Access;
	using FileTransfer;

	using Global;
    using GroupService;
    using Localization;
    using P2P;

    using SEInterfaces;
    using Serialization;

    using TimeService;
    using ToolBox;
    using ToolBox.Security.Cryptography;


    /// <summary>
    /// Aggregated commands
    /// </summary>
    public class RedoLogManager: IRedoLogService, ISynchroService
    {
        // internal use

        private MessageProcessor.IMessageProcessorInteract _mpi = null;
        /// <summary>
        /// Holds, per peer, the message ids handed out by the previous AskForSynchronization call
        /// for that peer. The dictionary is locked only while the peer's list is found or created;
        /// the list itself is then locked for the whole batch, so two requests for the same peer
        /// run one after the other while requests for different peers can overlap. Entries are
        /// created on demand and are not removed by this class.
        /// </summary>
        private readonly Dictionary<Guid, List<Guid>> m_last_sync_sent = new Dictionary<Guid, List<Guid>>();

        #region ISynchroService Members

        /// <summary>
        /// Register external object to receive rcs and other notifications
        /// </summary>
        /// <param name="mpi"></param>
        public void RegisterMessageProcessorInteract(MessageProcessor.IMessageProcessorInteract mpi) {
            // Only one processor is kept: a later call replaces it, and passing null turns off the
            // AllowMessage notifications sent by RemoveObjectFromMethod and
            // ResetMethodInvocationAckForObject.
            _mpi = mpi;
        }

        /// <summary>
        /// Remove the object in the sources list
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="mid">method invocation id</param>
        /// <param name="sid">source id or guid.empty for all</param>
        public void RemoveObjectFromMethod(IDbTransaction tr, Guid mid, Guid sid) {
            // The message id filter is always applied; the source id filter is added only when sid
            // is not Guid.Empty, so an empty sid deletes every source row of the message.
            List<IDbDataParameter> parms = new List<IDbDataParameter>();
            parms.Add(DbManager.GetDbParameter("@mid", mid));
            string sql = "DELETE FROM t_redo_log_sources WHERE fk_message_id=@mid";
            if (sid != Guid.Empty) {
                sql += " AND source_id=@sid";
                parms.Add(DbManager.GetDbParameter("@sid", sid));
            }
            // With no caller transaction a new activity is opened here and completed or aborted
            // here; a transaction passed in by the caller is used as is and left for the caller to
            // finish.
            IDbTransaction ndbt = tr ?? DbManager.StartActivity();
            try {
                // The log row itself is deleted only when at least one source row went away and no
                // source row is left for the message. A message touching objects A and B survives
                // the removal of A and disappears when B is removed too.
                if (DbManager.ExecuteNonQuerySimple(ndbt, sql, parms.ToArray()) > 0) {
                    DbManager.ExecuteNonQuerySimple(ndbt, @" DELETE FROM t_redo_log " +
                        @" WHERE NOT EXISTS (select 1 from t_redo_log_sources WHERE fk_message_id=@mid0) " +
                        @" AND pk_message_id=@mid1",
                        DbManager.GetDbParameter("@mid0", mid),
                        DbManager.GetDbParameter("@mid1", mid)
                    );
                }
                // The activity opened here is completed before the processor is notified.
                if(tr == null && ndbt != null)
                    DbManager.CompleteActivity(ndbt);

                // If source object is removed, we should signal the mpi to free any queued message related to this sources.
                if (_mpi != null)
                    _mpi.AllowMessage(mid);
            } catch (Exception e) {
                // Errors are written to the console and not rethrown; only an activity opened here
                // is aborted, a caller's transaction stays open for the caller to roll back.
                if (tr == null && ndbt != null)
                    DbManager.AbortActivity(ndbt);
                // The printed ids let the failing message and source be found in the console
                // output, since the caller gets no error.
                Console.Out.WriteLine("delete method invocation for message {0} and object {1}", mid, sid);
                Console.Out.WriteLine("{0}", e);
            }
        }

        /// <summary>
        /// Get parents for the given object
        /// </summary>
        /// <param name="objId"></param>
        /// <param name="parents"></param>
        public void GetParents(Guid objId, ref List<Guid> parents) {
            // A null list is ignored rather than created, so callers must pass an existing list to
            // receive anything.
            if(parents == null)
                return;
            // One query finds the folder that directly holds objId, whether objId is a folder
            // (through its fk_parent_id) or a document (through its fk_folder_id). The same id is
            // bound twice because each EXISTS branch needs its own parameter.
            string sql = @"SELECT f.pk_folder_id " +
                @" FROM t_folder f WHERE EXISTS ( " +
                @" SELECT 1 FROM t_folder f2 WHERE f2.pk_folder_id = @fid0 AND f2.fk_parent_id = f.pk_folder_id " +
                @" UNION ALL " +
                @" SELECT 1 FROM t_document d WHERE d.pk_document_id = @fid1 AND d.fk_folder_id = f.pk_folder_id " +
                @" ) ";
            // Direct parents are buffered and the reader is closed before recursing, so no reader
            // from this level is still open during the recursive calls.
            List<Guid> parents0 = new List<Guid>();
            using (DbDataReader reader = DbManager.ExecuteReader(null, sql,
                    DbManager.GetDbParameter("@fid0", objId), DbManager.GetDbParameter("@fid1",objId))) {
                while (reader.Read()) {
                    Guid pid = reader.GetGuid(0);
                    if(pid != Guid.Empty)
                        parents0.Add(pid);
                }
                reader.Close();
            }
            // Depth-first walk: each direct parent is appended and then its own ancestors. For a
            // document D in folder F2 whose parent is F1, the list gains F2 then F1; a root folder
            // adds nothing and ends that branch.
            for(int i = 0;i < parents0.Count;i++) {
                parents.Add(parents0[i]);
                GetParents(parents0[i], ref parents); // recurse
            }
        }

        /// <summary>
        /// Walks downwards with a recursive CTE rooted at folder sid: the Reports set starts with
        /// sid, then adds each folder whose parent is in the set and each document whose folder is
        /// in the set. FindMethodInvocation then runs once for every distinct id found.
        /// </summary>
        private void OldFindMethodInvocationSons(List<RedoLogEntry> invocations, Guid gid, Guid tpid, Guid tid, Guid oid, Guid sid, int midx, bool tmp, bool onlyChildrens) {

            StringBuilder sql = new StringBuilder();
            sql.Append("with Reports (pk_folder_id) as ");
            sql.Append("( ");
            sql.Append("\tselect pk_folder_id from t_folder where pk_folder_id = @parentId ");
            sql.Append("\tunion all ");
            sql.Append("\t( ");
            sql.Append("\t\tselect f.pk_folder_id from t_folder f, Reports r  ");
            sql.Append("\t\t\twhere f.fk_parent_id = r.pk_folder_id ");
            sql.Append("\t\tunion all ");
            sql.Append("\t\tselect d.pk_document_id from t_document d, Reports r2  ");
            sql.Append("\t\t\twhere d.fk_folder_id = r2.pk_folder_id ");
            sql.Append("\t) ");
            sql.Append(") ");
            sql.Append("select distinct pk_folder_id from Reports ");
            string strSql = sql.ToString();
            using (DbDataReader reader = DbManager.ExecuteReader(null, strSql,
                DbManager.GetDbParameter("@parentId", sid))) {
                while (reader.Read()) {
                    Guid sonId = reader.GetGuid(0);
                    // With onlyChildrens the root id itself is skipped, so only the ids found
                    // under it are searched.
                    if (sonId != sid || !onlyChildrens)
                        FindMethodInvocation(invocations, gid, tpid, tid, oid, sonId, midx, tmp);
                }
            }            
        }

        /// <summary>
        /// Recursively get childrens.
        /// </summary>
        /// <param name="invocations"></param>
        /// <param name="gid"></param>
        /// <param name="tpid"></param>
        /// <param name="tid"></param>
        /// <param name="oid"></param>
        /// <param name="sid"></param>
        /// <param name="midx"></param>
        /// <param name="tmp"></param>
        /// <param name="onlyChildrens"></param>
        private void NewFindMethodInvocationSons(List<RedoLogEntry> invocations, Guid gid, Guid tpid, Guid tid, Guid oid, Guid sid, int midx, bool tmp, bool onlyChildrens) {
            // The ids searched are sid followed by its ancestor folders from GetParents, for
            // example D, F2, F1 for a document D in F2 under F1. FindMethodInvocation appends
            // matches for each, so an invocation recorded with several of these ids as sources is
            // added once per matching id.
            List<Guid> lsid = new List<Guid>();
            lsid.Add(sid);
            GetParents(sid, ref lsid);
            foreach (var sonId in lsid) {
                // With onlyChildrens the starting id is skipped and only the ids found by
                // GetParents are searched.
                if (sonId != sid || !onlyChildrens)
                    FindMethodInvocation(invocations, gid, tpid, tid, oid, sonId, midx, tmp);
            }
        }

        /// <summary>
        /// Recursively get childrens
        /// </summary>
        /// <param name="invocations"></param>
        /// <param name="gid"></param>
        /// <param name="tpid"></param>
        /// <param name="tid"></param>
        /// <param name="oid"></param>
        /// <param name="sid"></param>
        /// <param name="midx"></param>
        /// <param name="tmp"></param>
        /// <param name="onlyChildrens"></param>
        public void FindMethodInvocationSons(List<RedoLogEntry> invocations, Guid gid, Guid tpid, Guid tid, Guid oid, Guid sid, int midx, bool tmp, bool onlyChildrens) {
            // The search below appends to the caller's invocations list in place; entries already
            // in it are kept.
            List<RedoLogEntry> old = new List<RedoLogEntry>(invocations.Count);
            foreach (RedoLogEntry rle in invocations) {
                old.Add(rle);
            }
            NewFindMethodInvocationSons(invocations, gid, tpid, tid, oid, sid, midx, tmp, onlyChildrens);
        }

        /// <summary>
        /// Search method invocation given criterias
        /// </summary>
        /// <param name="invocations"></param>
        /// <param name="gid"></param>
        /// <param name="tpid"></param>
        /// <param name="tid"></param>
        /// <param name="oid"></param>
        /// <param name="sid"></param>
        /// <param name="midx"></param>
        /// <param name="tmp"></param>
        public void FindMethodInvocation(List<RedoLogEntry> invocations, Guid gid, Guid tpid, Guid tid, Guid oid, Guid sid, int midx, bool tmp) {
            // Results are appended to the caller's list without clearing it.
            Assert.IsValid(invocations, "invalid_result_list");
            List<IDbDataParameter> parms = new List<IDbDataParameter>();
            parms.Add(DbManager.GetDbParameter("@gid", gid));
            parms.Add(DbManager.GetDbParameter("@tid", tid));
            parms.Add(DbManager.GetDbParameter("@oid", oid));
            parms.Add(DbManager.GetDbParameter("@sid", sid));
            // A row matches only when its object, group and type match and sid is recorded among
            // its sources in t_redo_log_sources; the target peer is not part of the filter.
            string sql = @" SELECT pk_message_id, fk_peer_from_id, fk_peer_to_id, invoke_date, args, args_size, args_hash, method_id  " +
                @" FROM t_redo_log r " +
                @" WHERE object_id=@oid AND fk_group_id=@gid " +
                @" AND type_id=@tid " +
                @" AND EXISTS (select 1 from t_redo_log_sources where source_id=@sid and fk_message_id=r.pk_message_id) ";

            // -1 means any method index; any other value restricts the search to that index.
            if (midx != -1) {
                sql += " AND method_id=@mi";
                parms.Add(DbManager.GetDbParameter("@mi", midx));
            }
            try {
                using (DbDataReader reader = DbManager.ExecuteReader(null, sql, parms.ToArray())) {
                    // A null reader returns with the list unchanged.
                    if (reader == null)
                        return;

                    while (reader.Read()) {
                        Guid mid = reader.GetGuid(0);
                        Guid fpid = reader.GetGuid(1);
                        // tpid and midx are overwritten with each row's values, so every entry
                        // carries its own target peer and method index instead of the arguments
                        // passed in.
                        tpid = reader.GetGuid(2);
                        DateTime dt = reader.GetDateTime(3);
                        int size = reader.GetInt32(5);
                        byte[] hash = (byte[])reader.GetValue(6);
                        midx = reader.GetInt32(7);

                        // The argument blob is copied into a buffer of args_size bytes; a row
                        // whose blob yields fewer bytes than recorded is skipped rather than
                        // failing the search. With args_size 120 and a 100-byte blob, GetBytes
                        // returns 100 and the row is dropped.
                        byte[] buffer = new byte[size];
                        if (reader.GetBytes(4, 0, buffer, 0, size) != size) {
                            continue;
                        }
                        // Group, type and object come from the arguments, since the query already
                        // required them to match.
                        RedoLogEntry invocation = new RedoLogEntry(mid, gid, fpid, tpid, dt, tid, oid, midx, buffer, hash);

                        invocations.Add(invocation);
                    }
                }
            } catch (Exception e) {
                Console.Error.WriteLine(e);
                // Errors are written to standard error and rethrown to the caller.
                throw e;

            }
        }

        /// <summary>
        /// Logs method call for a potential transmission to other peers / groups
        /// <param name="mid">Method invocation id</param>
        /// <param name="gid">Group id (always nedd it)</param>
        /// <param name="fpid">From peer id</param>
        /// <param name="tpid">To peer id</param>         
        /// <param name="tid">Type id (EntityMapping)</param>
        /// <param name="oid">Method invoker id (the "empty id" by default, don't log it)</param>
        /// <param name="dt">Date at which the method was invoked</param>
        /// <param name="mm">Method mapping object (a method can modify one or many objects)</param>
        /// <param name="args">Method parameters (including the object at first, if it's not static)</param>
        /// <param name="tmp">Temporary invocation (local and remote flags left unset)</param>
        /// </summary>
        /// <exception cref="DuplicatedDataException">The log for the method was already done</exception>
        public void LogMethodInvocation(Guid mid, Guid gid, Guid fpid, Guid tpid, DateTime dt, Guid tid, Guid oid, MethodMapping mm, object[] args, bool tmp) {
            // Invocations with neither a group nor a target peer are logged only when the local
            // peer issued them; ones received from other peers are dropped here with a trace line.
            if (gid == Guid.Empty && tpid == Guid.Empty && fpid != Global.Data.PeerId) {  
			    System.Diagnostics.Trace.WriteLine("(!)> Don't log MI for scope_all [" + tid + " / " + mm.MethodIndex + "]");
                return;
            }

            // A message id already present, temporary or confirmed, is not logged twice, so a
            // message received again is ignored.
            if (AlreadyReceived(mid, true/*include_tmp*/))
                return;

            try {
                byte[] bmeth;
                using (MemoryStream s = new MemoryStream()) {
                    // The arguments are serialized into one byte array. For a group invocation the
                    // hash is computed over these plain bytes before they are encrypted for gid
                    // and tpid, so it describes the unencrypted arguments.
                    SerializationHelper.SerializeObject(s, args);
                    bmeth = s.ToArray();
                }
                byte[] hash;
                try {
                    if (gid != Guid.Empty) {
                        hash = AbstractCryptoManager.GetManager().ComputeHash(bmeth);
                        bmeth = AbstractCryptoManager.GetManager().EncryptData(gid, tpid, bmeth);
                    }
                    else {
                        // Without a group the arguments are stored unencrypted and a new 16-byte
                        // array is stored as hash.
                        hash = new byte[16];
                    }
                }
                catch (CreditNotFoundException e) {
                    // When no credentials are found the invocation is still logged, with a new
                    // 16-byte array as hash. If ComputeHash succeeded and EncryptData threw, the
                    // computed hash is replaced and bmeth stays the unencrypted serialization.
                    hash = new byte[16];
                    Console.WriteLine("(!)> Method log without crypt. cause = {0}, \n\tmidx:{1}, gid={2}, fpid={3}, tpid={4}", 
                        e.Message, mm.MethodIndex, gid, fpid, tpid);
                }

                // The two inserts differ only in the localhost and remote flags: NULL for a
                // temporary invocation, 0 otherwise. AlreadyReceived with includeTmp false ignores
                // rows with NULL flags, and AckMethodInvocation later sets both to 0.
                if(tmp) 
                    DbManager.ExecuteInsertQuery(null, @"INSERT INTO t_redo_log (pk_message_id, fk_group_id, " +
                        @"fk_peer_from_id, fk_peer_to_id, invoke_date, type_id, object_id, method_id, args, args_size, localhost, remote, args_hash) " +
                        @"VALUES(@mid, @gid, @pfid, @ptid, @idate, @tid, @oid, @mi, @a, @as, @localhost, @mbone, @args_hash)",
                        // Params
                        DbManager.GetDbParameter("@mid", mid),
                        DbManager.GetDbParameter("@gid", gid),
                        DbManager.GetDbParameter("@pfid", fpid),
                        DbManager.GetDbParameter("@ptid", tpid),
                        DbManager.GetDbParameter("@idate", dt),
                        DbManager.GetDbParameter("@tid", tid),
                        DbManager.GetDbParameter("@oid", oid),
                        DbManager.GetDbParameter("@mi", mm.MethodIndex),
                        DbManager.GetDbParameter("@a", bmeth),
                        DbManager.GetDbParameter("@as", bmeth.Length),
                        DbManager.GetDbParameter("@localhost", DBNull.Value),
                        DbManager.GetDbParameter("@mbone", DBNull.Value),
                        DbManager.GetDbParameter("@args_hash", hash)
                    );
                else DbManager.ExecuteInsertQuery(null, @"INSERT INTO t_redo_log (pk_message_id, fk_group_id, " +
                        @"fk_peer_from_id, fk_peer_to_id, invoke_date, type_id, object_id, method_id, args, args_size, localhost, remote, args_hash) " +
                        @"VALUES(@mid, @gid, @pfid, @ptid, @idate, @tid, @oid, @mi, @a, @as, @localhost, @mbone, @args_hash)",
                        // Params
                        DbManager.GetDbParameter("@mid", mid),
                        DbManager.GetDbParameter("@gid", gid),
                        DbManager.GetDbParameter("@pfid", fpid),
                        DbManager.GetDbParameter("@ptid", tpid),
                        DbManager.GetDbParameter("@idate", dt),
                        DbManager.GetDbParameter("@tid", tid),
                        DbManager.GetDbParameter("@oid", oid),    // object id
                        DbManager.GetDbParameter("@mi", mm.MethodIndex),
                        DbManager.GetDbParameter("@a", bmeth),
                        DbManager.GetDbParameter("@as", bmeth.Length),
                        DbManager.GetDbParameter("@localhost", 0),
                        DbManager.GetDbParameter("@mbone", 0), // remote
                        DbManager.GetDbParameter("@args_hash", hash)
                );

                // store updated objects to t_redo_log_sources table
                List<Guid> lg = mm.GetObjectID(args);
                // One source row is written per object id that the method mapping extracts from
                // the arguments. These rows drive FindMethodInvocation, RemoveObjectFromMethod and
                // the deleted flag tested by the synchronization queries.
                foreach (Guid g in lg)
                    DbManager.ExecuteInsertQuery(null, @"INSERT INTO t_redo_log_sources (fk_message_id, source_id) " +
                        @"VALUES(@mid, @sid)", DbManager.GetDbParameter("@mid", mid), DbManager.GetDbParameter("@sid", g));
            }
            catch (DuplicatedDataException) {
                // The log has already been done.
                
            }
            catch (Exception e) {
                // A duplicate is swallowed by the catch above; since the log row is inserted
                // first, a duplicate there also skips the source rows. Any other failure is traced
                // with the ids and rethrown.
                System.Diagnostics.Trace.WriteLine(String.Format("m:{0} g:{1} f:{2} t:{3}", mid, gid, fpid, tpid));
                System.Diagnostics.Trace.WriteLine(e);
                throw e;
            }
        }

        /// <summary>
        /// To be called after the message was received and processed
        /// 
        /// <param name="mid">Method invocation identifier</param>
        /// </summary>
        public bool AckMethodInvocation(Guid mid) {
            // Setting both flags to 0 makes a temporary row count for AlreadyReceived with
            // includeTmp false. True is returned only when exactly one row changed, so an unknown
            // id gives false.
            return DbManager.ExecuteNonQuerySimple(null, @"UPDATE t_redo_log SET localhost=0, remote=0 " +
                    @"WHERE pk_message_id=@mid", DbManager.GetDbParameter("@mid", mid)) == 1;
        }

        /// <summary>
        /// Get messages id already loged, ordered by date
        /// </summary>
        /// <param name="l"></param>
        /// <returns></returns>
        public bool GetLoggedMessageId(IList l) {
            // Ids are appended in invoke_date order to the caller's list without clearing it;
            // false is returned only when no reader could be obtained.
            Assert.Argument(l, "l");

            using (DbDataReader reader = DbManager.ExecuteReader(null, @"SELECT pk_message_id FROM t_redo_log " +
                @"ORDER BY invoke_date", new IDbDataParameter[0] /* no params */)) {
                    if(reader == null)
                        return false;

                    while (reader.Read()) {
                        DbManager.AssertDbNull(reader, 0);
                        l.Add(reader.GetGuid(0));
                    }
            }
            return true;
        }

        /// <summary>
        /// Test if a method invocation for the given message id is already received
        /// </summary>
        /// <param name="mid">Method invocation id</param>
        /// <param name="includeTmp">Include temporary invocations (remote/local flags unset)</param>
        /// <returns>True if already logged, false otherwise</returns>
        public bool AlreadyReceived(Guid mid, bool includeTmp) {
            // With includeTmp the query is cut after "@mid" (its first 49 characters), dropping
            // both IS NOT NULL conditions, so temporary rows with NULL flags count as received
            // too.
            string sql = !includeTmp ?
                "SELECT 1 FROM t_redo_log WHERE pk_message_id=@mid AND remote IS NOT NULL AND localhost IS NOT NULL" :
                "SELECT 1 FROM t_redo_log WHERE pk_message_id=@mid AND remote IS NOT NULL AND localhost IS NOT NULL".Substring(0, 49);

            // No row gives null and a NULL value gives DBNull; only an actual value means the
            // message is present.
            object res = DbManager.ExecuteScalar(null, sql, DbManager.GetDbParameter("@mid", mid));
            return res != null && ! (res is DBNull);
        }

        /// <summary>
        /// Test if there is already a invocation for the given mehtod (type/object/method/datetime termporal)
        /// </summary>
        /// <param name="dt">Date (validity term)</param>
        /// <param name="tid">Method continer id (type id)</param>
        /// <param name="oid">Method invocator id (object id)</param>
        /// <param name="midx">Method index</param>
        /// <returns>True if yes, false otherwise</returns>
        public bool HasMostRecentCalls(DateTime dt, Guid tid, Guid oid, int midx) {
            // True when at least one log row for the same type, object and method index has an
            // invoke_date strictly later than dt; a row at exactly dt does not count.
            Assert.Date(dt, "dt");
            string sql = @"SELECT 1 FROM t_redo_log WHERE type_id=@tid AND object_id=@oid AND method_id=@midx AND invoke_date>@dt";
            object res = DbManager.ExecuteScalar(null, sql, DbManager.GetDbParameter("@tid", tid),
                DbManager.GetDbParameter("@oid", oid), DbManager.GetDbParameter("@midx", midx), 
                DbManager.GetDbParameter("@dt", dt));
            return res != null && ! (res is DBNull);
        }

        /// <summary>
        /// 
        /// Get method invocation for a given message id
        /// 
        /// <param name="mid">Given message id</param>
        /// </summary>
        /// <exception cref="DbSelectException">No result found for the given message id</exception>
        public RedoLogEntry GetMethodSend(Guid mid) {
            // Stays null when no row matches, so an unknown id yields null rather than an
            // exception.
            RedoLogEntry rle = null;
            string sql = @"SELECT fk_group_id, fk_peer_from_id, fk_peer_to_id, invoke_date, type_id, object_id, method_id," +
                @" args, args_size, args_hash FROM t_redo_log WHERE pk_message_id=@mid";

            using (DbDataReader reader = DbManager.ExecuteReader(null, sql, DbManager.GetDbParameter("@mid", mid))) {
                if (reader == null)
                    return null;
				// Every column is checked for NULL before it is read; if several rows matched, the
				// last one read becomes the result.
				while (reader.Read()) {
					// "Shouldn't happen"
					DbManager.AssertDbNull(reader, 0);
					DbManager.AssertDbNull(reader, 1);
					DbManager.AssertDbNull(reader, 2);
					DbManager.AssertDbNull(reader, 3);
					DbManager.AssertDbNull(reader, 4);
					DbManager.AssertDbNull(reader, 5);
					DbManager.AssertDbNull(reader, 6);
					DbManager.AssertDbNull(reader, 7);
					DbManager.AssertDbNull(reader, 8);
					DbManager.AssertDbNull(reader, 9);
					Guid gid = reader.GetGuid(0);
					Guid fpid = reader.GetGuid(1);
					Guid tpid = reader.GetGuid(2);
					DateTime dt = reader.GetDateTime(3);
					Guid tid = reader.GetGuid(4);
					Guid ooid =/*object id*/ reader.GetGuid(5);
					int midx = reader.GetInt32(6);
					int size =reader.GetInt32(8);
					byte[] hash = (byte[])reader.GetValue(9);
                    byte[] buffer; // MUST be copied from the stream
					Assert.Create(buffer = new byte[size]);
					// The assertion requires the blob to supply exactly args_size bytes;
					// FindMethodInvocation instead skips such a row silently.
					Assert.True(reader.GetBytes(7, 0, buffer, 0, size) == size);
					Assert.Create(rle = new RedoLogEntry(mid, gid, fpid, tpid, dt, tid, ooid, midx, buffer, hash));
				}
			}
            return rle;
        }

        /// <summary>
        /// 
        /// Get an ordered chronological list of method sent
        /// 
        /// <param name="ml">List of message id to retrieve</param>
        /// </summary>
        public IList GetMethodsSend(IList ml) {
            // An empty id list yields an empty list without touching the database.
            Assert.IsValid(ml, "message_list");
            IList l = CollectionsFactory.CreateArrayList();
            if (ml.Count == 0)
                return l;

			// filter creation
            int pnb = 0; // parameter number
            IDbDataParameter[] parms = new IDbDataParameter[ml.Count];

            // One parameter per id is created and joined into the IN list: for three ids the
            // clause becomes IN (@p0,@p1,@p2), with parms[0..2] holding the ids in list order.
            StringBuilder sb_msg = new StringBuilder("@p" + pnb);
            parms[pnb] = DbManager.GetDbParameter("@p" + pnb, (Guid)ml[0]);
            pnb++;
            for (int i = 1; i < ml.Count; i++) {
                sb_msg.Append(",@p" + pnb);
                parms[pnb] = DbManager.GetDbParameter("@p" + pnb , (Guid)ml[i]);
                pnb++;
            }

			// execute query
			using (DbDataReader reader = DbManager.ExecuteReader(null,
				string.Format(@"SELECT pk_message_id, fk_group_id, fk_peer_from_id, fk_peer_to_id, invoke_date, type_id," +
				@"object_id, method_id, args, args_size, args_hash FROM t_redo_log WHERE pk_message_id IN ({0})",
				sb_msg), parms)) {
					// A null reader returns null rather than an empty list, so callers must handle
					// both outcomes.
					if (reader == null)
						return null;
					while (reader.Read()) {
						// "Shouldn't happen"
						DbManager.AssertDbNull(reader, 0);
						DbManager.AssertDbNull(reader, 1);
						DbManager.AssertDbNull(reader, 2);
						DbManager.AssertDbNull(reader, 3);
						DbManager.AssertDbNull(reader, 4);
						DbManager.AssertDbNull(reader, 5);
						DbManager.AssertDbNull(reader, 6);
						DbManager.AssertDbNull(reader, 7);
						DbManager.AssertDbNull(reader, 8);
						DbManager.AssertDbNull(reader, 9);
						DbManager.AssertDbNull(reader, 10); /* shouldn't be null */
						Guid mid = reader.GetGuid(0);
						Guid gid = reader.GetGuid(1);
						Guid fpid = reader.GetGuid(2);
						Guid tpid = reader.GetGuid(3);
						DateTime dt = reader.GetDateTime(4);
						Guid tid = reader.GetGuid(5);
						Guid oid = /*object id*/ reader.GetGuid(6);
						int midx = reader.GetInt32(7);
						int size =reader.GetInt32(9);
						byte[] buffer; // MUST be copied from de stream
						Assert.Create(buffer = new byte[size]);
						Assert.True(reader.GetBytes(8, 0, buffer, 0, size) == size);
						// The hash is read after the argument blob here; each row becomes one
						// RedoLogEntry appended in the order the database returns them.
						byte[] hash = (byte[])reader.GetValue(10);
						l.Add(new RedoLogEntry(mid, gid, fpid, tpid, dt, tid, oid, midx, buffer, hash));
					}
				}
			return l;
        }
        /// <summary>
        /// Gets list of Unsynchronized peers.
        /// </summary>
        /// <returns>list of peer's ids</returns>
        public List<Guid> GetUnsynchronizedPeers() {
            // For each log row the candidate recipients are the active members of its group other
            // than the local peer (no revoke date), or the direct target when no such member row
            // joins. A candidate is reported when t_sync_log holds no dated acknowledgement from
            // it for that message; rows with an empty direct target (inserted as a literal) and no
            // joining member are dropped.
            string sql =  @"SELECT DISTINCT CASE WHEN pg.fk_peer_id IS NULL THEN " +
                          @"rl.fk_peer_to_id ELSE pg.fk_peer_id END AS peer_to_id " +

                          @"FROM t_redo_log As rl " +

                          @"LEFT OUTER JOIN t_peer2group As pg " +
                          @"ON rl.fk_group_id = pg.fk_group_id AND pg.date_revoke IS NULL AND pg.fk_peer_id!=@pid " +

                          @"LEFT OUTER JOIN t_sync_log As sl " +
                          @"ON rl.pk_message_id = sl.fk_message_id AND (pg.fk_peer_id=sl.fk_peer_id OR rl.fk_peer_to_id=sl.fk_peer_id) " +

                          @"WHERE (rl.fk_peer_to_id!='" + Guid.Empty + @"' OR pg.fk_peer_id IS NOT NULL) AND " +
                          @"sl.sync_log_date IS NULL";

            List<Guid> listGuid = new List<Guid>();
            try {
                using (DbDataReader r = DbManager.ExecuteReader(null, sql, DbManager.GetDbParameter("@pid", Global.Data.PeerId))) {
                    // A null reader returns null; other errors are traced and rethrown.
                    if (r == null)
                        return null;
                    while (r.Read())
                        listGuid.Add(r.GetGuid(0));
                }
            }
            catch (Exception e) {
                System.Diagnostics.Trace.WriteLine(String.Format("GetUnsynchronized: {0}", e));
                throw e;
            }
            return listGuid;
        }

        #endregion

        /// <summary>
        /// Compute the method invocation list to send to the given peer
        /// </summary>
        /// <param name="l">List in which results will be put</param>
        /// <param name="gid">Group id</param>
        /// <param name="pid">Peer id</param>
        /// <param name="max">How many method invocations must be computed</param>
        public void AskForSynchronizationGroup(IList l, Guid gid, Guid pid, int max) {

            // The peer's current restoration, if any, decides which sender filter is applied
            // below.
            IRestaurationEntry pre = GetPeerRestauration(pid);

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT DISTINCT pk_message_id, invoke_date, method_id ");
            sb.Append(@"FROM t_redo_log as rl ");
            sb.Append(@"LEFT JOIN t_redo_log_sources as rls ON rls.fk_message_id=rl.pk_message_id ");
            sb.Append(@"WHERE fk_group_id=@gid ");

            // Don't loop
            List<IDbDataParameter> dbkey = new List<IDbDataParameter>();
            dbkey.Add(DbManager.GetDbParameter("@gid", gid));

            // Without a restoration, messages originally sent by pid are excluded so they are not
            // echoed back to it.
            if (pre == null) {
                sb.Append("\tAND fk_peer_from_id<>@fpid ");
                dbkey.Add(DbManager.GetDbParameter("@fpid", pid));
            }

            else if (pre is GroupRestaurationEntry) {
                // allow to send MI that will be refused just after
                sb.Append("AND (fk_peer_from_id<>@fpid");
                // Group restoration: messages from pid are still allowed when they belong to one
                // of the restored groups, giving "(fk_peer_from_id<>@fpid OR fk_group_id=@p0 OR
                // fk_group_id=@p1)" for two groups. Any other restoration type adds no sender
                // filter, so every message of the group is a candidate, pid's own included.
                dbkey.Add(DbManager.GetDbParameter("@fpid", pid));
                List<Guid> grps = ((GroupRestaurationEntry)pre).Groups;
                if (grps != null && grps.Count > 0) {
                    for (int i = 0; i < grps.Count; i++) {
                        sb.Append(" OR fk_group_id=@p");
                        sb.Append(i);
                        dbkey.Add(DbManager.GetDbParameter("@p" + i, grps[i]));
                    }
                }
                sb.Append(")");
            }

            // Messages whose source rows are marked deleted by EnableMethodInvocations, and those
            // pid has already acknowledged in t_sync_log, are excluded. Ordering by method index
            // and then date keeps calls of one method together in time order.
            sb.Append(@"AND rls.deleted IS NULL AND NOT EXISTS (SELECT 1 FROM t_sync_log WHERE fk_message_id=rl.pk_message_id AND fk_peer_id=@pid) ");
            sb.Append(@"ORDER BY method_id, invoke_date");
            dbkey.Add(DbManager.GetDbParameter("@pid", pid));

            // Checked only after the query text is built, but before any database access; a null
            // list fails here.
            Assert.Argument(l, "l");

            // avoid double sent
            List<Guid> already_sent_list;
            // Finds or creates this peer's list of ids returned by the previous call.
            lock(m_last_sync_sent) {
                if(!m_last_sync_sent.ContainsKey(pid))
                    m_last_sync_sent.Add(pid, new List<Guid>());
                already_sent_list = m_last_sync_sent[pid];
            }
            lock(already_sent_list) {

                int count = 0;
                List<MessageForSyncEntry> l0 = new List<MessageForSyncEntry>();


                using (DbDataReader reader = DbManager.ExecuteReader(null, sb.ToString(), dbkey.ToArray())) {
                    if (reader == null)
                        return;
                    while (reader.Read()) {
                        DbManager.AssertDbNull(reader, 0);
                        DbManager.AssertDbNull(reader, 1);
                        MessageForSyncEntry m = new MessageForSyncEntry(reader.GetGuid(0), reader.GetDateTime(1), Global.Data.PeerId);

                        // Messages returned in the previous batch for this peer are held back in
                        // l0 so that messages not yet handed out take the available slots first.
                        if (already_sent_list.Contains(m.MessageId)) {
                            l0.Add(m); // first, add to temporary list
                        }
                        else {
                            l.Add(m);
                            // The test uses the value before incrementing, so with max 2 the loop
                            // stops after the fourth new message has been added.
                            if (count++ > max) {
                                break;
                            }
                        }
                    }

                }

                // complete list?
                if (count <= max && l0.Count > 0) {
                    // Deferred messages fill the remaining room, walked from the end of l0.
                    // Starting at count 1 with max 2, the test passes at 1 and 2, so two deferred
                    // ids are added; after a break, count already exceeds max and none are.
                    for (int i = l0.Count - 1; i >= 0 && count++ <= max; i--) {
                        l.Add(l0[i]);
                    }
                    l0.Clear();
                }

                //reset list of "already sent"
                already_sent_list.Clear();

                // The list is replaced with every id returned now, deferred ones included, so
                // messages still unacknowledged at the next call are deferred again.
                foreach (MessageForSyncEntry m in l)
                    already_sent_list.Add(m.MessageId);
            }

        }

        /// <summary>
        /// Compute the method invocation list addressed directly to the given peer
        /// </summary>
        /// <param name="l">List in which results will be put</param>
        /// <param name="pid">Peer id</param>
        /// <param name="max">How many method invocations must be computed</param>
        public void AskForSynchronizationPeer(IList l, Guid pid, int max) {
            // A null list returns without a query.
            int count = 0;
            if (l == null)
                return;
            // Only messages addressed to pid directly, not sent by pid and not yet acknowledged by
            // it, oldest first; no deferral list is used here.
            const string sql = @"SELECT pk_message_id, invoke_date FROM t_redo_log WHERE fk_peer_to_id=@pid AND fk_peer_from_id<>@pid " +
                @"AND pk_message_id NOT IN (SELECT fk_message_id FROM t_sync_log WHERE fk_peer_id=@pid) ORDER BY invoke_date ASC";
            using (DbDataReader reader = DbManager.ExecuteReader(null, sql, DbManager.GetDbParameter("@pid", pid))) {
                if (reader == null)
                    return;
                while (reader.Read()) {
                    DbManager.AssertDbNull(reader, 0);
                    DbManager.AssertDbNull(reader, 1);
                    MessageForSyncEntry m = new MessageForSyncEntry(reader.GetGuid(0), reader.GetDateTime(1), Global.Data.PeerId);
                    l.Add(m);
                    // As in AskForSynchronizationGroup the test uses the value before
                    // incrementing: max 0 yields two entries before the break.
                    if (count++ > max) {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Get messages for a list of group, ordered by method and date,
        /// or register the given restauration for the peer.
        /// </summary>
        /// <param name="l">list in which to put the results</param>
        /// <param name="pid">peer id</param>
        /// <param name="grps">groups of the peer</param>
        /// <param name="max">max number of messages to send</param>
        /// <param name="re">restauration to register, or null</param>
        public void AskForSynchronizationAll(List<MessageForSyncEntry> l, Guid pid, List<IGroup> grps, int max, IRestaurationEntry re) {
            // Passing a restoration entry only registers it and returns; l is left untouched and
            // no query runs.
            if (re != null) {
                RegisterRestauration(re, pid, grps);
                return;
            }

            IRestaurationEntry pre = GetPeerRestauration(pid);
            if (pre != null)
                Console.Out.WriteLine(" > Found restauration for '{0}' with {1} groups", pid, ((RestaurationEntry)pre).GroupsCount);

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT DISTINCT pk_message_id, invoke_date, method_id ");
            sb.Append(@"FROM t_redo_log as rl ");
            sb.Append(@"LEFT JOIN t_redo_log_sources as rls ON rls.fk_message_id=rl.pk_message_id ");
            sb.Append(@"WHERE ");
            // {0} receives the peer's group IN list and {1} the restored groups. A message matches
            // when it is addressed to pid, when its target equals its own group id, or when its
            // group is one of pid's groups.
            sb.Append(@"( fk_peer_to_id=@tpid OR (fk_peer_to_id=fk_group_id) {0} ) ");
            // Same sender filter as AskForSynchronizationGroup: none at all for a restoration that
            // is not a group restoration.
            if (pre == null)
                sb.Append(@"AND fk_peer_from_id<>@fpid ");
            else if (pre is GroupRestaurationEntry)
                sb.Append(@"AND (fk_peer_from_id<>@fpid {1})"); // allow to send MI that will be refused just after
            sb.Append(@"AND rls.deleted IS NULL AND NOT EXISTS (SELECT 1 FROM t_sync_log WHERE fk_message_id=rl.pk_message_id AND fk_peer_id=@pid) ");
            sb.Append("ORDER BY method_id, invoke_date");

            int count = 0;
            if (l == null)
                return;

            int p = 0;
            // Slots: @tpid, one per group, @pid, plus @fpid without restoration, or @fpid and one
            // per restored group for a group restoration. Two peer groups with a three-group
            // restoration give 2 + 2 + 3 + 1 = 8 slots.
            int np = (grps == null ? 0 : grps.Count) + 2;
            if (pre == null)
                np++;
            else if (pre is GroupRestaurationEntry)
                np += ((GroupRestaurationEntry)pre).Groups.Count + 1;

            IDbDataParameter[] dbkey = new IDbDataParameter[np];

            // Slot 0 is always @tpid; group parameters start at slot 1.
            dbkey[p] = DbManager.GetDbParameter("@tpid", pid);

            // Groups belonging
            StringBuilder ors = new StringBuilder();
            if (grps != null && grps.Count > 0) {
                ors.Append(@"OR fk_group_id IN (");
                for (int i = 0; i < grps.Count; i++) {
                    if (grps[i] == null)
                        continue;
                    // Names lag slots by one: the first group is named @p0 and stored in slot 1,
                    // the second @p1 in slot 2. Null groups are skipped without taking a slot or a
                    // name.
                    if (p != 0)
                        ors.Append(",@p" + p);
                    else ors.Append("@p" + p);
                    p++;
                    dbkey[p] = DbManager.GetDbParameter("@p" + (p - 1), ((ISEObject)grps[i]).Id);
                }
                ors.Append(@")");
            }
            // Not from me
            string orsgrps = string.Empty;
            if (pre == null) {
                // @fpid takes the slot after the last group parameter.
                dbkey[++p] = DbManager.GetDbParameter("@fpid", pid);
            }
            else if (pre is GroupRestaurationEntry) {
                dbkey[++p] = DbManager.GetDbParameter("@fpid", pid);

                StringBuilder oors = new StringBuilder();
                List<Guid> grps0 = ((GroupRestaurationEntry)pre).Groups;
                if (grps0 != null && grps0.Count > 0) {
                    for (int i = 0; i < grps0.Count; i++) {
                        // Restored groups continue from the @fpid slot: with @fpid in slot 3 they
                        // are named @p3, @p4 and stored in slots 4, 5, so their names never
                        // collide with the peer-group names.
                        oors.Append(" OR fk_group_id=@p" + p);
                        p++;
                        dbkey[p] = DbManager.GetDbParameter("@p" + (p - 1), grps0[i]);
                    }
                }
                orsgrps = oors.ToString();
            }

            // @pid takes the last slot, after the group and sender parameters.
            dbkey[++p] = DbManager.GetDbParameter("@pid", pid);

            // avoid double sending
            List<Guid> already_sent_list;
            lock (m_last_sync_sent) {
                if (!m_last_sync_sent.ContainsKey(pid))
                    m_last_sync_sent.Add(pid, new List<Guid>());
                already_sent_list = m_last_sync_sent[pid];
            }

            lock (already_sent_list) {

                List<MessageForSyncEntry> l0 = new List<MessageForSyncEntry>();

                // Both placeholders are filled; when there is no group restoration the text
                // contains no {1} and orsgrps stays empty.
                using (DbDataReader reader = DbManager.ExecuteReader(null,
                        string.Format(sb.ToString(), ors, orsgrps), dbkey)) {
                    if (reader == null)
                        return;

                    while (reader.Read()) {
                        DbManager.AssertDbNull(reader, 0);
                        DbManager.AssertDbNull(reader, 1);
                        MessageForSyncEntry m = new MessageForSyncEntry(reader.GetGuid(0), reader.GetDateTime(1), Global.Data.PeerId);

                        if (already_sent_list.Contains(m.MessageId)) {
                            l0.Add(m); // first, add to temporary list
                        } else {
                            l.Add(m);
                            // Here the count is incremented before the test, so max 2 lets three
                            // new messages in before the loop breaks.
                            if (++count > max) {
                                break;
                            }
                        }
                    }
                }

                // complete list?
                if (count <= max && l0.Count > 0) {
                    // Same refill as above: deferred ids from the end of l0 fill whatever room is
                    // left below max.
                    for (int i = l0.Count - 1; i >= 0 && count++ <= max; i--) {
                        l.Add(l0[i]);
                    }
                    l0.Clear();
                }

                // If we have nothing to sync and no already-sent MI, at least we should stop the restaurationEntry...
                if (l.Count == 0 && already_sent_list.Count == 0 && null != pre && null != grps &&
                    ((pre is GroupRestaurationEntry && ((GroupRestaurationEntry)pre).ContainsGroups(grps)) ||
                      !(pre is GroupRestaurationEntry) && ((RestaurationEntry)pre).GroupsCount <= grps.Count)) {

                    // Reached only when nothing is left to send, nothing was outstanding from the
                    // previous batch, and the restoration covers no more than the peer's groups:
                    // ContainsGroups for a group restoration, GroupsCount at most grps.Count
                    // otherwise. The restoration is then traced with its groups and closed with
                    // reason Normal.
                    StringBuilder sgrps = new StringBuilder();

                    foreach (IGroup g in grps) {
                        if (sgrps.Length > 0)
                            sgrps.Append(',');
                        sgrps.Append(((ISEObject)g).Id.ToString());
                    }

                    System.Diagnostics.Trace.WriteLine(string.Format("(!)> End of restauration2 for '{0}' ({1}/{2}/{3}/{4}/{5})",
                            pre.Peerid, l.Count, already_sent_list.Count, pre.GetType().FullName,
                            sgrps, pre is GroupRestaurationEntry ? ((GroupRestaurationEntry)pre).ContainsGroups(grps) : ((RestaurationEntry)pre).GroupsCount <= grps.Count));
                    ClosePeerRestauration(pre);
                }

                //reset list of "already sent"
                already_sent_list.Clear();

                // The deferral list is rebuilt from the entries returned now.
                foreach (MessageForSyncEntry m in l)
                    already_sent_list.Add(m.MessageId);
            }
        }

        #region helper access

        /// <summary>
        /// With zero groups the whole restoration entry is registered; otherwise a group sync is
        /// registered for pid and these groups. A peer id that differs from the entry's is only
        /// traced, not rejected.
        /// </summary>
        static void RegisterRestauration(IRestaurationEntry re, Guid pid, List<IGroup> grps) {
	        if (re.Peerid != pid) {
		        System.Diagnostics.Trace.WriteLine("!> Do not register restauration: " + re.Peerid + "/" + pid);
	        }
            System.Diagnostics.Trace.WriteLine(string.Format("(!)> Register restauration for '{0}' with {1} groups", pid, grps.Count));
            // A null entry or an empty peer id throws ArgumentException.
            if (re == null || pid == Guid.Empty || grps.Count < 0)
                throw new ArgumentException("restauration args");
            if (grps.Count == 0)
                RestaurationManager.Get().RegisterRestauration(re, 0);
            else
                RestaurationManager.Get().RegisterGroupSync(pid, grps);
        }

        IRestaurationEntry GetPeerRestauration(Guid pid) {
            // Null means no restoration is running for the peer.
            return RestaurationManager.Get().GetCurrentRestaurationForPeer(pid);
        }

        void ClosePeerRestauration(IRestaurationEntry re) {
            // Null is ignored, so a result of GetPeerRestauration can be passed directly.
            if(re != null)
                RestaurationManager.Get().CloseRestauration(re, RestaurationClosingReason.Normal);
        }

        /// <summary>
        /// Acknowledge method synchronization, mustn't be called if the message is already processed.
        /// To be called after the method is processed for P2P methods synchronization. This way, when a
        /// synchronization peer is reset, it can synch back all other methods from other peers. If there
        /// is a better way, please do it..
        /// </summary>
        /// <param name="mid">Message id of the acknowledged method invocation message</param>
        /// <param name="pid">Peer who asked for the method synchronization</param>
        /// <param name="dt">Method invocation time</param>
        public void AcknowledgeMethodInvocation(Guid mid, Guid pid, DateTime dt) {
            // An empty peer id and the local peer are never recorded as having acknowledged
            // anything.
            if (pid == Guid.Empty || pid == Global.Data.PeerId)
                return;
            Assert.Date(dt, "dt");
            try {
                int? val = null;
                // The UNION yields 1 when pid has already acknowledged mid and 2 when mid is in
                // the redo log. The sum is 2 only when the message is logged and not yet
                // acknowledged; 1 (ack without log), 3 (already acknowledged) or null (neither)
                // insert nothing.
                const string sql = " SELECT 1 AS n FROM t_sync_log a WHERE fk_message_id=@mid0 AND fk_peer_id=@pid " +
                    @"UNION ALL " +
                    @"SELECT 2 AS n FROM t_redo_log a WHERE pk_message_id=@mid1";
                using (DbDataReader reader = DbManager.ExecuteReader(null, sql,
                        DbManager.GetDbParameter("@mid0", mid),
                        DbManager.GetDbParameter("@pid", pid),
                        DbManager.GetDbParameter("@mid1", mid)
                    )) {
                        while (reader.Read()) {
                            val = (val ?? 0) + reader.GetInt32(0);
                        }
                    }
                if (val != null && val.Value == 2) {
                    // dt is stored as sync_log_date; a non-null date is what
                    // GetUnsynchronizedPeers tests for, and the row's presence is what the
                    // AskForSynchronization queries test for.
                    DbManager.ExecuteInsertQuery(null, @"INSERT INTO t_sync_log (fk_message_id, fk_peer_id, sync_log_date) VALUES(@mid, @pid, @d)",
                        DbManager.GetDbParameter("@mid", mid), DbManager.GetDbParameter("@pid", pid), DbManager.GetDbParameter("@d", dt));
                }
            } catch (Exception e) {
                // Failures are written to the console and not rethrown.
                Console.Out.WriteLine("Ack Log Worker:   m:{0} f:{1}", mid, pid);
                Console.Out.WriteLine(e);
            }
        }

        /// <summary>
        /// Reset method invocation acknowledge for given peer
        /// </summary>
        /// <param name="pid">Peer id</param>
        public void ResetMethodInvocationAckForPeer(Guid pid) {
            try {
                // Every acknowledgement from pid is deleted, so all its messages become candidates
                // again in the AskForSynchronization queries; errors are only logged.
                DbManager.ExecuteNonQuerySimple(null, @"DELETE FROM t_sync_log WHERE fk_peer_id=@pid", DbManager.GetDbParameter("@pid", pid));
            } catch (Exception e) {
                Console.Out.WriteLine("Reset method invocation for peer {0}", pid);
                Console.Out.WriteLine("{0}", e);
            }
        }

        /// <summary>
        /// Reset method invocations for the given peer and group
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="gid"></param>
        public void ResetGroupMethodInvocationAckForPeer(Guid pid, Guid gid, bool prepareRestore) {
            int cnt;
            try {
                // Only acknowledgements of messages belonging to gid are removed.
                cnt = DbManager.ExecuteNonQuerySimple(null, @"DELETE FROM t_sync_log WHERE " +
                    @"fk_peer_id=@pid " +
                    @"AND EXISTS(SELECT 1 FROM t_redo_log as r WHERE r.fk_group_id=@gid AND fk_message_id=r.pk_message_id)", DbManager.GetDbParameter("@pid", pid), DbManager.GetDbParameter("@gid", gid));
            } catch (Exception e) {
                Console.Out.WriteLine("Reset method invocation for peer {0} and group {1}", pid, gid);
                Console.Out.WriteLine("{0}", e);
                // On failure the method returns before any restoration is registered; when
                // prepareRestore is set, a group sync for pid and gid is registered after a
                // successful delete.
                return;
            }
            // A restore bloc is needed, to send all group's MI
            if (prepareRestore)
                RestaurationManager.Get().RegisterGroupSync(pid, gid);
        }


        /// <summary>
        /// Reset method invocations linked to the given object id
        /// </summary>
        /// <param name="sid">Object id</param>
        public static void ResetMethodInvocationAckForObject2(Guid xpid, Guid tid, Guid oid, Guid sid) {
            // Peer is excluded, because peer already processed
            // the call that had triggered the ack telling him to reset.
            try {
                // First, acknowledgements by peers other than xpid are removed for messages of
                // type tid on object oid that have sid among their sources, so those peers receive
                // them again.
                DbManager.ExecuteNonQuerySimple(null, @"DELETE FROM t_sync_log WHERE fk_peer_id!=@xpid AND fk_message_id in (" +
                    @"SELECT r.pk_message_id FROM t_redo_log as r, t_redo_log_sources as s " +
                    @"WHERE type_id=@tid AND object_id=@oid AND r.pk_message_id=s.fk_message_id AND s.source_id=@sid" +
                    @")", DbManager.GetDbParameter("@xpid", xpid), DbManager.GetDbParameter("@tid", tid), 
                    DbManager.GetDbParameter("@oid", oid), DbManager.GetDbParameter("@sid", sid));

                // Then such messages not sent by xpid or the local peer are re-attributed to the
                // local peer, so the fk_peer_from_id<>pid filter in the AskForSynchronization
                // queries no longer holds them back from their original sender.
                DbManager.ExecuteNonQuerySimple(null, @"UPDATE t_redo_log SET fk_peer_from_id=@newPid" + 
                    @" WHERE fk_peer_from_id<>@xpid AND fk_peer_from_id<>@pid AND type_id=@tid AND object_id=@oid AND" +
                    @" EXISTS (SELECT 1 FROM t_redo_log_sources WHERE pk_message_id=fk_message_id AND source_id=@sid)", 
                    DbManager.GetDbParameter("@newPid", Global.Data.PeerId), DbManager.GetDbParameter("@xpid", xpid),
                    DbManager.GetDbParameter("@pid", Global.Data.PeerId), 
                    DbManager.GetDbParameter("@tid", tid), DbManager.GetDbParameter("@oid", oid), DbManager.GetDbParameter("@sid", sid));
                
            } catch (Exception e) {
                // Errors are only logged; this static variant notifies no message processor.
                Console.Out.WriteLine("Reset method invocation for object {0}", sid);
                Console.Out.WriteLine("{0}", e);
            }
        }


        
        /// <summary>
        /// Reset method invocation for the given object id, including updates concerning the given 
        /// ObjectId (source_id)
        /// 
        /// </summary>
        /// <param name="sid">Object id</param>
        public void ResetMethodInvocationAckForObject(Guid xpid, Guid tid, Guid oid, Guid sid) {
            // Peer is excluded, because peer already processed
            // the call that had triggered the ack telling him to reset.
            try {
                        // Same two statements as ResetMethodInvocationAckForObject2: drop other
                        // peers' acknowledgements, then re-attribute messages not sent by xpid or
                        // the local peer to the local peer.
                        DbManager.ExecuteNonQuerySimple(null, @"DELETE FROM t_sync_log WHERE fk_peer_id!=@xpid AND fk_message_id in (" +
                @"SELECT r.pk_message_id FROM t_redo_log as r, t_redo_log_sources as s " +
                @"WHERE type_id=@tid AND object_id=@oid AND r.pk_message_id=s.fk_message_id AND s.source_id=@sid" +
                @")", DbManager.GetDbParameter("@xpid", xpid), DbManager.GetDbParameter("@tid", tid), 
                DbManager.GetDbParameter("@oid", oid), DbManager.GetDbParameter("@sid", sid));

                DbManager.ExecuteNonQuerySimple(null, @"UPDATE t_redo_log SET fk_peer_from_id=@newPid" + 
                    @" WHERE fk_peer_from_id<>@xpid AND fk_peer_from_id<>@pid AND type_id=@tid AND object_id=@oid AND" +
                    @" EXISTS (SELECT 1 FROM t_redo_log_sources WHERE pk_message_id=fk_message_id AND source_id=@sid)", 
                    DbManager.GetDbParameter("@newPid", Global.Data.PeerId), DbManager.GetDbParameter("@xpid", xpid),
                    DbManager.GetDbParameter("@pid", Global.Data.PeerId), 
                    DbManager.GetDbParameter("@tid", tid), DbManager.GetDbParameter("@oid", oid), DbManager.GetDbParameter("@sid", sid));

            // If object is reaaly created, we should signal the mpi to free any queued message related to this sources.
            if (_mpi != null)
	           _mpi.AllowMessage(sid);

            } catch (Exception e) {
                // The notification sits inside the try, so it is skipped when either statement
                // throws; errors are only logged.
                Console.Out.WriteLine("Reset method invocation for object {0}", sid);
                Console.Out.WriteLine("{0}", e);
            }
        }

        /// <summary>
        /// Reset method invocation for the given object id,
        /// 
        /// </summary>
        /// <param name="sid">Object id</param>
        public void ResetMethodInvocationAckForPeerForObject(Guid pid, Guid sid) {
            // The local peer's acknowledgements are left alone.
            if (pid == Global.Data.PeerId)
			    return;
            try {
                // Removes pid's acknowledgements for every message having sid as a source,
                // whatever type or object the message targets.
                DbManager.ExecuteNonQuerySimple(null, @"DELETE FROM t_sync_log WHERE fk_peer_id=@pid AND fk_message_id in (" +
                    @"SELECT fk_message_id FROM t_redo_log_sources as s WHERE s.source_id=@sid" +
                    @")", DbManager.GetDbParameter("@pid", pid), DbManager.GetDbParameter("@sid", sid));
            } catch (Exception e) {
                Console.Out.WriteLine("Reset method invocation for peer {0} and object {1}", pid, sid);
                Console.Out.WriteLine("{0}", e);
            }
        }

        /// <summary>
        /// Enable or disable method invocation for a set of object
        /// </summary>
        /// <param name="t"></param>
        /// <param name="sids"></param>
        /// <param name="enable"></param>
        public void EnableMethodInvocations(IDbTransaction t, List<Guid> sids, bool enable) {

            // The ids are written into the statement as quoted text in their default Guid format
            // rather than as parameters; two ids give "IN ('…','…')". A null or empty list returns
            // before any database call.
            StringBuilder sb = new StringBuilder("UPDATE t_redo_log_sources SET deleted=@deleted WHERE source_id IN (");
            if (sids == null || sids.Count == 0)
                return;
            for (int i = 0; i < sids.Count; i++) {
                if (i > 0)
                    sb.Append(',');
                sb.Append('\'');
                sb.Append(sids[i]);
                sb.Append('\'');
            }
            sb.Append(')');
            try {
                // Enabling sets deleted to NULL, so the sources count again in the
                // AskForSynchronization queries and in the join of GetMethodsSend; disabling sets
                // 1 and hides them. Errors are written to standard error and rethrown.
                if (enable)
                    DbManager.ExecuteNonQuerySimple(t, sb.ToString(),DbManager.GetDbParameter("@deleted", DBNull.Value));
                else
                    DbManager.ExecuteNonQuerySimple(t, sb.ToString(), DbManager.GetDbParameter("@deleted", 1));
            }
            catch (Exception e) {
                Console.Error.WriteLine(e);
                throw e;
            }
        }

        /// <summary>
        /// Delete method invocation at the given object and type (EntityMapping) id
        /// </summary>
        /// <param name="managerType">Type of the manager (object container type)</param>
        /// <param name="oid">Object id (method invoker id)</param>
        /// <param name="gid">Group id</param>
        /// <param name="tpid">To peer invocation</param>
        /// <param name="sid">Source id (Note: delete method invocations for this source)</param>
        /// <param name="midx">Method index or -1</param>
        /// <param name="delPred">A predicate to test before actually deleting the mi</param>
        public void DeleteMethodInvocations(Type managerType, Guid oid, Guid gid, Guid tpid, Guid sid, int midx, Predicate<RedoLogEntry> delPred) {
            // Without a predicate nothing is deleted.
            if (delPred == null)
                return;
            List<RedoLogEntry> res = new List<RedoLogEntry>();
            IObjectService os = ObjectServiceSingleton.Get();
            // The type id comes from the entity mapping of managerType; an unmapped type returns
            // silently.
            EntityMapping em = os.FindEntityMapping(managerType);
            if (em == null)
                return;
            // -1 makes every method index match.
            FindMethodInvocation(res, gid, tpid, em.TypeId, oid, sid, -1 /* everyone !*/, true);
            foreach (RedoLogEntry rle in res) {
                // For each entry the predicate accepts, only sid is removed from its sources; the
                // log row disappears only when no other source remains, and with sid Guid.Empty
                // every source goes.
                if (delPred(rle))
                    DeleteMethodInvocationForPeer(null, rle.MessageId, sid);
            }
        }

        /// <summary>
        /// 
        /// Delete method invocation at the given object and type (EntityMapping) id
        /// 
        /// <param name="tid">Type id</param>
        /// <param name="oid">Object id</param>
        /// <param name="sid">Source id (filtered)</param>
        /// <param name="midx">Method index or -1</param>
        /// <param name="tmp">Is this invocation temporary?</param>
        /// </summary>
        public void DeleteMethodInvocation(Guid gid, Guid tpid, Guid fpid, Guid tid, Guid oid, Guid sid, int midx, bool tmp) {

            // Type and object always filter; method index, group, target and sender filter only
            // when not -1 or Guid.Empty. For midx 4 with gid set and other ids empty the filter is
            // "type_id=@tid AND object_id=@oid AND method_id=@mi AND fk_group_id=@gid".
            string sql = @"SELECT pk_message_id FROM t_redo_log WHERE {0}";

            try {
                List<IDbDataParameter> parms = new List<IDbDataParameter>();
                StringBuilder filter = new StringBuilder("type_id=@tid AND object_id=@oid");

                parms.Add(DbManager.GetDbParameter("@tid", tid));
                parms.Add(DbManager.GetDbParameter("@oid", oid));

                if (midx != -1) {
                    filter.Append(" AND method_id=@mi");
                    parms.Add(DbManager.GetDbParameter("@mi", midx));
                }

                if (gid != Guid.Empty) {
                    filter.Append(" AND fk_group_id=@gid");
                    parms.Add(DbManager.GetDbParameter("@gid", gid));
                }

                if (tpid != Guid.Empty) {
                    filter.Append(" AND fk_peer_to_id=@ptid");
                    parms.Add(DbManager.GetDbParameter("@ptid", tpid));
                }
                if (fpid != Guid.Empty) {
                    filter.Append(" AND fk_peer_from_id=@pfid");
                    parms.Add(DbManager.GetDbParameter("@pfid", fpid));
                }

                using (DbDataReader reader = DbManager.ExecuteReader(null, string.Format(sql, filter), parms.ToArray())) {
                    while (reader.Read()) {
                        // Each message found loses the sid source through RemoveObjectFromMethod,
                        // each in its own activity since no transaction is passed.
                        RemoveObjectFromMethod(null, reader.GetGuid(0), sid);
                    }
                }
            } catch (Exception e) {
                Console.Error.WriteLine(e);
                // Errors are written to standard error and rethrown.
                throw e;
            }
        }

        /// <summary>
        /// 
        /// Delete method invocation for a given peer id
        /// 
        /// <param name="tr"></param>
        /// <param name="mid">Method invocation id</param>
        /// <param name="sid">Source id</param>
        /// </summary>
        public void DeleteMethodInvocationForPeer(IDbTransaction tr, Guid mid, Guid sid) {
            // Removal goes through RemoveObjectFromMethod, so the log row is kept while other
            // sources remain.
            RemoveObjectFromMethod(tr, mid, sid);
        }

        /// <summary>
        /// 
        /// Delete method invocation for a given group id
        /// 
        /// <param name="gid">Group id</param>
        /// <param name="excludeMethods">Array of indexes or negatives</param>
        /// </summary>
        public void DeleteMethodInvocationForGroup(IDbTransaction t, Guid gid, params int[] excludeMethods) {
            // Log rows of the group are deleted directly, without first removing their
            // t_redo_log_sources rows.
            StringBuilder sb = new StringBuilder(@"DELETE FROM t_redo_log WHERE fk_group_id=@gid");
            
            // Group and exluded method index
            int p = 1;
            // Slot 0 holds @gid and slot i the excluded index at position i-1. Negative entries
            // add no condition: [3,-1,5] yields "AND method_id!=@p1 AND method_id!=@p3" and slot 2
            // gets no parameter.
            if (excludeMethods != null)
                p += excludeMethods.Length;

            try {
                IDbDataParameter[] parms = new IDbDataParameter[p];
                parms[0] = DbManager.GetDbParameter("@gid", gid);
                if (excludeMethods != null && excludeMethods.Length > 0) {
                    for (int i = 1; i < p; i++) {
                        if (excludeMethods[i - 1] < 0)
                            continue;
                        sb.AppendFormat(" AND method_id!=@p{0}", i);
                        parms[i] = DbManager.GetDbParameter("@p" + i, excludeMethods[i - 1]);
                    }
                }
                // Runs inside the caller's transaction t.
                DbManager.ExecuteNonQuerySimple(t, sb.ToString(), parms);
            } catch (Exception e) {
                Console.Out.WriteLine("delete method invocation for group {0}", gid);
                Console.Out.WriteLine("{0}", e);
                // Errors are logged and rethrown with the original exception.
                throw;
            }
        }

        /// <summary>
        /// 
        /// Get messages id for a list of group, ordered by date
        /// 
        /// <param name="l">list in which to put the results</param>
        /// <param name="pid">current peer id</param>
        /// <param name="grps">groups to which we belong</param>
        /// <param name="max">max number of messages to send</param>
        /// </summary>
        public void AskForSynchronizationAll(List<Guid> l, Guid pid, List<Guid> grps, int max) {

            // Same selection as the other AskForSynchronizationAll, but with group ids and message
            // ids instead of group objects and entries; a null list returns before anything else.
            if (l == null)
                return;

            IRestaurationEntry pre = GetPeerRestauration(pid);
            if (pre != null)
                Console.Out.WriteLine(" > Found restauration for '{0}' with {1} groups", pid, ((RestaurationEntry)pre).GroupsCount);

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT DISTINCT pk_message_id, invoke_date, method_id ");
            sb.Append(@"FROM t_redo_log as rl ");
            sb.Append(@"LEFT JOIN t_redo_log_sources as rls ON rls.fk_message_id=rl.pk_message_id ");
            sb.Append(@"WHERE ");
			sb.Append(@"( fk_peer_to_id=@tpid OR (fk_peer_to_id=fk_group_id) {0} ) ");

            if (pre == null)
				sb.Append(@"AND fk_peer_from_id<>@fpid ");
			else if (pre is GroupRestaurationEntry)
		        sb.Append(@"AND (fk_peer_from_id<>@fpid {1})"); // allow to send MI that will be refused just after (but method is already on the way)
			sb.Append(@"AND rls.deleted IS NULL AND NOT EXISTS (SELECT 1 FROM t_sync_log WHERE fk_message_id=rl.pk_message_id AND fk_peer_id=@pid) ");
            sb.Append("ORDER BY method_id, invoke_date");

            int count = 0;
            
            // A group restoration without a group list is closed and treated as absent, before the
            // parameter count below reads its Groups.Count.
            if (null != pre && pre is GroupRestaurationEntry && ((GroupRestaurationEntry)pre).Groups == null) {
                System.Diagnostics.Trace.WriteLine("!> GrpRE null");
                ClosePeerRestauration(pre);
                pre = null;
            }

            int p = 0;
            // Same slot layout as the other overload: @tpid, one per group, @fpid and restored
            // groups as applicable, then @pid.
            int np = (grps == null ? 0 : grps.Count) + 2;
            if (pre == null)
                np++;
            else if (pre is GroupRestaurationEntry)
                np += ((GroupRestaurationEntry)pre).Groups.Count + 1;
            
            IDbDataParameter[] dbkey = new IDbDataParameter[np];

            dbkey[p] = DbManager.GetDbParameter("@tpid", pid);

            // Groups belonging
            StringBuilder ors = new StringBuilder();
            if (grps != null && grps.Count > 0) {
                ors.Append(@"OR fk_group_id IN (");
                for (int i = 0; i < grps.Count; i++) {
                    // Empty group ids are skipped without taking a slot or a name.
                    if (grps[i] == Guid.Empty)
                        continue;
                    if (p != 0)
                        ors.Append(",@p" + p);
                    else ors.Append("@p" + p);
                    p++;
                    dbkey[p] = DbManager.GetDbParameter("@p" + (p-1), grps[i]);
                }
                ors.Append(@")");
            }
            // Not from me
            string orsgrps = string.Empty;
            if (pre == null) {
                dbkey[++p] = DbManager.GetDbParameter("@fpid", pid);
            }
            else if (pre is GroupRestaurationEntry) {
                dbkey[++p] = DbManager.GetDbParameter("@fpid", pid);

				StringBuilder oors = new StringBuilder();
                List<Guid> grps0 = ((GroupRestaurationEntry)pre).Groups;
                if (grps0 != null && grps0.Count > 0) {
                    for (int i = 0; i < grps0.Count; i++) {
						oors.Append(" OR fk_group_id=@p" + p);
                        p++;
                        dbkey[p] = DbManager.GetDbParameter("@p" + (p - 1), grps0[i]);
                    }
                }
				orsgrps = oors.ToString();
            }

            dbkey[++p] = DbManager.GetDbParameter("@pid", pid);

            // avoid double sending
            List<Guid> already_sent_list;
            lock (m_last_sync_sent) {
                if (!m_last_sync_sent.ContainsKey(pid))
                    m_last_sync_sent.Add(pid, new List<Guid>());
                already_sent_list = m_last_sync_sent[pid];
            }

            lock (already_sent_list) {

                List<Guid> l0 = new List<Guid>();

                using (DbDataReader reader = DbManager.ExecuteReader(null,
                        string.Format(sb.ToString(), ors, orsgrps), dbkey)) {
                            if (reader == null)
                                return;

                            while (reader.Read()) {
                                DbManager.AssertDbNull(reader, 0);
                                // Only the id is read; the date and method columns serve DISTINCT
                                // and ordering.
                                Guid mid = reader.GetGuid(0);
                                
                                if (already_sent_list.Contains(mid)) {
                                    l0.Add(mid); // first, add to temporary list
                                } else {
                                    l.Add(mid);
                                    
                                    // Incremented before the test, so max 2 admits three new ids
                                    // before the break.
                                    if (++count > max) {
                                        break;
                                    }
                                }
                            }
                        }

                // complete list?
                if (count <= max && l0.Count > 0) {
                    // Deferred ids from the end of l0 fill whatever room remains below max.
                    for (int i = l0.Count - 1; i >= 0 && count++ <= max; i--) {
                        l.Add(l0[i]);
                    }
                    l0.Clear();
                }

                // If we have nothing to sync and no already-sent MI, at least we should stop the restaurationEntry...
                if (l.Count == 0 && already_sent_list.Count == 0 && null != pre && null != grps &&
                    ((pre is GroupRestaurationEntry && ((GroupRestaurationEntry)pre).ContainsGroups(grps)) ||
                      !(pre is GroupRestaurationEntry) && ((RestaurationEntry)pre).GroupsCount <= grps.Count)) {

                    // Reached when nothing is pending and the restoration's groups are covered by
                    // grps; the ids are joined with commas only for the trace line.
                    StringBuilder sgrps = new StringBuilder();

                        foreach (Guid gid in grps) {
                            if (sgrps.Length > 0)
                                sgrps.Append(',');
                            sgrps.Append(gid.ToString());
                        }

                    System.Diagnostics.Trace.WriteLine(string.Format("(!)> End of restauration1 for '{0}' ({1}/{2}/{3}/{4}/{5})", 
                            pre.Peerid, l.Count, already_sent_list.Count, pre.GetType().Name,
                            sgrps, pre is GroupRestaurationEntry ? ((GroupRestaurationEntry)pre).ContainsGroups(grps) : ((RestaurationEntry)pre).GroupsCount <= grps.Count));
                    ClosePeerRestauration(pre);
                }

                //reset list of "already sent"
                already_sent_list.Clear();
                // The deferral list becomes exactly the ids returned now.
                already_sent_list.AddRange(l);
            }
        
        }

        #endregion

        #region ISynchroService member

        /// <summary>
        /// Redo-log entry interface with no arguments and an invocation is a flag (newly created)
        /// </summary>
        /// <param name="mids"></param>
        /// <returns></returns>
        public List<IRedoLogEntry> GetMethodsSend(IList<Guid> mids) {
            // Null input returns null; an empty list returns an empty list without a query.
            if (mids == null)
                return null;

            List<IRedoLogEntry> l = new List<IRedoLogEntry>();
            if (mids.Count == 0)
                return l;

            	// filter creation
            int pnb = 0; // parameter number
            IDbDataParameter[] parms = new IDbDataParameter[mids.Count];

            StringBuilder sb_msg = new StringBuilder("@p" + pnb);
            parms[pnb] = DbManager.GetDbParameter("@p" + pnb, mids[0]);
            pnb++;
            for (int i = 1; i < mids.Count; i++) {
                sb_msg.Append(",@p" + pnb);
                parms[pnb] = DbManager.GetDbParameter("@p" + pnb , mids[i]);
                pnb++;
            }

            // execute query
            using (DbDataReader reader = DbManager.ExecuteReader(null,
                string.Format(@"SELECT pk_message_id, fk_group_id, fk_peer_from_id, fk_peer_to_id, invoke_date, type_id, " +
                @"object_id, method_id, args, args_size, args_hash FROM t_redo_log AS rl " +
                @"LEFT JOIN t_redo_log_sources AS rls ON rls.fk_message_id=rl.pk_message_id AND rls.deleted IS NULL " +
                @"WHERE pk_message_id IN ({0})",
                sb_msg), parms)) {
                    // The LEFT JOIN repeats a message once per active source row; a null reader
                    // returns null.
                    if (reader == null)
                        return null;

                    // Consecutive rows with the same id are skipped, so a message with three
                    // active sources yields one entry when its rows arrive together.
                    Guid previous_mid = Guid.Empty;

                    while (reader.Read()) {

                        // "Shouldn't happen"
                        DbManager.AssertDbNull(reader, 0);
                        DbManager.AssertDbNull(reader, 1);
                        DbManager.AssertDbNull(reader, 2);
                        DbManager.AssertDbNull(reader, 3);
                        DbManager.AssertDbNull(reader, 4);
                        DbManager.AssertDbNull(reader, 5);
                        DbManager.AssertDbNull(reader, 6);
                        DbManager.AssertDbNull(reader, 7);
                        DbManager.AssertDbNull(reader, 8);
                        DbManager.AssertDbNull(reader, 9);
                        DbManager.AssertDbNull(reader, 10);

                        Guid mid = reader.GetGuid(0);
                        if (mid == previous_mid)
                            continue;

                        Guid gid = reader.GetGuid(1);
                        Guid fpid = reader.GetGuid(2);
                        Guid tpid = reader.GetGuid(3);
                        DateTime dt = reader.GetDateTime(4);
                        Guid tid = reader.GetGuid(5);
                        Guid oid = reader.GetGuid(6); /*object id*/
                        int midx = reader.GetInt32(7);
                        int size = reader.GetInt32(9);

                        // MUST be copied from de stream
                        byte[] buffer; 
                        Assert.Create(buffer = new byte[size]);
                        Assert.True(reader.GetBytes(8, 0, buffer, 0, size) == size);
                        byte[] hash = (byte[])reader.GetValue(10);

						l.Add(new RedoLogEntry(mid, gid, fpid, tpid, dt, tid, oid, midx, buffer, hash));
                        previous_mid = mid;
                    }
                }
            return l;
        }

        /// <summary>
        /// Check method invocation presence for the given peer, in the given groups
        /// This method does not check the register flag.
        /// </summary>
        /// <param name="pid">Peer id</param>
        /// <param name="grps">Groups</param>
        /// <returns>Present principal invocation list</returns>
        public List<IRedoLogEntry> CheckGroupOfPeer(Guid pid, Guid[] grps) {
            // An empty peer id returns null.
            if (pid == Guid.Empty)
                return null;

            List<IRedoLogEntry> l = new List<IRedoLogEntry>();

            // Two fixed parameters (@lpid, @pid) plus one per group.
            int np = 2;
            if (grps != null)
                np += grps.Length;

            IDbDataParameter[] cmdparms = new IDbDataParameter[np];
            cmdparms[0] = DbManager.GetDbParameter("@lpid", Global.Data.PeerId); // local peer id
            cmdparms[1] = DbManager.GetDbParameter("@pid", pid); // peer id
            StringBuilder sbgrp = new StringBuilder();
            if (grps != null) {
                // Two groups give " AND rls.source_id IN (@g0,@g1)"; an empty array adds nothing
                // because the closing parenthesis is appended only when Length > 0.
                for (int i = 0; i < grps.Length && i < np - 2; i++) {
                    // Each group adds another name to one IN list on the source_id column.
                    sbgrp.Append(i == 0 ? " AND rls.source_id IN (@g" + i : ",@g" + i);
                    cmdparms[i + 2] = DbManager.GetDbParameter("@g" + i, grps[i]);
                }
                if (grps.Length > 0)
                    sbgrp.Append(")");
            }

            // execute query
            const string sqlRestore = @"SELECT pk_message_id, rl.fk_group_id, rl.fk_peer_from_id, rl.fk_peer_to_id, invoke_date, type_id, " +
                @"object_id, method_id, args, args_size, args_hash, rls.source_id FROM t_redo_log AS rl " +
                @"INNER JOIN t_redo_log_sources AS rls ON rl.pk_message_id=rls.fk_message_id AND (rl.pk_message_id=rls.source_id OR rl.fk_peer_from_id=@lpid) " +
                @"INNER JOIN t_peer2group AS pg ON rls.source_id=pg.fk_group_id AND pg.fk_peer_id=@pid AND pg.leaved=0 AND pg.revoked=0 " +
                @"WHERE rl.method_id={0}{1}";
            // Selects GroupRecruited invocations (method index inlined as an integer) whose source
            // row names a group pid actively belongs to (not left, not revoked), where the message
            // id equals that source id or the local peer sent the message.
            using (DbDataReader reader = DbManager.ExecuteReader(null,
                string.Format(sqlRestore, (int)RootManagerMethodMapping.GroupRecruited, sbgrp), cmdparms)) {
                if (reader == null)
                    return null;

                while (reader.Read()) {
                    // "Shouldn't happen"
                    DbManager.AssertDbNull(reader, 11);
                    Guid ggid = reader.GetGuid(11);
                    // Groups missing from Global.Data.Groups are skipped before the other columns
                    // are checked.
                    if (!Global.Data.Groups.Contains(ggid))
                        continue;

                    DbManager.AssertDbNull(reader, 0);
                    DbManager.AssertDbNull(reader, 1);
                    DbManager.AssertDbNull(reader, 2);
                    DbManager.AssertDbNull(reader, 3);
                    DbManager.AssertDbNull(reader, 4);
                    DbManager.AssertDbNull(reader, 5);
                    DbManager.AssertDbNull(reader, 6);
                    DbManager.AssertDbNull(reader, 7);
                    DbManager.AssertDbNull(reader, 8);
                    DbManager.AssertDbNull(reader, 9);
                    DbManager.AssertDbNull(reader, 10);
                    Guid mid = reader.GetGuid(0);
                    Guid gid = reader.GetGuid(1);
                    Guid fpid = reader.GetGuid(2);
                    Guid tpid = reader.GetGuid(3);
                    DateTime dt = reader.GetDateTime(4);
                    Guid tid = reader.GetGuid(5);
                    Guid oid = reader.GetGuid(6); /*object id*/
                    int midx = reader.GetInt32(7);
                    int size = reader.GetInt32(9);
                    byte[] buffer; // MUST be copied from de stream
                    Assert.Create(buffer = new byte[size]);
                    Assert.True(reader.GetBytes(8, 0, buffer, 0, size) == size);
                    byte[] hash = (byte[])reader.GetValue(10);

					RedoLogEntry rl =  new RedoLogEntry(mid, gid, fpid, tpid, dt, tid, oid, midx, buffer, hash);
                    // Each entry's arguments are re-encrypted for pid before it is returned.
                    rl.ReCryptArguments(pid);
                    l.Add(rl);
                }
            }
            return l;
        }

        /// <summary>
		/// Only returns groups in which peer is active.
        /// </summary>
        /// <param name="pid"></param>
		/// <returns></returns>
		public IRedoLogEntry GetMethodInvocation(Guid pid, Guid gid) {
            IRedoLogEntry rl = null;
            // An empty peer id returns null without a query.
            if (pid == Guid.Empty)
                return null;

            IDbDataParameter[] cmdparms = new IDbDataParameter[3];
            cmdparms[0] = DbManager.GetDbParameter("@lpid", Global.Data.PeerId); // local peer id
            cmdparms[1] = DbManager.GetDbParameter("@pid", pid); // peer id
            cmdparms[2] = DbManager.GetDbParameter("@gid", gid);

            // execute query
            const string sqlRestore = @"SELECT pk_message_id, rl.fk_group_id, rl.fk_peer_from_id, rl.fk_peer_to_id, invoke_date, type_id, " +
                @"object_id, method_id, args, args_size, args_hash, rls.source_id FROM t_redo_log AS rl " +
                @"INNER JOIN t_redo_log_sources AS rls ON rl.pk_message_id=rls.fk_message_id AND (rl.pk_message_id=rls.source_id OR rl.fk_peer_from_id=@lpid) " +
                @"INNER JOIN t_peer2group AS pg ON rls.source_id=pg.fk_group_id AND pg.fk_peer_id=@pid AND pg.leaved=0 AND pg.revoked=0 " +
                @"WHERE rl.method_id={0} AND rls.source_id=@gid";
            using (DbDataReader reader = DbManager.ExecuteReader(null,
                string.Format(sqlRestore, (int)RootManagerMethodMapping.GroupRecruited), cmdparms)) {
                    if (reader == null)
                        return null;
                    // Only the first row is considered; if its group is missing from
                    // Global.Data.Groups, null is returned without looking further.
                    if (reader.Read()) { 
                        // "Shouldn't happen"
                        DbManager.AssertDbNull(reader, 11);
                        Guid ggid = reader.GetGuid(11);
                        if (!Global.Data.Groups.Contains(ggid)) {
                            return null;
                        }

                        DbManager.AssertDbNull(reader, 0);
                        DbManager.AssertDbNull(reader, 1);
                        DbManager.AssertDbNull(reader, 2);
                        DbManager.AssertDbNull(reader, 3);
                        DbManager.AssertDbNull(reader, 4);
                        DbManager.AssertDbNull(reader, 5);
                        DbManager.AssertDbNull(reader, 6);
                        DbManager.AssertDbNull(reader, 7);
                        DbManager.AssertDbNull(reader, 8);
                        DbManager.AssertDbNull(reader, 9);
                        DbManager.AssertDbNull(reader, 10);
                        Guid mid = reader.GetGuid(0);
                        Guid fpid = reader.GetGuid(2);
                        Guid tpid = reader.GetGuid(3);
                        DateTime dt = reader.GetDateTime(4);
                        Guid tid = reader.GetGuid(5);
                        Guid oid = reader.GetGuid(6); /*object id*/
                        int midx = reader.GetInt32(7);
                        int size = reader.GetInt32(9);
                        byte[] buffer = new byte[size]; // MUST be copied from de stream
                        Assert.True(reader.GetBytes(8, 0, buffer, 0, size) == size);
                        byte[] hash = (byte[])reader.GetValue(10);

                        // The entry is built with the gid argument as its group id; its arguments
                        // are then re-encrypted for pid.
                        rl = new RedoLogEntry(mid, gid, fpid, tpid, dt, tid, oid, midx, buffer, hash);
                        rl.ReCryptArguments(pid);
                    }
                }
            return rl;
        }

        /// <summary>
        /// Get the group and the document of the given content
        /// </summary>
        /// <param name="cid">Content id</param>
        /// <param name="gid">Group id</param>
        /// <param name="did">Document id</param>
        public void GetGroupOfContent(Guid cid, out Guid gid, out Guid did) {
            // An empty content id skips the query and yields two empty ids.
            if (cid != Guid.Empty) {
                IDbDataParameter[] cmdparms = new IDbDataParameter[2];
                cmdparms[0] = DbManager.GetDbParameter("@dcid", cid); // document id
                cmdparms[1] = DbManager.GetDbParameter("@rcid", cid); // release id
                // The id is tried as a document first and then as a release of a document; the
                // first row returned supplies both outputs.
                const string sql = @"SELECT fk_group_id, pk_document_id FROM t_document as d WHERE d.pk_document_id=@dcid "
                                   + @"UNION ALL " +
                                   @"SELECT fk_group_id, d.pk_document_id FROM t_release as r, t_document as d WHERE r.pk_release_id=@rcid "
                                   + @"AND r.fk_document_id=d.pk_document_id";

                using (DbDataReader reader = DbManager.ExecuteReader(null, sql, cmdparms)) {
                    if (reader.Read()) {
                        gid = reader.GetGuid(0);
                        did = reader.GetGuid(1);
                        return;
                    }
                }
            }
            // Reached when nothing matched or cid was empty.
            gid = Guid.Empty;
            did = Guid.Empty;
        }


        /// <summary>
        /// To determine if the local peer is registered from the given group.
        /// This function doesn't care wether the banished flag is up or not.
        /// </summary>
        /// <param name="gid">Group id</param>
        /// <returns>True  if registered, false otherwise</returns>
        public bool? AmIRegistered(Guid gid) {
            // An empty group id throws ArgumentNullException.
            if (gid == Guid.Empty)
                throw new ArgumentNullException();
            const string sql = "SELECT date_join FROM t_peer2group WHERE fk_peer_id=@pid AND fk_group_id=@gid";
            object o = DbManager.ExecuteScalar(null, sql, DbManager.GetDbParameter("@pid", Global.Data.PeerId), DbManager.GetDbParameter("@gid", gid));
            // Three outcomes: no membership row gives false, a NULL date_join gives null,
            // otherwise true unless the date equals TimeManager.MinInvalid.
            if (o == null)
                return false;
            if (o is DBNull)
                return null;
            return !((DateTime)o).Equals(TimeManager.MinInvalid);
        }

        /// <summary>
        /// Determine if the local peer accepted the join membership.
        /// This function doesn't care wether the banished flag is up or not.
        /// </summary>
        /// <param name="gid">Group id</param>
        /// <returns>True  if registered, false otherwise</returns>
        public bool CanIAcceptJoin(Guid gid) {
            if (gid == Guid.Empty)
                throw new ArgumentNullException();
            const string sql = @"SELECT 1 FROM t_peer2group WHERE fk_peer_id=@pid AND fk_group_id=@gid";
            object o = DbManager.ExecuteScalar(null, sql, DbManager.GetDbParameter("@pid", Global.Data.PeerId), DbManager.GetDbParameter("@gid", gid));
            // True only when the local peer has no membership row at all for gid; any row, joined
            // or not, gives false.
            return o == null;
        }

        /// <summary>
        /// Get the group characteristics for the given group id
        /// </summary>
        /// <param name="gid">Group id</param>
        /// <returns>Group characteristics or null</returns>
        public GroupCharacteristic? GetGroupCharacteristics(Guid gid) {
            if (gid == Guid.Empty)
                throw new ArgumentNullException();
            const string sql = @"SELECT flags FROM t_group WHERE pk_group_id=@gid";
            object o = DbManager.ExecuteScalar(null, sql, DbManager.GetDbParameter("@gid", gid));
            // No row or NULL gives null; otherwise the flags value is cast to GroupCharacteristic.
            if (o == null || o is DBNull)
                return null;
            else return (GroupCharacteristic)o;
        }
        
        /// <summary>
        /// Get the date at which the peer left or was revoked from the group, or mindatetime if not applicable.
        /// </summary>
        /// <returns>End date membership</returns>
        public DateTime GetEndMembershipDate(Guid gid, Guid pid) {
            if (gid == Guid.Empty)
                throw new ArgumentNullException();
            const string sql = @"SELECT date_leave, date_revoke FROM t_peer2group WHERE fk_peer_id=@pid AND fk_group_id=@gid";
            using (DbDataReader reader = DbManager.ExecuteReader(null, sql, DbManager.GetDbParameter("@pid", pid), DbManager.GetDbParameter("@gid", gid))) {
                if (reader.Read()) {
                    // The leave date wins when set and the revoke date is missing or earlier;
                    // otherwise the revoke date is used if set. With both set and equal, the
                    // revoke date is returned.
                    if (!reader.IsDBNull(0) && (reader.IsDBNull(1) || reader.GetDateTime(0) > reader.GetDateTime(1)))
                        return reader.GetDateTime(0);
                    if (!reader.IsDBNull(1))
                        return reader.GetDateTime(1);
                }
            }
            // Falls back to the group's deletion date, also when a membership row exists with
            // neither date; TimeManager.MinInvalid when missing, NULL or not a date.
            const string sql2 = @"SELECT date_delete FROM t_group WHERE pk_group_id=@gid";
            object o = DbManager.ExecuteScalar(null, sql2, DbManager.GetDbParameter("@gid", gid));
            if (o == null || o is DBNull || !(o is DateTime))
                return TimeManager.MinInvalid;
            return (DateTime)o;
        }

        /// <summary>
        /// Search groups deriving from the local peer, given the pattern restriction.
        /// This code is for view matchings inside the visualizer.
        /// </summary>
        /// <param name="req">Search pattern</param>
        /// <returns>Search result</returns>
        public string SearchGroup(string req) {
            // The result is a bencoded list: "l", one dictionary per group, then "e".
            StringBuilder sb = new StringBuilder("l");
            if(string.IsNullOrEmpty(req))
                return "ld5:error9:empty_reqee";// invalid key=11, empty request key=9
            // Only non-early, undeleted groups (date_delete equal to MinInvalid) with a matching
            // name and at least one membership with a valid join date, not revoked, not left and
            // no date_delete2.
            const string sql = @" SELECT pk_group_id, name, description, grp_type " +
                @"  FROM t_group " +
                @" WHERE early=0 AND date_delete=@deleted AND name like @req" +
                @"   AND pk_group_id IN (SELECT fk_group_id FROM t_peer2group " +
                @"                       WHERE revoked=0 AND date_join IS NOT NULL and date_join !=@date_join " +
                @"                          AND date_delete2 IS NULL AND leaved=0)";
            IDbDataParameter[] cmdparms = new IDbDataParameter[3];
            cmdparms[0] = DbManager.GetDbParameter("@deleted", TimeManager.MinInvalid);
            // '*' becomes the SQL '%' wildcard, so "proj*" searches "proj%"; other LIKE characters
            // pass through unchanged.
            cmdparms[1] = DbManager.GetDbParameter("@req", req.Replace('*', '%'));
            cmdparms[2] = DbManager.GetDbParameter("@date_join", TimeManager.MinInvalid);
            using (DbDataReader reader = DbManager.ExecuteReader(null, sql, cmdparms)) {
                // A null reader returns null instead of a bencoded list.
                if (reader == null)
                    return null;
                BEncodedString s = new BEncodedString();
                while (reader.Read()) {
                    DbManager.AssertDbNull(reader, 0);
                    DbManager.AssertDbNull(reader, 1);
                    DbManager.AssertDbNull(reader, 2);
                    DbManager.AssertDbNull(reader, 3);

                    Guid gid = reader.GetGuid(0);
                    string name = reader.GetString(1);
                    string desc = reader.GetString(2);
                    string type = reader.GetString(3);
                    // grp_type "1" is listed as normal and "2" as moderated; any other value skips
                    // the row entirely.
                    switch (type) {
                        case "1":
                            type = "normal";
                            break;
                        case "2":
                            type = "moderated";
                            break;
                        default:
                            // "all" groups and unknown types are not listed
                            continue;
                    }

                    // Keys are written in bencode's sorted order: description, id, name, type.
                    // Each value is prefixed with TextBytes.Length, bencode's byte length, then
                    // the text; "abc" becomes "3:abc".
                    sb.Append("d11:description");
                    s.Text = desc;
                    sb.AppendFormat("{0}:{1}", s.TextBytes.Length, s.Text);

                    sb.Append("2:id");
                    s.Text = gid.ToString();
                    sb.AppendFormat("{0}:{1}", s.TextBytes.Length, s.Text);

                    sb.Append("4:name");
                    s.Text = name;
                    sb.AppendFormat("{0}:{1}", s.TextBytes.Length, s.Text);

                    sb.Append("4:type");
                    s.Text = type;
                    sb.AppendFormat("{0}:{1}", s.TextBytes.Length, s.Text);

                    // Closes this group's dictionary; the outer "e" below closes the list.
                    sb.Append("e");
                }
                sb.Append("e");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Search peers deriving from the local peer, given the pattern restriction.
        /// This code is for view matchings inside the visualizer.
        /// </summary>
        /// <param name="req">Search pattern</param>
        /// <returns>Search result</returns>
        public string SearchPeer(string req) {
            // Same bencoded shape as SearchGroup, with the keys description, id, name and pk.
            StringBuilder sb = new StringBuilder("l");
            if (string.IsNullOrEmpty(req))
                return "ld5:error9:empty_reqee";// invalid key=11, empty request key=9
            // Only undeleted peers with a matching name and flags exactly 1.
            const string sql = @" SELECT pk_peer_id, name, description, public_key " +
                @" FROM t_peer " +
                @" WHERE date_delete=@deleted AND name like @req" +
                @"  AND flags=1";
            IDbDataParameter[] cmdparms = new IDbDataParameter[2];
            cmdparms[0] = DbManager.GetDbParameter("@deleted", TimeManager.MinInvalid);
            cmdparms[1] = DbManager.GetDbParameter("@req", req.Replace('*', '%'));
            using (DbDataReader reader = DbManager.ExecuteReader(null, sql, cmdparms)) {
                if (reader == null)
                    return null;
                BEncodedString s = new BEncodedString();
                while (reader.Read()) {
                    DbManager.AssertDbNull(reader, 0);
                    DbManager.AssertDbNull(reader, 1);
                    DbManager.AssertDbNull(reader, 2);
                    DbManager.AssertDbNull(reader, 3);

                    Guid gid = reader.GetGuid(0);
                    string name = reader.GetString(1);
                    string desc = reader.GetString(2);
                    string pk = reader.GetString(3);

                    sb.Append("d11:description");
                    s.Text = desc;
                    sb.AppendFormat("{0}:{1}", s.TextBytes.Length, s.Text);

                    sb.Append("2:id");
                    s.Text = gid.ToString();
                    sb.AppendFormat("{0}:{1}", s.TextBytes.Length, s.Text);

                    sb.Append("4:name");
                    s.Text = name;
                    sb.AppendFormat("{0}:{1}", s.TextBytes.Length, s.Text);

                    // The public key is written as a bencoded string under "pk", keeping the keys
                    // in sorted order.
                    sb.Append("2:pk");
                    s.Text = pk;
                    sb.AppendFormat("{0}:{1}", s.TextBytes.Length, s.Text);

                    sb.Append("e");
                }
                sb.Append("e");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Get download information for the given id content
        /// </summary>
        /// <param name="cid">Content id</param>
        /// <returns>Information dictionary, may contains signature, content version, document id, group id, release id, the size</returns>
        public Dictionary<string, object> GetTransferInfo(Guid cid) {
            // The dictionary stays empty unless a version is found.
            Dictionary<string, object> d = new Dictionary<string, object>();
            Guid did = Guid.Empty;
            int ver = -1;

            const string sql = @"SELECT fk_release_id, version, doc_size FROM t_document WHERE pk_document_id=@id";
            long size;
            string sign;

            // cid is first tried as a document id; a hit sets did to cid and the version to the
            // document's version.
            using (DbDataReader reader = DbManager.ExecuteReader(null, sql, DbManager.GetDbParameter("@id", cid))) {
                if (reader != null && reader.Read()) {
                    DbManager.AssertDbNull(reader, 0);
                    DbManager.AssertDbNull(reader, 1);
                    DbManager.AssertDbNull(reader, 2);

                    did = cid;
                    ver = reader.GetInt32(1);
                    size = reader.GetInt32(2);
                }
            }
            // Not a document: cid is looked up as a release id, whose document and sequence number
            // become did and version. A missing release is traced and leaves ver at -1.
            if (ver < 0) {
                DbManager.GetContentInfo(null, cid, out size, out sign);

                const string sql2 = @"SELECT fk_document_id, sequence_nb FROM t_release WHERE pk_release_id=@id";
                using (DbDataReader reader = DbManager.ExecuteReader(null, sql2, DbManager.GetDbParameter("@id", cid))) {
                    if (reader != null && reader.Read()) {
                        DbManager.AssertDbNull(reader, 0);
                        DbManager.AssertDbNull(reader, 1);

                        did = reader.GetGuid(0);
                        ver = reader.GetInt32(1);
                    }
                    else {
                        System.Diagnostics.Trace.WriteLine(" !> Release not found for the content: " + cid);
                    }
                }
            }

            // Called on both paths, so the size and signature placed in the dictionary come from
            // GetContentInfo.
            DbManager.GetContentInfo(null, cid, out size, out sign);

            // Entries are added only when cid was found as a document or a release.
            if (ver >= 0) {
                d.Add("cid", cid.ToString());
                d.Add("did", did.ToString());
                d.Add("version", ver);
                d.Add("size", size);
                d.Add("signature", sign);
            }
            return d;
        }

        /// <summary>
        /// Indicates if the given content is received or not.
        /// </summary>
        /// <param name="gid">Group id</param>
        /// <param name="did">Document id</param>
        /// <param name="cid">Content id</param>
        /// <param name="size">Accurate size. ignored if cid == did</param>
        /// <returns></returns>
        public bool IsContentReceived(Guid gid, Guid did, Guid cid, long size) {
            // When cid equals did, -1 is passed as size; otherwise the given size is passed to the
            // content check.
            return DbManager.CheckContentById(null, cid, cid == did ? -1 : size);
        }
        #endregion
    }
}
