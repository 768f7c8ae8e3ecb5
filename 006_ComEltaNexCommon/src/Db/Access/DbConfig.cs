/*
 * Static helpers that read and write t_config rows through DbManager outside any transaction,
 * using update-then-insert for writes. The file also declares an exception type that wraps an
 * inner exception under the "duplicate_data" message.
 */
using System;
using System.Data;
using Com.EltaNex.Common.TimeService;
using Com.EltaNex.Common.ToolBox;

namespace Com.EltaNex.Common.Db.Access
{
	/// <summary>Handles configuration</summary>
	public sealed class DbConfig
	{
		/// <summary>
		/// The private constructor means the class can only be used through its static methods.
		/// </summary>
		private DbConfig() { }

		/// <summary>Sets the given value for the given key (creates the line of just updates the value)</summary>
		public static void SetValue(string key, string val)
		{
			Assert.String(key, "config_key");

			string q = "UPDATE t_config SET content=@c, date_update=@d WHERE content_key=@content_key";
			IDbDataParameter[] pl = new IDbDataParameter[3] {
				DbManager.GetDbParameter("@c", val),
				DbManager.GetDbParameter("@d", TimeManager.Now),
				DbManager.GetDbParameter("@content_key", key)
			};

			// When the UPDATE matched no row, the key is new and gets inserted with date_create
			// set.
			if (DbManager.ExecuteNonQuerySimple(null, q, pl) == 0)
			{
				q = "INSERT INTO t_config (content_key, content, date_create) VALUES (@content_key, @c, @d)";
				pl = new IDbDataParameter[3] {
					DbManager.GetDbParameter("@content_key", key),
					DbManager.GetDbParameter("@c", val),
					DbManager.GetDbParameter("@d", TimeManager.Now)
				};

				DbManager.ExecuteInsertQuery(null, q, pl);
			}
		}

		/// <summary>Gets the value of the given key</summary>
		public static string GetValue(string key)
		{
			Assert.String(key, "config_key");

			IDbDataParameter[] pl = { DbManager.GetDbParameter("@content_key", key) };
			
			object o = DbManager.ExecuteScalar(null, "SELECT content FROM t_config WHERE content_key=@content_key", pl);

			// A missing row gives null and a NULL content gives DBNull; both are returned as null.
			if (o == null || o is DBNull)
				return null;
			
			return (string) o;
		}
	}

	public class DuplicatedDataException : System.Data.Common.DbException
	{
		public DuplicatedDataException(Exception ex)
			: base("duplicate_data", ex)
		{
		}
	}
}
