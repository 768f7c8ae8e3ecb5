/*
 * Stores configuration key/value pairs as rows of the t_config table through DbManager, passing
 * null as the transaction so that each call runs on its own. Save tries an UPDATE first and
 * INSERTs only when no row was changed; a null value deletes the key instead. Get and ContainsKey
 * run the same SELECT on content_key.
 */
using System;
using System.Data;
using Com.EltaNex.Common.Db.Access;

namespace Com.EltaNex.Common.Configuration
{
    /// <summary>Provides a DB storage system to read/write configuration variable</summary>
    public class DbConfigStorage : AConfigStorage
    {
        /// <summary>Sets the given value for the given key.</summary>
        public override void Save(string key, string value)
        {
			if (string.IsNullOrEmpty(key))
				throw new ArgumentNullException("key");

			// A null value removes the row rather than storing NULL, so a later Get returns null
			// in both cases.
			if (value == null)
			{
				Delete(key);
			}
			else 
			{

				ToolBox.Assert.String(key, "config_key");

				string q = "UPDATE t_config SET content=@c, date_update=@d WHERE content_key=@content_key";
				IDbDataParameter[] pl = new IDbDataParameter[3] {
				DbManager.GetDbParameter("@c", value),
				DbManager.GetDbParameter("@d", TimeService.TimeManager.Now),
				DbManager.GetDbParameter("@content_key", key)
			};

				// Zero affected rows means no row holds this key yet, so a new row is inserted.
				// The update stamps date_update and the insert stamps date_create.
				if (DbManager.ExecuteNonQuerySimple(null, q, pl) == 0)
				{
					q = "INSERT INTO t_config (content_key, content, date_create) VALUES (@content_key, @c, @d)";
					// A new array is built for the insert, with the same three names in the order
					// the INSERT lists them.
					pl = new IDbDataParameter[3] {
						DbManager.GetDbParameter("@content_key", key),
						DbManager.GetDbParameter("@c", value),
						DbManager.GetDbParameter("@d", TimeService.TimeManager.Now)
					};

					DbManager.ExecuteInsertQuery(null, q, pl);
				}
			}

        }

        /// <summary>Deletes the given key and value</summary>
        public override void Delete(string key)
        {
            ToolBox.Assert.IsValid(key, "DB_key");

            IDbDataParameter[] pl = new IDbDataParameter[1] { DbManager.GetDbParameter("@content_key", key) };

            DbManager.ExecuteNonQuerySimple(null, "DELETE FROM t_config WHERE content_key=@content_key", pl);
        }

        /// <summary>Gets the value of the given key</summary>
        public override string Get(string key)
        {
			if (string.IsNullOrEmpty(key))
				throw new ArgumentNullException("key");

			ToolBox.Assert.String(key, "config_key");

			IDbDataParameter[] pl = { DbManager.GetDbParameter("@content_key", key) };

			object o = DbManager.ExecuteScalar(null, "SELECT content FROM t_config WHERE content_key=@content_key", pl);

			// A missing row gives null and a NULL content column gives DBNull; both are returned
			// as null.
			if (o == null || o is DBNull)
				return null;

			return (string)o;
        }

        /// <summary>Tests whether the given key exists or not</summary>
        public override bool ContainsKey(string key)
        {
            ToolBox.Assert.IsValid(key, "DB_key");

            IDbDataParameter[] pl = { DbManager.GetDbParameter("@content_key", key) };
            object o = DbManager.ExecuteScalar(null, "SELECT content FROM t_config WHERE content_key=@content_key", pl);
            // A row whose content is NULL counts as absent, which matches what Get returns for it.
            return o != null && !(o is DBNull);
        }
    }
}
