using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;
using DBProtection.Steps;
using Xunit;

namespace ZalreTix.Tests
{
    public class P016RepairTests
    {
        /// <summary>
        /// The repair steps are internal types of the assembly that holds Context, so they are
        /// looked up by name.
        /// </summary>
        static readonly Assembly Common = typeof(Context).Assembly;
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// The true arguments make an unknown type name throw and allow non-public constructors.
        /// </summary>
        static object New(string type) { return Activator.CreateInstance(Common.GetType("ZalreTix.Repair.Steps." + type, true), true); }

        /// <summary>
        /// Only the parameterless overload of method is looked up and invoked.
        /// </summary>
        static object Call(object o, string method) { return o.GetType().GetMethod(method, Any, null, Type.EmptyTypes, null).Invoke(o, null); }

        public class Messages
        {
            public readonly List<string> Seen = new List<string>();
            /// <summary>
            /// The event's argument type is not public, so its Message is read by reflection.
            /// </summary>
            public void On(object sender, EventArgs e) { Seen.Add((string)e.GetType().GetProperty("Message").GetValue(e)); }
        }

        /// <summary>Runs the steps as Execute does after its free-space check, on one engine over the source.</summary>
        static void RunSteps(object ctx, params object[] steps)
        {
            // GetConnectionString fills SourceConnectionString, which the engine below opens.
            Call(ctx, "GetConnectionString");
            string source = (string)ctx.GetType().GetProperty("SourceConnectionString").GetValue(ctx);
            using (var engine = new SqlCeEngine(source))
                foreach (object step in steps)
                {
                    step.GetType().GetProperty("Engine").SetValue(step, engine);
                    step.GetType().GetProperty("Context").SetValue(step, ctx);
                    Call(step, "Execute");
                }
        }

        /// <summary>
        /// Each row holds 200 characters, so 2000 rows give about 400,000 characters of content,
        /// spread over the file.
        /// </summary>
        static void Fill(string sdf, int rows)
        {
            using (var c = new SqlCeConnection(string.Format("Data Source = \"{0}\"; password=pw", sdf)))
            {
                c.Open();
                for (int i = 0; i < rows; i++)
                    new SqlCeCommand(string.Format("INSERT INTO t_config (content_key, content) VALUES ('K{0}', '{1}')", i, new string('x', 200)), c).ExecuteNonQuery();
            }
        }

        [Fact]
        public void Verify_OnADamagedFile_SaysHigh_AndTheRepairKeepsTheReadableRows()
        {
            string sdf = Path.Combine(P007DBProtectionTests.CreateDatabase("pw"), "SEDB.sdf");
            Fill(sdf, 2000);
            using (var fs = new FileStream(sdf, FileMode.Open))
            {
                // 4096 zero bytes overwrite the middle of the file, where the filled rows lie.
                fs.Seek(fs.Length / 2, SeekOrigin.Begin);
                fs.Write(new byte[4096], 0, 4096);
            }
            object ctx = New("RepairContext");
            ctx.GetType().GetProperty("DataBasePath").SetValue(ctx, sdf);

            RunSteps(ctx, New("verify"), New("RepairStep"));

            Assert.Equal("High", ctx.GetType().GetProperty("CorruptLevel").GetValue(ctx).ToString());
            // The repair writes into TempDataBaseFileName beside the source, not over it.
            string repaired = Path.Combine(Path.GetDirectoryName(sdf), (string)ctx.GetType().GetProperty("TempDataBaseFileName").GetValue(ctx));
            using (var c = new SqlCeConnection(string.Format("Data Source = \"{0}\"; password=pw", repaired)))
            {
                c.Open();
                int kept = (int)new SqlCeCommand("SELECT COUNT(*) FROM t_config WHERE content_key LIKE 'K%'", c).ExecuteScalar();
                // Some rows survive and some are lost: not 0, not all 2000.
                Assert.InRange(kept, 1, 1999);
            }
        }

        [Fact]
        public void RepairSteps_OnACopy_KeepTheDataAndLeaveABackup()
        {
            string dir = P007DBProtectionTests.CreateDatabase("pw");
            string sdf = Path.Combine(dir, "SEDB.sdf");
            using (var c = new SqlCeConnection(string.Format("Data Source = \"{0}\"; password=pw", sdf)))
            {
                c.Open();
                new SqlCeCommand("INSERT INTO t_config (content_key, content) VALUES ('K', 'kept')", c).ExecuteNonQuery();
            }

            object ctx = New("RepairContext");
            ctx.GetType().GetProperty("DataBasePath").SetValue(ctx, sdf);
            var steps = new List<object> { New("Backup"), New("verify"), New("RepairStep") };
            var messages = new Messages();
            EventInfo changed = ctx.GetType().GetEvent("Changed", Any);
            // The event's add accessor may be non-public, hence GetAddMethod(true).
            changed.GetAddMethod(true).Invoke(ctx, new object[] { Delegate.CreateDelegate(changed.EventHandlerType, messages, typeof(Messages).GetMethod("On")) });
            foreach (object step in steps)
                ctx.GetType().GetMethod("Add").Invoke(ctx, new[] { step });

            // Execute starts with the free-space check over WMI, which finds no disk here: nothing is touched
            var e1 = Assert.Throws<TargetInvocationException>(() => Call(ctx, "Execute"));
            Assert.IsType<InvalidOperationException>(e1.InnerException);
            // The check fails before Backup runs, so no .old copy exists yet.
            Assert.False(File.Exists(sdf + ".old"));

            // the rest of Execute, step by step: connect (password from SEDB.mdp), the steps, the swap
            RunSteps(ctx, steps.ToArray());
            // Drops the source file, then moves the repaired copy into its place; the backup stays
            // as .old.
            Call(ctx, "DeleteCorruptDataBase");
            Call(ctx, "MoveDataBase");

            Assert.True(File.Exists(sdf + ".old"));
            Assert.Equal("Low", ctx.GetType().GetProperty("CorruptLevel").GetValue(ctx).ToString());
            // No repair file matching "*-*.sdf" is left behind in the directory.
            Assert.Empty(Directory.GetFiles(dir, "*-*.sdf"));
            using (var c = new SqlCeConnection(string.Format("Data Source = \"{0}\"; password=pw", sdf)))
            {
                c.Open();
                Assert.Equal("kept", new SqlCeCommand("SELECT content FROM t_config WHERE content_key='K'", c).ExecuteScalar());
            }
            Assert.NotEmpty(messages.Seen);
        }
    }
}
