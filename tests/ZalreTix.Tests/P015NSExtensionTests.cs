using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Xunit;
using ZalreTix.NSExtension;
using ZalreTix.Client;
using ZalreTix.NSExtension.Helper;
using ZalreTix.Remote;
using ZalreTix.Remote.Server;

namespace ZalreTix.Tests
{
    public class P015NSExtensionTests
    {
        // 023 (or the installer) registers the DLL: the root's COM register function puts the root
        // folder under HKCR\CLSID and in the desktop's namespace; unregistering takes both away
        [Fact]
        public void RegisterFunction_PutsTheRootInTheShellNamespace()
        {
            const string clsid = "{28016837-FFF6-4518-B4E9-DFE33611851D}";
            const BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic;
            typeof(ZalreTixRoot).GetMethod("Register", flags).Invoke(null, new object[] { typeof(ZalreTixRoot) });
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + clsid))
                Assert.Equal("ZalreTix", key.GetValue(""));
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Desktop\NameSpace\" + clsid));

            typeof(ZalreTixRoot).GetMethod("Unregister", flags).Invoke(null, new object[] { typeof(ZalreTixRoot) });
            Assert.Null(Registry.ClassesRoot.OpenSubKey(@"CLSID\" + clsid));
        }

        // the menus the client offers all show: the embedded exclusion list names none
        [Fact]
        public void ExcludedMenus_NameNone()
        {
            Assert.False(MenuHelper.IsExcluded("Menu.CheckOut"));
        }

        // Explorer (the host, named as Windows names it) opens the root while no server runs: the
        // extension's connection fails, the root shows the not-connected message as its only child
        // and offers only to reconnect
        [Fact]
        public void NoServer_TheRootShowsTheNotConnectedMessageAndOffersToReconnect()
        {
            var r = ProgramRunner.Run("Explorer.exe", "ZalreTix.NSExtension.dll --wait 1");
            Assert.Contains("root: ZalreTix", r.Output);
            Assert.Contains("\n  Message.NotConnected_ZALRETIX | Column.Name=Message.NotConnected_ZALRETIX", r.Output.Replace("\r", ""));
            Assert.Contains("menu of ZalreTix: Button.TryConnectZalreTix [reconnect]\n", r.Output.Replace("\r", ""));
        }

        // the extension's registration (ExplorerSrv) completes on the event the server sends
        // when it has started; the server's other events do not complete it
        [Fact]
        public void ServerStartedEvent_CompletesTheRegistration()
        {
            var registration = new Registration(Guid.NewGuid(), "P015", null);
            var registered = new ManualResetEvent(false);
            registration.Registered += delegate { registered.Set(); };
            registration.ClientObserver.Update(EventType.EVT_USER_TRIAL_NERROR_INSTALL, new UserActionRequiredArgs(Guid.Empty, EventType.EVT_USER_TRIAL_NERROR_INSTALL));
            Assert.False(registered.WaitOne(500));
            registration.ClientObserver.Update(EventType.ServerStarted, new UserActionRequiredArgs(Guid.Empty, EventType.ServerStarted));
            Assert.True(registered.WaitOne(5000));
        }
    }
}
