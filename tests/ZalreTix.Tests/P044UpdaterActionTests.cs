/*
 * Tests the post-update action runner in two ways: the public ExecuteActions, which reads the
 * actions file named in the factory's context and loads each listed class, and the non-public
 * ExecuteActions, called by reflection with actions built straight from the parsed file so that
 * loading is skipped. Each test works in its own temporary folder, which Dispose deletes. The
 * factory comes from the static Instance property, so the handler this test attaches is detached
 * in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Com.EltaNex.Updater;
using UpdaterAction;
using UpdaterInterfaces;
using Xunit;

namespace ZalreTix.Tests
{
    /// <summary>044: the post-update actions named in UpdaterActions.txt.</summary>
    public class P044UpdaterActionTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own folder; the
        /// "N" format gives a GUID with no hyphens.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "actions" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Recursive delete; each test creates the folder first, since deleting a folder that
            // does not exist throws.
            Directory.Delete(dir, true);
        }

        [Theory]
        [InlineData(1, "Fix explorer,Start up")]
        [InlineData(0, "Fix explorer,Start up,Remove OpenOffice")]
        public void ActionsFile_RunsItsActionsInOrderOnlyBehindTheKeyCheck(int stopOnError, string expectedRun)
        {
            Directory.CreateDirectory(dir);
            string bat = Path.Combine(dir, "install_explorer.bat");
            // FixExplorerScript replaces the #CD# marker with a cd to the install folder, which
            // the last assertion checks.
            File.WriteAllText(bat, "rem #CD#\n");
            // An empty marker file: the third action removes it, so it survives only when a
            // failure stops the run before that action.
            File.WriteAllText(Path.Combine(dir, "cli_types.dll"), "");
            string file = Path.Combine(dir, "UpdaterActions.txt");
            File.WriteAllText(file, "# assembly;class;stop on error;description\n"
                + "UpdaterAction;UpdaterAction.Actions.FixExplorerScript;0;Fix explorer\n"
                + "UpdaterAction;UpdaterAction.Actions.FixStartUp;" + stopOnError + ";Start up\n"
                + "UpdaterAction;UpdaterAction.Actions.RemoveOldOpenOffice;0;Remove OpenOffice\n");
            UpdateActionFactory factory = UpdateActionFactory.Instance;
            // the keys as the updater (019) spells them
            factory.Context.SetItem(UpdateContextItem.UpdaterActionsFileName, file);
            factory.Context.SetItem(UpdateContextItem.ZalreTixInstallFolder, dir);

            // this build of UpdaterAction.dll is not signed with the vendor's key: none of its actions load
            factory.ExecuteActions();
            // The unchanged script shows that this call ran no action.
            Assert.Equal("rem #CD#\n", File.ReadAllText(bat));

            // behind the key check: the file's actions, in its order
            IList<UpdaterActionInfo> infos = UpdaterActionsParser.GetParser(file).Parse();
            var actions = infos.Select(info =>
            {
                // Each class is looked up by its name in the factory's own assembly, so the file's
                // assembly column plays no part here.
                var action = (UpdateAction)Activator.CreateInstance(typeof(UpdateActionFactory).Assembly.GetType(info.ClassName));
                action.SetInfo(info);
                return action;
            }).ToList();
            var run = new List<string>();
            // BeforeUpdateAction fires once per action that starts, so the list records the run
            // order by description.
            EventHandler<UpdateActionEventArgs> before = (s, e) => run.Add(e.ActionInfo.Description);
            factory.BeforeUpdateAction += before;
            try
            {
                MethodInfo execute = typeof(UpdateActionFactory).GetMethod("ExecuteActions", BindingFlags.NonPublic | BindingFlags.Instance);
                // Invoke wraps anything the method throws in a TargetInvocationException; the test
                // only checks whether something was thrown.
                Exception error = Record.Exception(() => execute.Invoke(factory, new object[] { actions }));
                // FixStartUp finds no HKLM Run key here and fails
                Assert.Equal(stopOnError == 1, error != null);
            }
            finally { factory.BeforeUpdateAction -= before; }

            // With stopOnError 1, the failure in the second step ends the run, leaving two
            // descriptions; with 0 the run goes on to the third.
            Assert.Equal(expectedRun, string.Join(",", run));
            Assert.Equal("cd \"" + dir + "\"\n", File.ReadAllText(bat));
            Assert.Equal(stopOnError == 1, File.Exists(Path.Combine(dir, "cli_types.dll")));
        }

        [Theory]
        [InlineData(1, true)]
        [InlineData(0, false)]
        public void ActionsFile_AnActionThatCannotLoad_StopsTheUpdateOnlyWhenItsStepStopsOnError(int stopOnError, bool stops)
        {
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "UpdaterActions.txt");
            File.WriteAllText(file, "# assembly;class;stop on error;description\n"
                + "MissingUpdaterActions;MissingUpdaterActions.Step;" + stopOnError + ";Missing step\n");
            UpdateActionFactory factory = UpdateActionFactory.Instance;
            factory.Context.SetItem(UpdateContextItem.UpdaterActionsFileName, file);
            // The file names an assembly that cannot be found, so the step cannot load; its
            // stop-on-error flag decides whether that failure escapes.
            Assert.Equal(stops, Record.Exception(() => factory.ExecuteActions()) != null);
        }

        [Fact]
        public void ChangeShortCuts_WithoutInstallPath_ClearsTheMenuFolderAndMakesNoShortcut()
        {
            Directory.CreateDirectory(dir);
            string cwd = Environment.CurrentDirectory;
            // Mono has no Programs folder: the menu folder "DrareNor" lands in the current directory
            Environment.CurrentDirectory = dir;
            try
            {
                Directory.CreateDirectory(Path.Combine(dir, "DrareNor"));
                File.WriteAllText(Path.Combine(dir, "DrareNor", "old.lnk"), "");
                // An empty context has no install path, so the action only clears the menu folder.
                new UpdaterAction.Actions.ChangeShortCuts().Execute(new UpdateContext());
            }
            finally { Environment.CurrentDirectory = cwd; }
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(dir, "DrareNor")));
        }
    }
}
