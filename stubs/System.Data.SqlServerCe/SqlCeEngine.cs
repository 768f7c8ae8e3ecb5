// Stand-in for SQL Server Compact's SqlCeEngine: creates, verifies and repairs a database file
// (one SQLite file) named by its connection string, the password checked as SqlCeConnection does.
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public enum RepairOption { DeleteCorruptedRows = 0, RecoverCorruptedRows = 1 }

    public sealed class SqlCeEngine : IDisposable
    {
        public SqlCeEngine() { }

        public SqlCeEngine(string connectionString)
        {
            LocalConnectionString = connectionString;
        }

        public string LocalConnectionString { get; set; }

        /// <summary>Creates the file; an existing file is an error, as in SQL CE.</summary>
        public void CreateDatabase()
        {
            SqlCeConnection.ConnectionSettings cs = SqlCeConnection.Settings(LocalConnectionString);
            Create(cs.Path, cs.Password);
        }

        /// <summary>True when SQLite's integrity check finds the file sound.</summary>
        public bool Verify()
        {
            using (SqliteConnection c = OpenSource())
            {
                try
                {
                    using (SqliteCommand cmd = c.CreateCommand())
                    {
                        cmd.CommandText = "PRAGMA integrity_check";
                        return "ok".Equals(cmd.ExecuteScalar() as string, StringComparison.OrdinalIgnoreCase);
                    }
                }
                catch (SqliteException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Writes a new database at the destination connection string (with its password) holding
        /// the source's tables, the rows that can still be read, then its indexes. A table that
        /// can't be copied whole is copied row by row, skipping the rows that fail.
        /// </summary>
        public void Repair(string destinationConnectionString, RepairOption option)
        {
            // The option argument is never read here. Rows that fail to copy are always dropped,
            // whereas SQL CE tries to recover them when given RecoverCorruptedRows.
            SqlCeConnection.ConnectionSettings dest = SqlCeConnection.Settings(destinationConnectionString ?? LocalConnectionString);
            using (SqliteConnection src = OpenSource())
            {
                List<string[]> objects = new List<string[]>();
                SqlCeException.Wrap(() =>
                {
                    using (SqliteCommand cmd = src.CreateCommand())
                    {
                        cmd.CommandText = "SELECT type, name, sql FROM sqlite_master WHERE sql IS NOT NULL AND name NOT LIKE 'sqlite!_%' ESCAPE '!' AND name <> '" + SqlCeConnection.PasswordTable + "' ORDER BY CASE type WHEN 'table' THEN 0 ELSE 1 END";
                        using (SqliteDataReader r = cmd.ExecuteReader())
                            while (r.Read())
                                objects.Add(new string[] { r.GetString(0), r.GetString(1), r.GetString(2) });
                    }
                    return 0;
                });

                bool sameFile = Path.GetFullPath(dest.Path) == Path.GetFullPath(SqlCeConnection.Settings(LocalConnectionString).Path);
                if (sameFile)
                    throw new SqlCeException(SqlCeException.FILE_EXISTS, "The repaired database must be written to another file.");
                Create(dest.Path, dest.Password);
                using (SqliteConnection d = SqlCeConnection.OpenFile(dest.Path))
                    foreach (string[] o in objects)
                        if (o[0] == "table")
                            Run(d, o[2]);

                Run(src, "ATTACH DATABASE '" + dest.Path.Replace("'", "''") + "' AS repaired");
                try
                {
                    foreach (string[] o in objects)
                        if (o[0] == "table")
                            CopyTable(src, o[1]);
                }
                finally
                {
                    Run(src, "DETACH DATABASE repaired");
                }
                using (SqliteConnection d = SqlCeConnection.OpenFile(dest.Path))
                    foreach (string[] o in objects)
                        if (o[0] != "table")
                            Run(d, o[2]);
            }
        }

        public void Dispose() { }

        private SqliteConnection OpenSource()
        {
            SqlCeConnection.ConnectionSettings cs = SqlCeConnection.Settings(LocalConnectionString);
            if (!File.Exists(cs.Path))
                throw new SqlCeException(SqlCeException.FILE_NOT_FOUND, string.Format("The database file cannot be found. [ Data Source = {0} ]", cs.Path));
            SqliteConnection c = SqlCeConnection.OpenFile(cs.Path);
            try
            {
                SqlCeConnection.CheckPassword(c, cs.Password);
            }
            catch
            {
                c.Dispose();
                throw;
            }
            return c;
        }

        private static void Create(string path, string password)
        {
            if (File.Exists(path))
                throw new SqlCeException(SqlCeException.FILE_EXISTS, string.Format("The database file already exists. [ Data Source = {0} ]", path));
            SqlCeException.Wrap(() =>
            {
                SqliteConnection.CreateFile(path);
                using (SqliteConnection c = SqlCeConnection.OpenFile(path))
                    SqlCeConnection.SetPassword(c, password);
                return 0;
            });
        }

        private static void CopyTable(SqliteConnection src, string table)
        {
            string t = "\"" + table.Replace("\"", "\"\"") + "\"";
            try
            {
                Run(src, "INSERT INTO repaired." + t + " SELECT * FROM main." + t);
                return;
            }
            catch (SqlCeException)
            {
            }
            List<long> rowids = new List<long>();
            try
            {
                using (SqliteCommand cmd = src.CreateCommand())
                {
                    cmd.CommandText = "SELECT rowid FROM main." + t;
                    using (SqliteDataReader r = cmd.ExecuteReader())
                        while (r.Read())
                            rowids.Add(r.GetInt64(0));
                }
            }
            catch (SqliteException)
            {
                // the rowids read before the damage are kept
            }
            foreach (long id in rowids)
            {
                try
                {
                    Run(src, "INSERT INTO repaired." + t + " SELECT * FROM main." + t + " WHERE rowid=" + id);
                }
                catch (SqlCeException)
                {
                }
            }
        }

        private static void Run(SqliteConnection c, string sql)
        {
            SqlCeException.Wrap(() =>
            {
                using (SqliteCommand cmd = c.CreateCommand())
                {
                    cmd.CommandText = sql;
                    return cmd.ExecuteNonQuery();
                }
            });
        }
    }
}
