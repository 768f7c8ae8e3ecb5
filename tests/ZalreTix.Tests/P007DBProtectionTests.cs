/*
 * Tests of the database protection steps: DBCreateContext builds SEDB.sdf from install.sql and
 * keeps its password in SEDB.mdp, and StartAppContext later recovers the password from that file.
 * CreateDatabase is shared with the Db layer tests, which open the database it builds with the
 * password "pw". Each call uses a new temporary folder, so no two tests share files.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using DBProtection.Steps;
using Xunit;

namespace ZalreTix.Tests
{
    public class P007DBProtectionTests
    {
        internal const string Container = "ZalreTix_container";

        /// <summary>Creates SEDB.sdf from the shipped schema script with its password saved in SEDB.mdp.</summary>
        internal static string CreateDatabase(string password)
        {
            string dir = Path.Combine(Path.GetTempPath(), "sedb" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var ctx = new DBCreateContext(password, Path.Combine(dir, "SEDB.mdp"), Path.Combine(dir, "SEDB.sdf"),
                Path.Combine(ProgramRunner.OutDir, "install.sql"), Container);
            ctx.Request(false);
            return dir;
        }

        [Fact]
        public void CreateThenStart_PasswordComesBackFromTheProtectedFile()
        {
            string dir = CreateDatabase("s3cret");
            string sdf = Path.Combine(dir, "SEDB.sdf");
            Assert.True(File.Exists(Path.Combine(dir, "SEDB.mdp")));

            // The connection string carries no password; the start context must take it from
            // SEDB.mdp.
            var start = new StartAppContext(Path.Combine(dir, "SEDB.mdp"), Container, string.Format("Data Source = \"{0}\"", sdf));
            start.Request(false);

            Assert.Equal("s3cret", start[Context.DataKey.PASSWORD]);
            using (var c = new SqlCeConnection(string.Format("Data Source = \"{0}\"; password=\"s3cret\"", sdf)))
            {
                c.Open();
                var cmd = c.CreateCommand();
                // '!' escapes '_', which LIKE would otherwise treat as a wildcard, so only names
                // starting with "t_" are counted.
                cmd.CommandText = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE 't!_%' ESCAPE '!'";
                // Splitting on "CREATE TABLE" gives one more part than there are statements: three
                // tables give four parts, hence 3. The check assumes every table in the script is
                // named "t_...".
                int tables = File.ReadAllText(Path.Combine(ProgramRunner.OutDir, "install.sql")).Split(new[] { "CREATE TABLE" }, StringSplitOptions.None).Length - 1;
                Assert.Equal(tables, cmd.ExecuteScalar());
            }
        }

        [Fact]
        public void TruncatedPasswordFile_AsksForThePassword()
        {
            string dir = CreateDatabase("s3cret");
            string mdp = Path.Combine(dir, "SEDB.mdp");
            // Keeping only the first 50 characters leaves the file present but unreadable as a
            // saved password.
            File.WriteAllText(mdp, File.ReadAllText(mdp).Substring(0, 50));
            var start = new StartAppContext(mdp, Container, string.Format("Data Source = \"{0}\"", Path.Combine(dir, "SEDB.sdf")));

            start.Request(true);
            start.Request(true);

            // The state checked is the one reached after the second request.
            Assert.Same(State.GetState(StateType.AskPassword), start.CurrentState);
            Assert.Equal("Message.DBPassword.Required", start[Context.DataKey.MESSAGE]);
        }

        [Fact]
        public void WrongOrMissingPassword_IsRefused()
        {
            string dir = CreateDatabase("right");
            string cs = string.Format("Data Source = \"{0}\"", Path.Combine(dir, "SEDB.sdf"));
            var start = new StartAppContext(Path.Combine(dir, "SEDB.mdp"), Container, cs);

            Assert.False(start.IsPasswordCorrect("wrong"));
            Assert.True(start.IsPasswordCorrect("right"));
            // Opening without a password fails with the provider's invalid-password error, showing
            // the file itself is protected.
            var e = Assert.Throws<SqlCeException>(() => new SqlCeConnection(cs).Open());
            Assert.Equal((int)SqlCeError.INVALIDPASSWORD, e.NativeError);
        }
    }
}
