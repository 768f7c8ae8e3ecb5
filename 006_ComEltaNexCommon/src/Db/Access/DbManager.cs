/*
 * A static front end over one IDbManager backend, chosen by InitDBLayer, that forwards command
 * creation, execution and transaction calls to it and adds a content store on top. Content keyed
 * by a Guid is recorded in table t_content. When ContentSavePath is null the bytes sit in the
 * row's content column. Otherwise they sit in a file named after the Guid plus ".ct" in that
 * folder, and the row keeps only size and signature. Every content reader, writer and check
 * branches on that path, so content written in one mode is not found in the other. Uploads can go
 * through a ".ct.tmp" file that is later dropped or swapped in, and CheckAndUpdate steps the
 * schema up from the stored DB_VERSION to 1.7.1 through the "DB" config storage that InitDBLayer
 * registers.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Text;
using System.IO;

using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Db;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;

namespace Com.EltaNex.Common.Db.Access
{
	/// <summary>
	/// Every member is static, and the shared state lives in the static fields m_dbm,
	/// m_content_save_path and m_ds, so all callers in the process share one backend and one
	/// content folder.
	/// </summary>
	public sealed class DbManager
	{
		#region -> Content Management
		/// <summary>
		/// Null selects storing content bytes in t_content.content. A folder path selects one file
		/// per content id in that folder, with the row holding only size, signature and dates. It
		/// is set through ContentSavePath.
		/// </summary>
		private static string m_content_save_path = null;

		#region >> Content Specific Attribute Helpers
		public const int REF_INVALID = -999999;
		#endregion
		
		#region >> Generic Operation Helpers
		public const int INVALID_PK = -1;
		public const int NO_ROW_AFFECTED = 0;
		/// <summary>
		/// Every execute wrapper below hands DEFAULT_RETRY_NB to the backend.
		/// </summary>
		public const int DEFAULT_RETRY_NB = 3;
		public const int RETRY_INTERVAL = 250;
		#endregion

		#region >> Activity Helpers

		/// <summary>
		/// The returned transaction is passed as t to the execute and content methods and is ended
		/// through CompleteActivity or AbortActivity, which hand it back to the same backend.
		/// </summary>
		public static IDbTransaction StartActivity()
		{
			return m_dbm.StartActivity();
		}

		public static void CompleteActivity(IDbTransaction t)
		{
			m_dbm.CompleteActivity(t);
		}

		public static void AbortActivity(IDbTransaction t)
		{
			m_dbm.AbortActivity(t);
		}

		public static bool IsValid(IDbConnection cnct)
		{
			return m_dbm.IsValid(cnct);
		}
		
		public static bool IsValid(IDbTransaction t)
		{
			return m_dbm.IsValid(t);
		}
		#endregion

		/// <summary>
		/// Returns the configured provider name upper-cased, or "SQLSERVER" when the configured
		/// value is empty.
		/// </summary>
		public static string DataBaseProvider
		{
			get
			{
				string p = AppConfigManager.GetProviderName().ToUpper();
				if (string.IsNullOrEmpty(p))
					p = "SQLSERVER";
				return p;
			}
		}

		/// <summary>
		/// Falls back to a built-in local SQL Server Express connection string when configuration
		/// gives none.
		/// </summary>
		public static string ConnectionString
		{
			get
			{
				string cs = AppConfigManager.GetConnectionString();
				if (string.IsNullOrEmpty(cs))
					cs = @"Server=(local)\SQLEXPRESS;Trusted_Connection=sspi;Database=SEDB;Connect Timeout=60";
				return cs;
			}
		}

		/// <summary>
		/// Returns the "service_db" setting as it comes, with no fallback, unlike the two
		/// properties above.
		/// </summary>
		public static string ServiceDB
		{
			get
			{
				string srvdb = AppConfigManager.GetSetting("service_db");
				return srvdb;
			}
		}

		/// <summary>
		/// The backend created by InitDBLayer. Get() checks it for null, but the other members use
		/// it directly, so InitDBLayer must run before any of them.
		/// </summary>
		private static IDbManager m_dbm;

		public static IDbCommand CreateCommand(object t, string ope, params IDbDataParameter[] pl)
		{
			return m_dbm.CreateCommand(t, ope, pl);
		}

		/// <summary>
		/// Zero affected rows counts as failure here and raises NoRowAffectedException.
		/// ExecuteNonQuerySimple returns the count instead.
		/// </summary>
		public static void ExecuteNonQuery(IDbTransaction t, string ope, params IDbDataParameter[] pl)
		{
			if (m_dbm.ExecuteNonQuerySimple(t, DEFAULT_RETRY_NB, ope, pl) == NO_ROW_AFFECTED)
				throw new NoRowAffectedException();
		}

		/// <summary>
		/// Returns the affected-row count and treats zero as a normal result, which the upsert in
		/// AddContent relies on to decide between UPDATE and INSERT.
		/// </summary>
		public static int ExecuteNonQuerySimple(IDbTransaction t, string ope, params IDbDataParameter [] pl)
		{
			return m_dbm.ExecuteNonQuerySimple(t, DEFAULT_RETRY_NB, ope, pl);
		}

		public static int ExecuteNonQuerySimple(IDbTransaction t, int nbRetry, string ope, params IDbDataParameter[] pl)
		{
			return m_dbm.ExecuteNonQuerySimple(t, DEFAULT_RETRY_NB, ope, pl);
		}

		public static object ExecuteScalar(IDbTransaction t, string ope, params IDbDataParameter[] pl)
		{
			return m_dbm.ExecuteScalar(t, DEFAULT_RETRY_NB, ope, pl);
		}

		public static object ExecuteScalar(IDbTransaction t, int nbRetry, string ope, params IDbDataParameter[] pl)
		{
			return m_dbm.ExecuteScalar(t, DEFAULT_RETRY_NB, ope, pl);
		}

		public static DbDataReader ExecuteReader(IDbTransaction t, string ope, params IDbDataParameter[] pl)
		{
			return m_dbm.ExecuteReader(t, DEFAULT_RETRY_NB, ope, pl);
		}

		public static DbDataReader ExecuteReader(IDbTransaction t, int nbRetry, string ope, params IDbDataParameter[] pl)
		{
			return m_dbm.ExecuteReader(t, DEFAULT_RETRY_NB, ope, pl);
		}

		public static DbDataReader ExecuteReader(IDbTransaction t, string ope, CommandBehavior cb, params IDbDataParameter[] pl)
		{
			return m_dbm.ExecuteReader(t, DEFAULT_RETRY_NB, ope, cb, pl);
		}

		public static DbDataReader ExecuteReader(IDbTransaction t, int nbRetry, string ope, CommandBehavior cb, params IDbDataParameter[] pl)
		{
			return m_dbm.ExecuteReader(t, DEFAULT_RETRY_NB, ope, cb, pl);
		}

		/// <summary>
		/// Behaves the same as ExecuteNonQuery. An INSERT that writes no row raises
		/// NoRowAffectedException.
		/// </summary>
		public static void ExecuteInsertQuery(IDbTransaction t, string ope, params IDbDataParameter[] pl)
		{
			if (m_dbm.ExecuteNonQuerySimple(t, DEFAULT_RETRY_NB, ope, pl) == NO_ROW_AFFECTED)
				throw new NoRowAffectedException();
		}

		/// <summary>
		/// Lower-cases and trims the name, then scans the schema's table list until a match is
		/// found. An empty or null name, a null schema or an empty list gives false.
		/// </summary>
		public static bool TableExists(string tableName)
		{
			bool bExists = false;

			if (!string.IsNullOrEmpty(tableName))
			{
				string tlower = tableName.ToLower().Trim();
				DbSchema sch = DbSchema.GetSchema(m_dbm.GetConnection());
				if (sch != null)
				{
					IList<ITableInfo> tbs = sch.GetTables();
					if (tbs != null && tbs.Count > 0)
					{
						for (int i = 0; i < tbs.Count && !bExists; i++)
						{
							// The comparison is exact and case-sensitive, so a table is found only
							// if ITableInfo.Name is stored in lower case. For example, "
							// T_Release_Merge " matches a table named "t_release_merge".
							if (tbs[i].Name == tlower)
							{
								bExists = true;
							}
						}
					}
				}
			}

			return bExists;
		}

		/// <summary>
		/// Throws InvalidOperationException with the localized "invalid_operation" text when column
		/// idx holds DB null. The reader itself is checked first through Assert.Argument.
		/// </summary>
		public static void AssertDbNull(DbDataReader dr, int idx)
		{
			Assert.Argument(dr, "dr");
			if (dr.IsDBNull(idx))
				throw new InvalidOperationException(LocalizedString.Get("invalid_operation"));
		}

        public static IDbDataParameter GetDbParameter(string name, object val)
        {
            return m_dbm.GetDbParameter(name, val);
        }

        /// <summary>
        /// A null stream yields null, which lets AddContent pass a missing stream straight through
        /// in the mode without a folder.
        /// </summary>
        public static byte[] GetBuffer(Stream c)
        {
            if (c == null)
                return null;

            byte[] data = null;

            // Exactly Length bytes are read from the start of the stream. The length must fit in
            // an int. The position is restored either way.
            long prev_pos = c.Position;
            long len = c.Length;

            data = new byte[len];

            try
            {
                c.Seek(0, SeekOrigin.Begin);
                Assert.True(c.Read(data, 0, (int)len) == len, "invalid_read");
            }
            finally
            {
                c.Seek(prev_pos, SeekOrigin.Begin);
            }

            return data;
        }

        /// <summary>
        /// Returns null both when no row exists and when the column is DB null, because DBNull is
        /// not a string.
        /// </summary>
        public static string GetContentSignature(IDbTransaction t, Guid id)
        {
            object res = ExecuteScalar(t, "SELECT signature FROM t_content WHERE content_id=@id",
                GetDbParameter("@id", id));

            if (res != null && res is string)
                return (string)res;
            else
                return null;
        }

		/// <summary>
		/// Returns -1 when no row matches. Otherwise the column is read as a 32-bit value and
		/// widened to long.
		/// </summary>
		public static long GetContentSize(IDbTransaction t, Guid id)
		{
			object res = ExecuteScalar(t, "SELECT content_size FROM t_content WHERE content_id=@id",
				GetDbParameter("@id", id));

			if (res != null)
				return ((Int32)res);
			else
				return -1;
		}

		/// <summary>
		/// When no row matches, size is -1 and sign is null. Otherwise both values come from the
		/// first row.
		/// </summary>
		public static void GetContentInfo(IDbTransaction t, Guid id, out long size, out string sign)
		{
			using (DbDataReader dr = ExecuteReader(t, "SELECT content_size, signature FROM t_content WHERE content_id=@id",
				GetDbParameter("@id", id)))
			{
				if (dr.Read())
				{
					size = dr.GetInt32(0);
					sign = dr.GetString(1);
				}
				else
				{
					size = -1;
					sign = null;
				}
			}
		}

		/// <summary>
		/// Check if content pointed by id exist
		/// Has not do not return rows or content
		/// </summary>
		public static bool ExistsContent(IDbTransaction t, Guid id)
		{
			// Both checks must pass. The row's content_size must be non-negative, and when a
			// folder is set, the file must exist with exactly that length. For example, a size of
			// 1024 with a 1024-byte file gives true, but a 1000-byte file gives false.
			object spoint = ExecuteScalar(t, "select content_size FROM t_content WHERE content_id=@id",
					GetDbParameter("@id", id));

			FileInfo fi = m_content_save_path != null ? new FileInfo(Path.Combine(m_content_save_path, id.ToString() + ".ct")) : null;

			if (spoint != null && (int)spoint >= 0 &&
				(m_content_save_path == null || fi.Exists && fi.Length == (int)spoint))
				return true;
			else
				return false;
		}

        /// <summary>
        /// Just Load Content into Memory
        /// </summary>
        public static bool LoadContentById(IDbTransaction t, Guid id, Stream content)
        {
            byte[] bPart;
            Assert.WriteStream(content);

            // In column mode it copies the blob into the caller's stream and returns true only
            // when the stored size is above zero. A missing row or a zero size returns false.
            if (m_content_save_path == null)
            {
                using (DbDataReader reader = ExecuteReader(t, "select content_size, content FROM t_content WHERE content_id=@id",
                    CommandBehavior.SequentialAccess, GetDbParameter("@id", id)))
                {
                    if (reader.Read())
                    {
                        // Under SequentialAccess the columns must be read in order, so the size in
                        // column 0 is checked and read before the blob in column 1. A null size
                        // throws.
                        DbManager.AssertDbNull(reader, 0);
                        int len = (int)reader[0];

                        // The whole blob is buffered in one array of the stored size before being
                        // written, so memory use equals the content size.
                        if (len > 0)
                        {
                            bPart = new byte[len];
                            reader.GetBytes(1, 0, bPart, 0, len);
                            content.Write(bPart, 0, len);
                            return true;
                        }
                    }
                    reader.Close();
                }
            }
            else
            {
                // In folder mode the file is copied in 32 KB chunks. The result is true whenever
                // the file exists, even if it is empty, and a missing file is logged to the
                // console before false is returned.
                string tpath = Path.Combine(m_content_save_path, id.ToString() + ".ct");
                if (File.Exists(tpath))
                {
                    using (FileStream fs = new FileStream(tpath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        int iRead;
                        bPart = new byte[32768];

                        while ((iRead = fs.Read(bPart, 0, bPart.Length)) > 0)
                        {
                            content.Write(bPart, 0, iRead);
                        }
                        fs.Close();
                    }
                    return true;
                }
                else
                    Console.Out.WriteLine("??? ??? ???\t Content File for id='{0}' not found", id);
            }
            return false;
        }
		
		/// <summary>
		/// Create stream on cotnent and return it
		/// </summary>
		public static Stream GetContentById(IDbTransaction t, Guid id)
		{
            // Returns a readable stream, or null when the content cannot be found. The caller owns
            // the returned stream and must dispose it, which in folder mode releases the open
            // file.
            if (m_content_save_path == null)
            {
                using (DbDataReader reader = ExecuteReader(t, "select content_size, content FROM t_content WHERE content_id=@id",
                    CommandBehavior.SequentialAccess, GetDbParameter("@id", id)))
                {
                    if (reader.Read())
                    {
                        DbManager.AssertDbNull(reader, 0);
                        int len = (int)reader[0];

                        // A positive size gives a MemoryStream over the blob, and a zero size
                        // gives an empty one. A negative size or a missing row falls through to
                        // null.
                        if (len > 0)
                        {
                            byte[] bPart = new byte[len];
                            reader.GetBytes(1, 0, bPart, 0, len);
                            return new MemoryStream(bPart);
                        }
						else if (len == 0)
							return new MemoryStream();
                    }
                    reader.Close();
                }
            }
            else
            {
                string tpath = Path.Combine(m_content_save_path, id.ToString() + ".ct");
                if (File.Exists(tpath))
				{
					// the FileShare parameter must in this case be ReadWrite, else any write / read 
					// operation during a file read will fail trowing a file access permission error.
					return new FileStream(tpath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				}
                else
					Console.Out.WriteLine("??? ??? ???\t Content File for id='{0}' not found", id);
            }

            return null;
		}

        /// <summary>
        /// True only if content is on disk with coherent size
        /// only if m_content_save_path is not null
        /// else throw exception
        /// </summary>
        public static bool CheckContentById(IDbTransaction t, Guid id, long fileSize)
        {
            // Works only in folder mode and never queries the database. Without a folder it throws
            // NotSupportedException.
            if (m_content_save_path == null)
            {
                throw new NotSupportedException();
            }
            else
            {
                FileInfo fi = new FileInfo(Path.Combine(m_content_save_path, id.ToString() + ".ct"));
                if (fi.Exists)
                {
                    if (fileSize > 0)
                    {
                        long checkSize = fi.Length;
                        // A mismatch is reported only when both sizes are positive and differ. For
                        // example, fileSize 500 with a 400-byte file is traced and gives false. A
                        // 0-byte file, or a fileSize of 0 or less, gives true as long as the file
                        // exists.
                        if (checkSize > 0 && fileSize != checkSize)
                        {
                            System.Diagnostics.Trace.WriteLine(string.Format("File Size incoherent for {0}: {1}/{2}", id, fileSize, checkSize));
                        }
                        else
						{
							return true;
						}
                    }
                    else
                        return true;
                }
            }
            return false;
        }
		
		/// <summary>
		/// Create or udpate content
		/// </summary>
		public static void AddContent(IDbTransaction t, Guid id, string signature, byte[] b)
		{
			// Acts as an upsert. The UPDATE runs first, and the INSERT runs only when no row
			// matched. A null b is stored as DB null with a size of 0.
			Assert.String(signature, "invalid_signature");

			if (ExecuteNonQuerySimple(t, "UPDATE t_content SET content=@c, signature=@s, content_size=@cs, date_update=@u WHERE content_id=@id",
				m_dbm.GetDbParameter("@c", b != null ? (object)b : DBNull.Value),
				m_dbm.GetDbParameter("@s", signature),
				m_dbm.GetDbParameter("@cs", (b != null) ? b.Length : 0),
				m_dbm.GetDbParameter("@u", TimeService.TimeManager.Now),
				m_dbm.GetDbParameter("@id", id)) == NO_ROW_AFFECTED)
			{
				// The INSERT sets date_create where the UPDATE sets date_update. An INSERT that
				// writes no row throws through ExecuteInsertQuery.
				ExecuteInsertQuery(t, "INSERT INTO t_content (content_id, content, signature, content_size, date_create)" +
					" VALUES(@id, @content, @s, @size, @u)",
					m_dbm.GetDbParameter("@id", id),
					m_dbm.GetDbParameter("@content", b != null ? (object)b : DBNull.Value),
					m_dbm.GetDbParameter("@s", signature),
					m_dbm.GetDbParameter("@size", (b != null) ? b.Length : 0),
					m_dbm.GetDbParameter("@u", TimeService.TimeManager.Now));
			}
		}
		
		/// <summary>
		/// A new content file; an existing one is refused.
		/// </summary>
		public static Stream GetNewContentStream(IDbTransaction tr, Guid cid)
		{
			return GetNewContentStream(tr, cid, false);
		}

		/// <summary>
		/// Works only in folder mode. It opens a new ".ct" file for writing and leaves the caller
		/// to record the row afterwards, through AddContent with csize.
		/// </summary>
		public static Stream GetNewContentStream(IDbTransaction tr, Guid cid, bool overwrite)
		{
			if (m_content_save_path == null)
			{
				throw new NotImplementedException();
			}
			else
			{
				string tpath = Path.Combine(m_content_save_path, cid.ToString() + ".ct");
				// Either an existing file or a database row that ExistsContent accepts counts as
				// already created. Without overwrite this throws InvalidOperationException.
				if (File.Exists(tpath) || ExistsContent(tr, cid))
				{
					Console.Out.WriteLine("??? ??? ???\t Content File for id='{0}' already created !!!", cid);
					if (!overwrite)
						throw new InvalidOperationException();
				}

				// FileMode.Create truncates an existing file when overwriting. CreateNew also
				// fails with an IOException if the file appears after the check above.
				return new FileStream(tpath, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);
			}
		}

		/// <summary>
		/// Copies the bytes of cid's file into a file for toId in 8 KB chunks. The source file and
		/// all database rows are left as they are.
		/// </summary>
		public static void Move(IDbTransaction tr, Guid cid, Guid toId, bool overwrite)
		{
			if (m_content_save_path == null)
			{
				throw new NotImplementedException();
			}
			else
			{
				string path = Path.Combine(m_content_save_path, cid.ToString() + ".ct");
				if (!File.Exists(path))
				{
					Console.Out.WriteLine("??? ??? ???\t Content File for id='{0}' not exists !!!", cid);
					throw new InvalidOperationException();
				}

				string tpath = Path.Combine(m_content_save_path, toId.ToString() + ".ct");

				// Without overwrite, an existing target makes CreateNew throw before any bytes are
				// read.
				using (FileStream ts = new FileStream(tpath, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite))
				{
					byte[] bPart = new byte[8192];
					using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					{
						int iRead;
						while ((iRead = fs.Read(bPart, 0, bPart.Length)) > 0)
						{
							ts.Write(bPart, 0, iRead);
						}
						ts.Flush();
						ts.Close();
					}
				}
			}
		}

		/// <summary>
		/// Creates the ".ct.tmp" staging file for cid. A leftover one from an earlier upload makes
		/// CreateNew throw, so RemoveTmpContentStream or ReplaceWithTmpContentStream must clear it
		/// first.
		/// </summary>
		public static Stream GetTmpContentStream(Guid cid)
		{
			if (m_content_save_path == null)
			{
				throw new NotImplementedException();
			}
			else
			{
				string tpath = Path.Combine(m_content_save_path, cid.ToString() + ".ct.tmp");
				return new FileStream(tpath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);
			}
		}

		// 1/ remove temp file from incoming
		public static void RemoveTmpContentStream(Guid cid)
		{
			// Deletes the staging file if it exists. A failed delete is traced and not thrown.
			if (m_content_save_path == null)
			{
				throw new NotImplementedException();
			}
			else
			{
				string tpath = Path.Combine(m_content_save_path, cid.ToString() + ".ct.tmp");
				if (File.Exists(tpath))
				{
					try
					{
						File.Delete(tpath);
					}
					catch (Exception e)
					{
						System.Diagnostics.Trace.WriteLine(" !> rm tmp " + cid + " : " + e);
					}
				}
			}
		}

		// 2/ replace current file in repository by incoming file
		public static void ReplaceWithTmpContentStream(Guid cid)
		{
			// Swaps the staging file in over the current ".ct" file with File.Replace, and does
			// nothing when no current file exists.
			if (m_content_save_path == null)
			{
				throw new NotImplementedException();
			}
			else
			{
				string tpath = Path.Combine(m_content_save_path, cid.ToString() + ".ct.tmp");
				string path = Path.Combine(m_content_save_path, cid.ToString() + ".ct");

				if (File.Exists(path))
				{
					try
					{
						// File.Replace puts the temp file's bytes at the ".ct" path and removes
						// the temp file. Any failure, including a missing temp file, is traced and
						// swallowed.
						File.Replace(tpath, path, null);
					}
					catch (Exception e)
					{
						System.Diagnostics.Trace.WriteLine(" !> mv tmp " + cid + " : " + e);
					}
				}
			}
		}

		// 3/ remove failed upload
		public static void CleanNewFailedContent(Guid id)
		{
			// Deletes only the ".ct" file for id. Any t_content row is left untouched.
			if (m_content_save_path == null)
			{
				throw new NotImplementedException();
			}
			else
			{
				string path = Path.Combine(m_content_save_path, id.ToString() + ".ct");
				if (File.Exists(path))
					File.Delete(path);
			}
		}

        /// <summary>
        /// Records a content already written in the content folder (by GetNewContentStream or a
        /// transfer).
        /// </summary>
        public static void AddContent(IDbTransaction t, Guid id, string signature, int csize)
        {
            // Records a content whose file is already in the folder, so no stream is passed and
            // only the row is written.
            AddContent(t, id, signature, csize, null);
        }

        public static void AddContent(IDbTransaction t, Guid id, string signature, int csize, Stream data)
        {
            Assert.String(signature, "invalid_signature");

            // Without a folder the stream is buffered and stored through the byte-array
            // AddContent. The row's size then comes from the buffer's length, and csize is not
            // used. A null stream stores DB null with a size of 0.
            if (m_content_save_path == null)
            {
                byte[] bData = GetBuffer(data);
                AddContent(t, id, signature, bData);
            }
            else
            {
				byte[] bPart = new byte[32768];
                string tpath = Path.Combine(m_content_save_path, id.ToString() + ".ct");
                long prevp;
                if (data != null)
                {
                    // The lock on the stream object serializes this copy with any other code that
                    // locks the same stream. The position is rewound to copy from the start and
                    // restored in the finally block.
                    lock (data)
                    {
                        prevp = data.Position;
                        data.Seek(0, SeekOrigin.Begin);
						try
						{
							int iRead;
							// File.Create overwrites an existing ".ct" file. A failed copy is
							// traced and rethrown, so the database row below is not written.
							using (FileStream fs = File.Create(tpath, bPart.Length))
							{
								while ((iRead = data.Read(bPart, 0, bPart.Length)) > 0)
									fs.Write(bPart, 0, iRead);
								fs.Close();
							}
						}
						catch (Exception e)
						{
							System.Diagnostics.Trace.WriteLine(string.Format("Cannot save content '{0}' in Repository : {1}", id, e));
							throw;
						}
						finally
						{
							data.Seek(prevp, SeekOrigin.Begin);
						}
                    }
                }
                // csize is stored as given and is not compared with the bytes written. A failure
                // here is traced and passed on, as in the mode without a folder.
                try
                {
                    // The same UPDATE-then-INSERT upsert as the byte-array overload, but without
                    // the content column.
                    if (ExecuteNonQuerySimple(t, "UPDATE t_content SET signature=@s, content_size=@cs, date_update=@u WHERE content_id=@id",
                        m_dbm.GetDbParameter("@s", signature),
                        m_dbm.GetDbParameter("@cs", csize),
                        m_dbm.GetDbParameter("@u", TimeService.TimeManager.Now),
                        m_dbm.GetDbParameter("@id", id)) == NO_ROW_AFFECTED)
                    {
                        ExecuteInsertQuery(t, "INSERT INTO t_content (content_id, signature, content_size, date_create)" +
                            " VALUES(@id, @s, @size, @u)",
                            m_dbm.GetDbParameter("@id", id),
                            m_dbm.GetDbParameter("@s", signature),
                            m_dbm.GetDbParameter("@size", csize),
                            m_dbm.GetDbParameter("@u", TimeService.TimeManager.Now));
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("Cannot save content state '{0}' in DB: {1}", id,e));
                    throw;
                }
            }
        }
		
		/// <summary>
		/// Removes the row, the t_release_merge rows whose fk_release_id equals id, the content
		/// file and any staged files in the incoming directory. It returns true if a row or the
		/// content file was removed. Database errors propagate, while file errors are only traced.
		/// </summary>
		public static bool DestroyContent(IDbTransaction t, Guid id)
		{
			bool bChanged;
			string point = "DELETE FROM t_content WHERE content_id=@id";
			string pstr = "DELETE FROM t_release_merge where fk_release_id=@id";

			bChanged = ExecuteNonQuerySimple(t, point, m_dbm.GetDbParameter("@id", id)) > 0;
			
			// Its row count is discarded, so merge rows alone do not make the result true.
			ExecuteNonQuerySimple(t, pstr, m_dbm.GetDbParameter("@id", id));

			try
			{
				if (m_content_save_path != null)
				{
					string path = Path.Combine(m_content_save_path, id.ToString() + ".ct");

					// If the content is binded to a content file: 
					//		delete content file
					if (File.Exists(path))
					{
						File.Delete(path);
						// A deleted file also counts as a change, even when no row existed.
						bChanged = true;
					}
				}
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine(string.Format("Cannot destroy content: {0}", e));
			}

			// Remove files from indexer & temp dir
			try
			{
				if (!string.IsNullOrEmpty(Global.Data.IncomingDirectoryPath) &&
					Directory.Exists(Global.Data.IncomingDirectoryPath))
				{
					// The incoming directory may hold a file for this id with each of these
					// extensions, and each one present is deleted.
					string[] exts = { ".ct", ".di", ".dse", ".hdr" };
					foreach (string ext in exts)
					{
						string path = Path.Combine(Global.Data.IncomingDirectoryPath, id.ToString() + ext);
						if (File.Exists(path))
							File.Delete(path);
					}
				}
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine(string.Format("Cannot destroy tmp content: {0}", e));
			}

			return bChanged;
		}
		#endregion

		#region -> DictionnaryManagement

		static IDictionnaryService m_ds = null;

		/// <summary>
		/// Created lazily with double-checked locking on the type object. The second null test
		/// inside the lock stops two threads from both creating an instance.
		/// </summary>
		public static IDictionnaryService DictionnaryService
		{
			get 
            {
                if (m_ds == null)
                {
                    lock(typeof(DbManager))
                    {
                        if(m_ds == null)
                            m_ds = new DictionnaryService();
                    }
                }
                return m_ds;
            }
		}
		#endregion
		#region -> Global Specific Initializations
		#region -> Content Save Path
		/// <summary>
		/// Read by every content method on each call, so changing it redirects all later reads and
		/// writes. Setting null switches to storage in the content column.
		/// </summary>
		public static string ContentSavePath
		{
			get
			{
				return m_content_save_path;
			}
			set
			{
				m_content_save_path = value;
			}
		}
		#endregion

		/// <summary>
		/// Converts the connection type enum to its name and defers to the string overload.
		/// </summary>
		public static void InitDBLayer(DBConnectionParameters parameters)
		{
			InitDBLayer(parameters.ConnectionType.ToString(),
				parameters.PoolSize, parameters.ConnectionString);
		}

		/// <summary>
		/// Replaces the active backend. The old one is freed and cleared and its "DB" storage
		/// unregistered, because InitDBLayer returns early while m_dbm is set.
		/// </summary>
		public static void ChangeDBLayer(string cnctType, int ps, string cnctString)
		{
			if (ps < 1)
				throw new ArgumentNullException("ps", "invalid_argument");

			lock (typeof(DbManager))
			{
				if (m_dbm != null)
				{
					m_dbm.FreeResources();
					m_dbm = null;
					AConfigStorage.Unregister("DB");
				}

				InitDBLayer(cnctType, ps, cnctString);
			}
		}

		// timeout is not specified here as it should be define in connection string
		public static void InitDBLayer(string cnctType, int ps, string cnct_string)
		{
			// A pool size below 1 is rejected before anything is created.
			if (ps < 1)
				throw new ArgumentNullException("ps", "invalid_argument");

			lock (typeof(DbManager))
			{
                // The first successful initialization wins, and later calls return without change.
                // ChangeDBLayer is the way to switch.
                if (m_dbm != null)
                    return;

                // The Access branch returns before the "DB" config storage registration at the end
                // of this method.
                if (StringUtilities.IsValid(cnctType))
                {
                    // "access" and the SQL Server Compact type match case-insensitively (callers
                    // pass "SQLServerCe"), and any other value falls back to SQL Server.
                    if (string.Compare(cnctType, "access", true) == 0)
                    {
                        m_dbm = new AccessDbManager();
                        m_dbm.InitDBLayer(ps, cnct_string);
                        return;
                    }
                }

                // Any type matching neither "access" nor SqlServerCe, including null, falls back
                // to the SQL Server backend.
                if (string.Compare(cnctType, ConnectionType.SqlServerCe.ToString(), true) == 0)
                {
                    m_dbm = new SqlCeDbManager();
                    m_dbm.InitDBLayer(ps, cnct_string);
                }
                else
                {
                    m_dbm = new SqlDbManager();
                    m_dbm.InitDBLayer(ps, cnct_string);
                }

                // This registration is what CheckAndUpdate looks up, and it throws
                // NotSupportedException when it is absent.
                Configuration.AConfigStorage.Register("DB", new Configuration.DbConfigStorage());
			}
		}

		/// <summary>
		/// Free the resource used by this service
		/// </summary>
		public static void FreeResources()
		{
			// Unlike ChangeDBLayer, this leaves the "DB" config storage registered. After it runs,
			// InitDBLayer can create a new backend.
			if (m_dbm != null)
			{
				m_dbm.FreeResources();
				m_dbm = null;
			}
		}
		#endregion

        /// <summary>
        /// Use this when the backend is needed directly. It throws "not_initialized" instead of
        /// failing on a null backend.
        /// </summary>
        public static IDbManager Get()
        {
            if (m_dbm == null)
                throw new Exception("not_initialized");
            return m_dbm;
        }

        /// <summary>
        /// Returns true after upgrading and stamping DB_VERSION as "1.7.1", or false when the
        /// stored version already compares at or above that. A missing version is read as "0.0".
        /// </summary>
        public static bool CheckAndUpdate()
        {
            IConfigStorage iconf;
            iconf = AConfigStorage.GetStorage("DB");
            if(iconf == null)
                throw new NotSupportedException("db_storage_type");
            string version = iconf.Get("DB_VERSION");
            if(string.IsNullOrEmpty(version))
                version = "0.0";
            // The versions are compared as strings. For example, a stored "1.2" sorts below
            // "1.7.1" and enters the switch at case "1.2".
            if (string.Compare(version, "1.7.1") < 0)
            {
                // Each case ends with goto to the next one, so entry at the stored version runs
                // every later step in order. A stored value below "1.7.1" that matches no case
                // goes to default and is only stamped.
                switch (version)
                {
                    case "0.0":
                        // The steps up to 1.4 wrap each statement in an empty catch, so a column
                        // or table that already exists does not stop the chain.
                        try
                        {
                            DbManager.ExecuteNonQuerySimple(null, "ALTER TABLE t_redo_log_sources ADD deleted bit");
                        }
                        catch
                        {
                        }

						try
						{
							DbManager.ExecuteNonQuerySimple(null, "ALTER TABLE t_im ADD resp_to_id uniqueidentifier");
						}
						catch
						{
						}

						goto case "0.9";

					case "0.9":
						// Here the table's existence is checked instead of catching the error.
						if (!DbManager.TableExists("t_release_merge"))
						{
							StringBuilder stmt = new StringBuilder("create table t_release_merge( ");
							stmt.Append(" fk_release_id uniqueidentifier, ");
							stmt.Append(" fk_source_id uniqueidentifier ) ");
							DbManager.ExecuteNonQuerySimple(null, stmt.ToString());
						}

						try
						{
							DbManager.ExecuteNonQuerySimple(null, "ALTER TABLE t_release ADD flags int default 0");
						}
						catch
						{
						}

						try
						{
							DbManager.ExecuteNonQuerySimple(null, "ALTER TABLE t_document ADD flags int default 0");
						}
						catch
						{
						}

						goto case "1.0";

					case "1.0":
						try
						{
							DbManager.ExecuteNonQuerySimple(null, "ALTER TABLE t_peer ADD flags int default 1");
						}
						catch
						{
						}

						goto case "1.1";

					case "1.1":
						try
						{
							DbManager.ExecuteNonQuerySimple(null, "ALTER TABLE t_release ADD backward_delta_id UniqueIdentifier");
						}
						catch
						{
						}

						goto case "1.2";

					case "1.2":
						try
						{
							DbManager.ExecuteNonQuerySimple(null, "ALTER TABLE t_peer2group ADD date_delete2 DateTime");
						}
						catch
						{
						}

						try
						{
							DbManager.ExecuteNonQuerySimple(null, "ALTER TABLE t_peer2group ADD flags int default 0");
						}
						catch
						{
						}

						try
						{
							DbManager.ExecuteNonQuerySimple(null, "ALTER TABLE t_group ADD flags int default 0");
						}
						catch
						{
						}

						goto case "1.3";

					case "1.3":
						try
						{
							DbManager.ExecuteNonQuerySimple(null, "ALTER TABLE t_release ADD fk_base_delta_id UniqueIdentifier");
						}
                        catch
                        {
                        }

						System.Diagnostics.Trace.WriteLine("(!)> DB Updated -> Update structure");

						try
						{
							// All target pairs are read into a list first, so the reader is closed
							// before the per-release queries and updates below run.
							List<KeyValuePair<Guid, Guid>> lst = new List<KeyValuePair<Guid, Guid>>();
							using (DbDataReader dr = DbManager.ExecuteReader(null, "SELECT pk_release_id, fk_base_id FROM t_release WHERE date_delete > '01/01/1761' AND backward_delta_id IS NOT NULL ORDER BY fk_document_id, sequence_nb"))
							{
								while (dr.Read())
								{
									Guid rid = dr.GetGuid(0);
									Guid brid = dr.GetGuid(1);

									lst.Add(new KeyValuePair<Guid, Guid>(rid, brid));
								}
								dr.Close();
							}

							List<KeyValuePair<Guid, Guid>> drscol = new List<KeyValuePair<Guid, Guid>>();
							foreach (KeyValuePair<Guid, Guid> kvp in lst)
							{
								Guid rid = kvp.Key;
								Guid brid = kvp.Value;

								System.Diagnostics.Trace.WriteLine("(!)> Prepare Update Releases based on "+rid);
								
								// Get Base File
								Guid? drid = null;
								// The base release's fk_base_delta_id is inherited when it is set.
								// A base that cannot be found skips this release.
								if (brid != Guid.Empty)
								{
									using (DbDataReader dr1 = DbManager.ExecuteReader(null,
										"SELECT fk_base_delta_id FROM t_release WHERE pk_release_id=@rid",
											DbManager.GetDbParameter("@rid", brid)))
									{
										if (!dr1.Read())
										{
											System.Diagnostics.Trace.WriteLine("     (!)> Release "+brid+" not found");
											continue;
										}

										if (!dr1.IsDBNull(0))
											drid = dr1.GetGuid(0);
										System.Diagnostics.Trace.WriteLine("     (!)> Based on "+brid+" with Delta Base Id: "+drid);
										dr1.Close();
									}
								}

								// Without an inherited value, the base release itself becomes the
								// delta base. For example, if R is based on B and B has no
								// fk_base_delta_id, every release whose fk_base_id is R gets B. If
								// B has D, they get D.
								if(!drid.HasValue)
									drid = brid;

								drscol.Clear();
								using (DbDataReader dr1 = DbManager.ExecuteReader(null,
									"SELECT pk_release_id, fk_base_delta_id FROM t_release WHERE fk_base_id=@rid",
										DbManager.GetDbParameter("@rid", rid)))
								{
									while (dr1.Read())
									{
										Guid rid1 = dr1.GetGuid(0);

										drscol.Add(new KeyValuePair<Guid, Guid>(rid1, drid.Value));
									}
									dr1.Close();
								}

								foreach (KeyValuePair<Guid, Guid> kvp1 in drscol)
								{
									int ret = DbManager.ExecuteNonQuerySimple(null, "UPDATE t_release SET fk_base_delta_id=@drid WHERE pk_release_id=@rid",
										DbManager.GetDbParameter("@drid", kvp1.Value),
										DbManager.GetDbParameter("@rid", kvp1.Key));
									System.Diagnostics.Trace.WriteLine("(!)> Update Release "+kvp1.Key+" with Delta Base Id: "+kvp1.Value+" - "+ret);
								}
							}
							System.Diagnostics.Trace.WriteLine("(!)>  -> Done");
						}
						catch (Exception e)
						{
							System.Diagnostics.Trace.WriteLine("(!)>  -> Done with errors: " + e);
						}

						goto case "1.4";

					case "1.4":
						try
						{
							// If this CREATE fails, for example because the table exists, the
							// empty catch below skips the whole check-out copy.
							DbManager.ExecuteNonQuerySimple(null, "CREATE TABLE t_check_out(fk_document_id UniqueIdentifier NOT NULL, fk_release_id UniqueIdentifier NOT NULL,fk_peer_id UniqueIdentifier NOT NULL, date_checkout DateTime)");
							DbManager.ExecuteNonQuerySimple(null, "CREATE INDEX idx_t_check_out ON t_check_out(fk_document_id)");

						    string insenadd = "INSERT INTO t_check_out(fk_document_id, fk_peer_id, fk_release_id, date_checkout) VALUES(@did, @pid, @rid, @dt)";
						    string updco = "UPDATE t_document SET fk_peer_checkout_id=@copid, fk_checkout_release_id=@corid WHERE pk_document_id=@did";

							// Only documents whose two check-out columns are both non-empty are
							// selected, and SQL null rows do not satisfy the != tests.
							string stmt = "SELECT pk_document_id, fk_peer_checkout_id, fk_checkout_release_id, checkout FROM t_document WHERE fk_peer_checkout_id!=@copid AND fk_checkout_release_id!=@corid";
							using (DbDataReader dr = DbManager.ExecuteReader(null, stmt,
								DbManager.GetDbParameter("@copid", Guid.Empty), DbManager.GetDbParameter("@corid", Guid.Empty)))
							{
								while (dr.Read())
								{
									Guid did = dr.GetGuid(0);

									// Insert last check out in new Table
									DbManager.ExecuteNonQuerySimple(null, insenadd,
										DbManager.GetDbParameter("@did", did),
										DbManager.GetDbParameter("@pid", dr.GetGuid(1)),
										DbManager.GetDbParameter("@rid", dr.GetGuid(2)),
										DbManager.GetDbParameter("@dt", TimeService.TimeManager.Now));

									// Check if the document is checked out
									bool b = dr.GetBoolean(3);
									// need to keep historical and in-progress check out
									if (b)
									{
										// The "FCHKO_" dictionary item holds an in-progress
										// check-out release. It becomes a second t_check_out row
										// under the local peer and is then deleted.
										IDictionnaryItem di = DbManager.DictionnaryService.GetItem(null, "FCHKO_" + did);
										if (di != null && di.ItemData is Guid)
										{
											DbManager.ExecuteNonQuerySimple(null, insenadd,
												DbManager.GetDbParameter("@did", did),
												DbManager.GetDbParameter("@pid", Global.Data.PeerId),
												DbManager.GetDbParameter("@rid", (Guid)di.ItemData),
												DbManager.GetDbParameter("@dt", TimeService.TimeManager.Now));

											// remove old check out progress
											DbManager.DictionnaryService.DeleteItem(null, "FCHKO_" + did);
										}
									}

									// Remove information about last check out
									DbManager.ExecuteNonQuerySimple(null, updco,
										DbManager.GetDbParameter("@copid", Guid.Empty),
										DbManager.GetDbParameter("@corid", Guid.Empty),
										DbManager.GetDbParameter("@did", did));
								}
							}
						}
						catch
						{
						}

						goto case "1.5";

					case "1.5":
						// From here on the statements are not wrapped in try blocks. A failure
						// propagates, DB_VERSION is not saved, and the next call starts again from
						// the stored version.
						string sentidx = "create table t_indexing_queue ( " +
							"    fk_id UniqueIdentifier," +
							"    otype smallint," +
							"    date_create datetime default getdate()," +
							"    PRIMARY KEY (fk_id, otype)" +
							") ";
						DbManager.ExecuteNonQuerySimple(null, sentidx);

						goto case "1.6";

					case "1.6":
						string stmt8 = "alter table t_indexing_queue add action int default 0";
						DbManager.ExecuteNonQuerySimple(null, stmt8);

						// Stores the "IDX_FST" setting as "1" in the same config storage.
						iconf.Save("IDX_FST", "1");

						goto case "1.6.1";

					case "1.6.1":
						string stmt9 = "ALTER TABLE t_indexing_queue add comment nvarchar(255) default null";
						DbManager.ExecuteNonQuerySimple(null, stmt9);

						goto case "1.6.2";

					case "1.6.2":
						string stmt10 = "ALTER TABLE t_peer add email nvarchar(256) default null";
						DbManager.ExecuteNonQuerySimple(null, stmt10);

						string stmt11 = "create table t_peer_certif ( " +
							"fk_peer_id UniqueIdentifier, certif_date DateTime, certif_name nvarchar(256), certif_sign nvarchar(2048), " +
							" PRIMARY KEY (fk_peer_id) )";
						DbManager.ExecuteNonQuerySimple(null, stmt11);

						goto case "1.7";

					case "1.7":
						string stmt12 = "ALTER TABLE t_release_merge add date_create DateTime default null";
						DbManager.ExecuteNonQuerySimple(null, stmt12);
						string stmt13 = "ALTER TABLE t_release_merge add comment nvarchar(300) default null";
						DbManager.ExecuteNonQuerySimple(null, stmt13);

						goto default;

                    default:
                        break;
                }
                // Reached only when every step that can throw has completed, after which the new
                // version is saved.
                version = "1.7.1";
                iconf.Save("DB_VERSION", version);
                return true;
            }
            else
                return false;
        }
	}
}
