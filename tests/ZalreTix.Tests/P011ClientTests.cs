using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Com.EltaNex.Common.UI;
using SEInterfaces.MsgBox;
using Xunit;
using ZalreTix.Client;
using ZalreTix.Client.Commands;
using ZalreTix.Client.PM;
using ZalreTix.Client.Remoting;
using ZalreTix.Client.Remoting.Observer;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.EventArgument;
using ZalreTix.Remote.Server;
using ZalreTix.Client.PM.BackGround;
using ZalreTix.Client.PM.Task;
using ZalreTix.Client.Windows;

namespace ZalreTix.Tests
{
    public class P011ClientTests
    {
        /// <summary>
        /// Console.In and Console.Out are process-wide, so the finally restores them even when run
        /// throws; otherwise later tests would read from the spent reader.
        /// </summary>
        static string WithConsole(string input, Func<string> run)
        {
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            try
            {
                Console.SetIn(new StringReader(input));
                // What the terminal prompt prints is thrown away; only run's return value is
                // checked.
                Console.SetOut(new StringWriter());
                return run();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
        }

        [Fact]
        public void TerminalPrompts_ReadTheAnswerFromStandardInput_UntilAButtonIndexIsTyped()
        {
            PromptFactory prompt = PromptFactory.Create(PromptFactoryType.Terminal, null, null);
            // "yes" and 5 are no button of [Yes, No]: asked again until 1 (No)
            Assert.Equal("1", WithConsole("yes\n5\n1\n", () => prompt.AskConfirm("doc_checkout_cancel", null, "a.txt").ToString()));
            // a message prompt keeps the text typed before the button
            Assert.Equal("0|hello", WithConsole("hello\n0\n", () =>
            {
                PromptMessage m = prompt.CreatePromptMessage("MessageBox_title", string.Empty, UIButton.ButtonOK, UIButton.ButtonCancel);
                int code = m.ShowDialog(null);
                return code + "|" + m.InputText;
            }));
            // a password box (the profile's save asks one) keeps the password typed
            Assert.Equal("0|s3cret", WithConsole("s3cret\n", () =>
            {
                PasswordBox box = prompt.CreatePasswordBox("Message.GivePassword.SaveProfile");
                int code = box.ShowDialog(null);
                return code + "|" + box.Password;
            }));
            // A value outside the defined factory types gives no factory rather than throwing.
            Assert.Null(PromptFactory.Create((PromptFactoryType)7, null, null));
        }

        [Fact]
        public void BackGroundWorker_HandsEveryItemToTheCallback_OneBatchAfterTheOther()
        {
            var handled = new List<object>();
            var done = new ManualResetEvent(false);
            // The fetch callback wraps the items "a", "b", "c" in an ArrayList, which is the batch
            // the item handler receives.
            var worker = new PMBackGroundWorker((w, args) => new ArrayList(args), "a", "b", "c");
            worker.PMBackGroundItemHandlerCallBack = (w, batch) =>
            {
                // ArrayList.ToArray returns object[], which can be added as IEnumerable<object>.
                handled.AddRange((IEnumerable<object>)((ArrayList)batch).ToArray());
                // The returned count is what ItemsProceeded adds up: 3 items in total.
                return ((ArrayList)batch).Count;
            };
            worker.AfterHandleItems += delegate { done.Set(); };
            worker.Start();
            // The wait is capped at 10 s so a worker that never finishes fails the test instead of
            // hanging it.
            Assert.True(done.WaitOne(10000));
            Assert.Equal(new object[] { "a", "b", "c" }, handled.ToArray());
            Assert.Equal(3, worker.ItemsProceeded);
            // A worker that has already run cannot be started a second time.
            Assert.Throws<Exception>(() => worker.Start());
        }

        static MultiStepTask Step(string name, TaskWorkingMethod work)
        {
            return new MultiStepTask { Name = name, WorkingMethod = work };
        }

        [Fact]
        public void ContainerTask_FeedsOneStepsOutputToTheNext_AndAFailedItemStopsItsStep()
        {
            var seen = new List<string>();
            MultiStepTask list = Step("LIST", a =>
            {
                seen.Add("list " + a.Parameter.Value);
                // each item yields two for the next step
                ((BaseTask)a.Originator).OutputParameters.Add(new TaskParameter { Value = a.Parameter.Value + "1", ParameterType = TaskParameterType.Item });
                ((BaseTask)a.Originator).OutputParameters.Add(new TaskParameter { Value = a.Parameter.Value + "2", ParameterType = TaskParameterType.Item });
            });
            // Only Item parameters are handed to WorkingMethod; the Config one below never
            // produces a "list" call.
            list.InputParameters.Add(new TaskParameter { Value = "x", ParameterType = TaskParameterType.Item });
            list.InputParameters.Add(new TaskParameter { Name = "GROUP_ID", Value = "g", ParameterType = TaskParameterType.Config });
            MultiStepTask delete = Step("DELETE", a =>
            {
                if ((string)a.Parameter.Value == "x2")
                    throw new IOException("in use");
                seen.Add("delete " + a.Parameter.Value);
            });
            var container = new ContainerTask(list, delete);
            var done = new ManualResetEvent(false);
            // Nullable so that Assert.False fails when the delete step never reports, not only
            // when it reports true.
            bool? lastStepClean = null;
            container.TaskComplete += (s, e) =>
            {
                // TaskComplete is raised for each step and for the container itself; only these
                // two are of interest.
                if (e.Originator == delete)
                    lastStepClean = ((TaskParameterArgs)e).Continue;
                if (e.Originator == container)
                    done.Set();
            };
            container.Start();
            Assert.True(done.WaitOne(10000));
            // the config parameter is no item; the failing x2 ends the delete step, no handler asked to go on
            Assert.Equal(new[] { "list x", "delete x1" }, seen.ToArray());
            Assert.False(lastStepClean);
        }

        [Fact]
        public void Observers_ClaimEveryEventThePresentationModelTakes_AndPassTheServersEventsOn()
        {
            // the observers as Registration sets them up once registered (the proxy is their cache)
            var observer = new ClientObserver(Guid.NewGuid(), "P011");
            RemoteServerProxy proxy = RemoteServerProxy.Instance;
            foreach (IObserver o in new IObserver[] { new GlobalObserver(), new NetworkObserver(), new PeerObserver(proxy, null),
                new GroupObserver(proxy, null), new DocumentObserver(proxy, null), new FolderObserver(proxy, null), new UpdateObserver() })
                observer.RegisterObserver(o);
            // the presentation model subscribes to the events the server sends: none is left unclaimed
            new PMZalreTix(observer, proxy, PromptFactory.Create(PromptFactoryType.Terminal, null, null));

            // The handler may run on another thread, so the name is passed through a thread-safe
            // collection and taken with a timeout.
            var got = new BlockingCollection<string>();
            observer.Subcribe2Event(EventType.GroupDiscovered, (s, e) => got.Add(((GroupDiscoverEventArgs)e).Groups[0].Name));
            var group = new XGroup(Guid.NewGuid()) { Name = "team" };
            observer.Update(EventType.GroupDiscovered, new GroupDiscoverEventArgs(new List<XGroup> { group }, Guid.NewGuid(), Guid.NewGuid()));
            string name;
            Assert.True(got.TryTake(out name, 10000));
            Assert.Equal("team", name);
            // ProgressEvent cannot be subscribed to through this observer.
            Assert.Throws<NotSupportedException>(() => observer.Subcribe2Event(EventType.ProgressEvent, delegate { }));
        }

        [Fact]
        public void Registration_TheServersLicenceRequest_IsLicenseRequired_AndDoesNotRegister()
        {
            // the host's registration (SESrv): the server in its licence state asks for a licence or trial
            var registration = new Registration(Guid.NewGuid(), "P011", null);
            var required = new ManualResetEvent(false);
            bool registered = false;
            registration.LicenseRequired += delegate { required.Set(); };
            registration.Registered += delegate { registered = true; };
            registration.ClientObserver.Update(EventType.EVT_USER_TRIAL_NERROR_INSTALL, new ZalreTix.Remote.UserActionRequiredArgs(Guid.Empty, EventType.EVT_USER_TRIAL_NERROR_INSTALL));
            Assert.True(required.WaitOne(5000));
            Assert.False(registered);
        }

        [Fact]
        public void PasswordBox_AMistypedConfirmation_IsToldInTheHostsMessageBox_AndThePasswordBoxStays()
        {
            // the client's start (Program.Main): the host is the message box helper of 005's password box
            var host = new SESrv();
            MessageBoxHelper.Init(host);
            var seen = new List<string>();
            int step = 0;
            // A WinForms timer ticks on the UI thread while the modal dialog runs. step 0 types a
            // mismatched confirmation, step 1 clicks away the error box, step 2 types a matching
            // one.
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += delegate
            {
                PasswordDialogBox pdb = Application.OpenForms.OfType<PasswordDialogBox>().FirstOrDefault();
                InfoBoxForm box = Application.OpenForms.OfType<InfoBoxForm>().FirstOrDefault();
                // The dialog's fields are private, so they are read by reflection.
                Func<string, Control> field = name => (Control)typeof(PasswordDialogBox).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pdb);
                if (step == 1 && box != null)
                {
                    // Records whether the password box was still shown behind the error box.
                    seen.Add(box.Title + ":" + box.Message + ":" + pdb.Visible);
                    // BeginInvoke lets Tick return before the click closes the modal box.
                    box.BeginInvoke((MethodInvoker)((Button)box.AcceptButton).PerformClick);
                    step++;
                }
                else if (step != 1 && pdb != null && box == null)
                {
                    // harbour123 twice, the first time mistyped
                    field("passField").Text = "harbour123";
                    field("confirmField").Text = step == 0 ? "harbour124" : "harbour123";
                    // an error of its OK button (no message box helper): seen, the password box closed
                    pdb.BeginInvoke((MethodInvoker)delegate
                    {
                        // If OK throws, the message is kept and the dialog closed so
                        // ShowNewPasswordDialog returns instead of blocking the test.
                        try { ((Button)field("okBtn")).PerformClick(); }
                        catch (Exception e) { seen.Add(e.Message); pdb.Close(); }
                    });
                    step++;
                }
            };
            try
            {
                timer.Start();
                PasswordBox password = PromptFactory.Create(PromptFactoryType.WinForms, null, null).CreatePasswordBox("Message.ForSecurization");
                int result = password.ShowNewPasswordDialog(null);
                // Exactly one entry: the error box appeared once, and the OK button never threw.
                Assert.Equal(new[] { "Title.MessageBox.Error:Message.InvalidConfirm:True" }, seen);
                Assert.Equal(UIResult.OK, result);
                Assert.Equal("harbour123", password.Password);
            }
            finally
            {
                timer.Dispose();
                host.Dispose();
                // The static helper and host instance are cleared so later tests do not reach the
                // disposed host.
                typeof(MessageBoxHelper).GetField("helper", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                typeof(SESrv).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }
    }
}
