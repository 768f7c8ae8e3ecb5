using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.TimeService;
using Xunit;

namespace ZalreTix.Tests
{
    public class P006DbLayerTests
    {
        /// <summary>A new database from the schema script, opened through the Db layer as the server does.</summary>
        static string OpenNewDatabase()
        {
            string dir = P007DBProtectionTests.CreateDatabase("pw");
            // the provider name as the server's storage writes it
            DbManager.ChangeDBLayer("SQLServerCe", 5, string.Format("Data Source = \"{0}\"; password=\"pw\"", Path.Combine(dir, "SEDB.sdf")));
            return dir;
        }

        [Fact]
        public void ConfigStorage_DB_WritesAndReadsTConfig()
        {
            OpenNewDatabase();
            Assert.IsType<SqlCeDbManager>(DbManager.Get());
            IConfigStorage db = AConfigStorage.GetStorage("DB");

            db.Save("LAST_USE", "1");
            db.Save("LAST_USE", "2");
            Assert.Equal("2", db.Get("LAST_USE"));
            Assert.True(db.ContainsKey("LAST_USE"));
            db.Save("LAST_USE", null);
            Assert.False(db.ContainsKey("LAST_USE"));
            Assert.Null(db.Get("LAST_USE"));
        }

        [Fact]
        public void CheckAndUpdate_BringsTheSchemaTo171Once()
        {
            OpenNewDatabase();

            Assert.True(DbManager.CheckAndUpdate());

            Assert.Equal("1.7.1", AConfigStorage.GetStorage("DB").Get("DB_VERSION"));
            foreach (string t in new[] { "t_release_merge", "t_check_out", "t_indexing_queue", "t_peer_certif" })
                Assert.True(DbManager.TableExists(t), t);
            // columns the steps add are there: the queries that use them run
            DbManager.ExecuteNonQuerySimple(null, "INSERT INTO t_indexing_queue (fk_id, otype, action, comment) VALUES (@fid, 1, 2, 'c')",
                DbManager.GetDbParameter("@fid", Guid.NewGuid()));
            Assert.False(DbManager.CheckAndUpdate());
        }

        /// <summary>Another thread's transaction holds a content row past the lock timeout.</summary>
        [Fact]
        public void RowLockedByAnotherWriter_ContentSaveFailsAndStartActivityKeepsNoConnection()
        {
            string dir = OpenNewDatabase();
            string folder = DbManager.ContentSavePath;
            DbManager.ContentSavePath = dir;
            Guid cid = Guid.NewGuid();
            ManualResetEvent held = new ManualResetEvent(false), done = new ManualResetEvent(false);
            Thread writer = new Thread(() =>
            {
                IDbTransaction t = DbManager.StartActivity();
                DbManager.AddContent(t, cid, "s0", 0);
                held.Set();
                done.WaitOne();
                DbManager.AbortActivity(t);
            });
            writer.Start();
            try
            {
                Assert.True(held.WaitOne(30000));
                int used = SqlCeConnectionPool.Instance.UsedObjectsCount;
                Assert.ThrowsAny<Exception>(() => DbManager.StartActivity());
                Assert.Equal(used, SqlCeConnectionPool.Instance.UsedObjectsCount);
                // the content's file is written, its row is not: the caller is told
                Assert.ThrowsAny<Exception>(() => DbManager.AddContent(null, cid, "s1", 1, new MemoryStream(new byte[1])));
            }
            finally
            {
                done.Set();
                writer.Join();
                DbManager.ContentSavePath = folder;
            }
        }

        /// <summary>The T-SQL forms the product's SQL uses, run through the Db layer over SQLite.</summary>
        [Fact]
        public void TSqlForms_GiveWhatSqlServerCompactGives()
        {
            OpenNewDatabase();
            Guid gid = new Guid("3f2504e0-4f89-11d3-9a0c-0305e82c3301");
            DbManager.ExecuteNonQuerySimple(null, "INSERT INTO t_group (pk_group_id, name, date_delete) VALUES (@g, 'Team', @d)",
                DbManager.GetDbParameter("@g", gid), DbManager.GetDbParameter("@d", TimeManager.MinInvalid));
            DbManager.ExecuteNonQuerySimple(null, "INSERT INTO t_peer_right VALUES(newId(), @pid, @oid, 1)",
                DbManager.GetDbParameter("@pid", Guid.Empty), DbManager.GetDbParameter("@oid", gid));

            // COUNT(*) is an int; a uniqueidentifier literal matches the stored Guid; text compares without case
            Assert.Equal(1, (int)DbManager.ExecuteScalar(null, "SELECT count(*) FROM t_group WHERE pk_group_id='" + gid + "' AND name='TEAM'"));
            // newid() gave a Guid; '00000000-...' stands for Guid.Empty
            using (var dr = DbManager.ExecuteReader(null, "SELECT pk_peer_right_id FROM t_peer_right WHERE fk_peer_id='" + Guid.Empty + "'"))
            {
                Assert.True(dr.Read());
                Assert.NotEqual(Guid.Empty, dr.GetGuid(0));
            }
            // a date written 'MM/DD/YYYY' compares with stored dates; getdate() is now
            Assert.Equal(0, (int)DbManager.ExecuteScalar(null, "SELECT count(*) FROM t_group WHERE date_delete > '01/01/1761'"));
            Assert.Equal(1, (int)DbManager.ExecuteScalar(null, "SELECT count(*) FROM t_group WHERE date_delete < getdate()"));
            // INFORMATION_SCHEMA.COLUMNS as DbSchema reads it
            IList<IColumnInfo> cols = DbSchema.GetSchema(DbManager.Get().GetConnection()).GetColumns("T_GROUP");
            Assert.Contains(cols, c => c.Name == "pk_group_id" && (string)c.Properties["DATA_TYPE"] == "uniqueidentifier");
        }
    }
}
