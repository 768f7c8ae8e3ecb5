/*
 * Manages the t_indexing_queue table of pending search-index work, keyed by an object id and an
 * object type. Two lazy enumerations read queued rows newest first: rows with action 0 come back
 * as indexing items, and rows with action 1 or 2 come back with their stored action. Insert
 * replaces any rows for the same id and type with one new row, and Exists and Delete match on that
 * same fk_id/otype pair. TransfertNonIndexed scans qualifying documents and their releases and
 * queues each one not already present. Empty removes every row except those with action 3.
 */
namespace Com.EltaNex.Common.CalneDex.SearchEngine.v2
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    using Db.Access;
    using TimeService;

    /// <summary>
    /// Indexing table
    /// t_indexing_queue
    /// </summary>
    internal static class IndexingTable
    {
        #region enumerables

        /// <summary>
        /// Gets the non indexed items.
        /// </summary>
        /// <value>The non indexed items.</value>
        public static IEnumerable<IndexingItem> NonIndexedItems
        {
            get
            {
                // The query runs on the first MoveNext, not when the property is read. The reader
                // stays open until enumeration finishes or the enumerator is disposed, because the
                // using block sits inside the iterator.
                using (IDataReader reader = DbManager.ExecuteReader(null,
                                "SELECT * FROM t_indexing_queue WHERE action = 0 ORDER BY date_create desc"))
                {
                    while (reader.Read())
                    {
                        // Every item gets IndexingAction.Indexing here, rather than the value
                        // stored in the action column.
                        yield return new IndexingItem((Guid)reader["fk_id"],
                            (SEObjectTypes)Convert.ToInt16(reader["otype"]),
                            IndexingAction.Indexing);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the non deleted items.
        /// </summary>
        /// <value>The non deleted items.</value>
        public static IEnumerable<IndexingItem> NonDeletedItems
        {
            get
            {
                using (IDataReader reader = DbManager.ExecuteReader(null,
                                "SELECT * FROM t_indexing_queue WHERE action in (1,2) ORDER BY date_create desc"))
                {
                    while (reader.Read())
                    {
                        // The stored action column is converted through Int16 to the enum, so each
                        // row keeps whichever of the two filtered actions it holds.
                        yield return new IndexingItem((Guid)reader["fk_id"],
                            (SEObjectTypes)Convert.ToInt16(reader["otype"]),
                            (IndexingAction)Convert.ToInt16(reader["action"]));
                    }
                }
            }
        }
        #endregion

        #region public static methods

        /// <summary>
        /// Determines whether the specified id exists in table.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <returns>
        /// <c>true</c> if the specified id exists; otherwise, <c>false</c>.
        /// </returns>
        public static bool Exists(Guid id, SEObjectTypes objectType)
        {
            // An empty id never matches, so it returns false without touching the database.
            if (id == Guid.Empty)
                return false;

            // The result is true when one or more rows match both the id and the type.
            return (int)DbManager.ExecuteScalar(
                        null,
                        "SELECT count(*) FROM t_indexing_queue WHERE fk_id=@fid and otype=@otype",
                        new IDbDataParameter[] {
                                                DbManager.GetDbParameter("@fid", id),
                                                DbManager.GetDbParameter("@otype", (int)objectType)}) > 0;
        }


        /// <summary>
        /// Deletes the specified id from index table.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <returns>number of lines affected</returns>
        public static int Delete(Guid id, SEObjectTypes objectType)
        {
            // Every row matching the pair is removed. The result is 0 when nothing matched.
            int affected = DbManager.ExecuteNonQuerySimple(
                null,
                "DELETE FROM t_indexing_queue WHERE fk_id=@fid and otype=@otype",
                new IDbDataParameter[] {
                                            DbManager.GetDbParameter("@fid", id),
                                            DbManager.GetDbParameter("@otype", (int)objectType)
                                       });
            return affected;
        }

        /// <summary>
        /// Transfert documents / releases not indexed in the list
        /// </summary>
        public static void TransfertNonIndexed()
        {
            // The query selects complete documents whose date_delete equals TimeManager.MinInvalid
            // and whose flags have both bit 8 and bit 32 clear.
            string req = @" select * from t_document 
                            where complete=1 and date_delete = @deleted 
                            and flags & 8 <> 8
                            and flags & 32 <> 32";
            using (IDataReader reader = DbManager.ExecuteReader(null, req,
                DbManager.GetDbParameter("@deleted", TimeManager.MinInvalid)))
            {
                while (reader.Read())
                {
                    // Each document's id drives the release query below, and the document itself
                    // is queued after its releases.
                    Guid did = (Guid)reader["pk_document_id"];

                    #region Releases

                    // get last releases
                    string req2 = @" select * from t_release 
                                 where complete=1 and fk_document_id = @did 
                                 and date_delete = @deleted
                                 and flags & 64 <> 64
                                 and flags & 32 <> 32";

                    using (IDataReader r2 = DbManager.ExecuteReader(null, req2,
                            DbManager.GetDbParameter("@did", did),
                            DbManager.GetDbParameter("@deleted", TimeManager.MinInvalid)))
                    {
                        while (r2.Read())
                        {
                            // Insert would replace an existing row anyway, but this check leaves
                            // already queued releases untouched, so their stored action and
                            // comment survive.
                            if (!Exists((Guid)r2["pk_release_id"], SEObjectTypes.Release))
                            {
                                Insert((Guid)r2["pk_release_id"],
                                       SEObjectTypes.Release, IndexingAction.Indexing);
                            }
                        }
                    }
                    #endregion

                    // The same check applies to the document, so a document already in the queue,
                    // with any action, is left as it is.
                    if (!Exists(did, SEObjectTypes.Document))
                    {
                        Insert(did, SEObjectTypes.Document, IndexingAction.Indexing);
                    }

                }
            }
        }

        /// <summary>
        /// Empties non deleted items (index+reindex)
        /// </summary>
        public static void Empty()
        {
            // This clears the queue except for rows with action 3.
            DbManager.ExecuteNonQuerySimple(null, @"DELETE FROM t_indexing_queue WHERE action <> 3");
        }

        /// <summary>
        /// Inserts into indexing queue table.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="action">The action.</param>
        /// <param name="message">additionnal message</param>
        /// <returns></returns>
        public static bool Insert(Guid id, SEObjectTypes objectType, IndexingAction action, string message)
        {
            bool bSuccess;

            try
            {
                // Removing old rows first leaves at most one row per id and type after this call.
                // For example, a row with action 1 for a release is replaced by the new action.
                if (Exists(id, objectType))
                    Delete(id, objectType);

                DbManager.ExecuteNonQuery(
                    null,
                    @" INSERT INTO t_indexing_queue (fk_id, otype, action, comment) " +
                    @" VALUES (@fid, @otype, @action, @comment)", new IDbDataParameter[] {
                            DbManager.GetDbParameter("@fid", id),
                            DbManager.GetDbParameter("@otype", (int)objectType),
                            DbManager.GetDbParameter("@action", (int)action),
                            DbManager.GetDbParameter("@comment", message)
                        });
                bSuccess = true;
            }
            catch (Exception)
            {
                // Any exception is swallowed and reported only as false. If the failure comes
                // after Delete, the earlier row is already gone.
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Inserts the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="action">The action.</param>
        /// <returns></returns>
        public static bool Insert(Guid id, SEObjectTypes objectType, IndexingAction action)
        {
            // The comment column gets an empty string rather than null.
            return Insert(id, objectType, action, string.Empty);
        }
        #endregion
    }
}
