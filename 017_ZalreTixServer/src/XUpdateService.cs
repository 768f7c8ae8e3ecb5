/*
 * Sets up the application updater when the service is constructed and reports available updates to
 * remote clients. Initialization optionally registers a custom updater type named in the app
 * settings, resets the stored update address to a fixed value, creates the XUpdateInfo that
 * LastUpdateInfo returns, subscribes to UpdateAvailable and starts the scan. Each failure is
 * traced, not thrown, so construction goes on even when the updater cannot load. In that case
 * LastUpdateInfo may stay null. Stop disposes the updater helper.
 */
using System;
using System.Diagnostics;
using System.Reflection;

using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Configuration;

using ZalreTix.Remote.Server;
using ZalreTix.Remote.Utils;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.EventArgument;
using ZalreTix.Server.State;

using UpdaterInterfaces;

namespace ZalreTix.Server
{
    class XUpdateService : XBaseService, IXUpdateService
    {
        /// <summary>
        /// Stays null until initialization gets past the address check; the UpdateAvailable handler
        /// writes to it.
        /// </summary>
        XUpdateInfo updateInfo = null;

        public XUpdateService(IServerStateContext context) : base(context)
        {
            InitAutomaticUpdate();
        }

        #region IXUpdateService Members
        /// <summary>
        /// Get last update information
        /// </summary>
        public XUpdateInfo LastUpdateInfo { get { return updateInfo; } }
        #endregion

        #region IRemovable Members
        /// <summary>
        /// Start   the   service
        /// </summary>
        public void Start()
        {
            // nothing to do ..
        }

        /// <summary>
        /// Stop    the service
        /// </summary>
        public void Stop()
        {
            try
            {
                // Disposal errors are swallowed so stopping the service cannot throw.
                if (UpdaterHelper.Instance != null)
                    UpdaterHelper.Instance.Dispose();
            }
            catch {}
        }
        #endregion

        #region Automatic update
        private void InitAutomaticUpdate()
        {
            try
            {
                UpdaterHelper helper = UpdaterHelper.Instance;
                
                // replace the default updater by a custom one
                string updaterAssembly = AppConfigManager.GetSetting("updaterAssembly");
                string updaterType = AppConfigManager.GetSetting("updaterType");

                // A custom updater is used only when both settings are non-empty; otherwise the
                // helper keeps its default updater.
                if ( !string.IsNullOrEmpty(updaterAssembly) && !string.IsNullOrEmpty(updaterType) )
                {
                    Assembly assembly = Assembly.Load(updaterAssembly);
                    // An assembly that fails this check throws, and the outer catch then aborts
                    // the rest of initialization, including the scan.
                    if ( ! AssemblyUtils.IsTrusted(assembly) )
                        throw new ArgumentException("Error.UntrustedUpdater");

                    // Passing true makes GetType throw when the type is missing instead of
                    // returning null; that error is also caught below.
                    Type updater = assembly.GetType(updaterType, true);
                    helper.RegisterUpdaterClass(updater);
                }

                // Runs before XUpdateInfo is created so the info object takes the helper's address
                // after any correction.
                CheckUpdateUrl();
                
                // create an update info instance
                updateInfo = new XUpdateInfo(helper.UpdateURL);

                //  register the event we need and launch the scan for updates
                helper.UpdateAvailable += new EventHandler(UpdateAvailable);
                // The handler is attached before the scan starts, so an update found during the
                // scan still reaches UpdateAvailable.
                helper.LaunchScanUpdate();
                updateInfo.CurrentVersion = helper.CurrentVersion;

                Debug.WriteLine(string.Format(" >> Updater: current={0}", helper.CurrentVersion));
            }
            catch (Exception err)
            {
                Trace.WriteLine(string.Format("Unable to load the updater. " +
                    "reason : {0}", err));
            }
        }

        private static void CheckUpdateUrl()
        {
            try
            {
                IUpdaterInfo i = UpdaterInfo.Get();
                // A fixed address; the stored value is compared against it on every start.
                string expectedUrl = "http://www.updates-vendor.example/updates/v2/updateTrialVersion.php";
                if (i.UpdateURL != expectedUrl)
                {
                    // Saved only when the stored address differs, so an unchanged address causes
                    // no write; this method has its own catch, so a failure here does not stop the
                    // rest of initialization.
                    i.UpdateURL = expectedUrl;
                    i.Save();
                }
            }
            catch (Exception err)
            {
                Trace.WriteLine(err.ToString());
            }
        }

        private void UpdateAvailable(object sender, EventArgs e)
        {
            try 
            {
                // The flag is set before clients are notified, so a client that reacts by reading
                // LastUpdateInfo sees it; any error, including a null updateInfo, is only traced.
                updateInfo.HasUpdateAvailable = true;
                Context.RemoteServer.UpdateClients(EventType.UpdateAvailable, System.EventArgs.Empty);
            }
            catch(Exception err)
            {                
                Trace.WriteLine("!> UpdSrv: " + err);
            }
        }
        #endregion
    }
}
