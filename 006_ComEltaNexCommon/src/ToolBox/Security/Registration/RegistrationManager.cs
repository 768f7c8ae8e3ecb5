/*
 * Keeps one license manager per resource name in a static dictionary, each wrapping a
 * ClientLicense built from that name. The public Get always uses RESOURCE_NAME, so the first call
 * creates the instance with its callbacks and later calls get that same instance back.
 * GetLicenseStatus calls VerifyLicense and turns the validation result and the license flags into
 * a LicensedStatus; VerifyDemoVersion wraps it, reporting failures and invoking the close
 * callback. An hourly timer, off until SetTimeTracking(true), reruns VerifyDemoVersion. The
 * install methods pass through to ClientLicense, and the license's deferred-install event plus the
 * trial-expired case are relayed to subscribers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Desaware.MachineLicense20;
using System.Collections.Specialized;
using Com.EltaNex.Common.Localization;
using System.Windows.Forms;

namespace Com.EltaNex.Common.ToolBox.Security.Registration
{
    /// <summary>
    /// This is the main class for the licence management.
    /// Use Get method to retrieve an instance.
    /// </summary>
    public class RegistrationManager : IDisposable
    {
        /// <summary>
        /// Created on the first Get and keyed by resource name; entries are never removed.
        /// </summary>
        private static Dictionary<string, RegistrationManager> managers;
        /// <summary>
        /// Built from ASCII bytes and used both as the ClientLicense resource name and as the
        /// dictionary key.
        /// </summary>
        public static readonly string RESOURCE_NAME = System.Text.Encoding.ASCII.GetString(
            new byte[] { 69, 68, 111, 99, 83, 121, 110, 99 });          

        /// <summary>
        /// Set in the constructor, so it is non-null for every instance Get returns.
        /// </summary>
        private Desaware.MachineLicense20.ClientLicense clientLicense;
        private RegistrationForm regForm;        
        private CloseActivateApplicationCallBack closeAppCallBack;
        private CloseActivateApplicationCallBack activateAppCallBack;
        private NotifyCallBack notifyCallBack;
        private Timer trialTimer;

        #region constructors

        public static RegistrationManager Get(CloseActivateApplicationCallBack closeAppCallback, NotifyCallBack notifCallBack, CloseActivateApplicationCallBack activateAppCallback)
        {
             return Get(RESOURCE_NAME, closeAppCallback, notifCallBack, activateAppCallback);
        }

        /// <summary>
        /// Returns an instance of RegistrationManager, or creates one if it doesn't exist.
        /// </summary>        
        private static RegistrationManager Get(string resourceFile, CloseActivateApplicationCallBack closeAppCallback, NotifyCallBack notifyCallBack, CloseActivateApplicationCallBack activateAppCallback)
        {
            Assert.IsValid(resourceFile, "RegistrationManager.Get : resourceFile is null");
            Assert.True(resourceFile.Trim() != string.Empty, "RegistrationManager.Get : resourceFile is empty");
            if (managers == null) managers = new Dictionary<string, RegistrationManager>();

            // Callbacks only matter when an entry is created; when the key already exists, the
            // callbacks passed in this call are discarded.
            if (!managers.ContainsKey(resourceFile)) managers.Add(resourceFile, new RegistrationManager(resourceFile, closeAppCallback, notifyCallBack, activateAppCallback));
            return managers[resourceFile];
        }

        #endregion
      
        #region public


        public Desaware.MachineLicense20.ClientLicense ClientLicense
        {
            get { return clientLicense; }
        }

        /// <summary>
        /// Licence file path
        /// </summary>
        public string LicenseFilePath
        {
            get { return clientLicense.LicenseFilePath; }
            set { clientLicense.LicenseFilePath = value; }
        }

        /// <summary>
        /// local backup file path
        /// </summary>
        public string BackLicenseFilePath
        {
            // Recomputed on each read from the current LicenseFilePath, so "app.lic" gives
            // "app.lic.bak".
            get { return LicenseFilePath + ".bak"; }
        }

        internal NotifyCallBack NotifyCallBack
        {
            get { return notifyCallBack; }
        }

        internal CloseActivateApplicationCallBack ActivateAppCallBack
        {
            get { return activateAppCallBack; }
        }

        /// <summary>
        /// Initialize the demo Version. To call at the start of the application (In the Main Method)
        /// </summary>
        public bool VerifyDemoVersion()
        {
            try
            {
                // Arguments keep the configured license servers, verify in the foreground and
                // check the status, so any status other than Valid, Deferred or DemoExpired
                // throws. DemoExpired only raises TrialVersionExpired, so this still returns true.
                GetLicenseStatus(true, false, true);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
                // Any exception from the check is traced, shown to the user, and passed to the
                // close callback when one was given; the caller gets false.
                SEMessageBox.ShowError(ex);
                if (closeAppCallBack != null)
                    closeAppCallBack(ex);
                return false;
            }
        }

        private void trialTimer_Tick(object sender, EventArgs e)
        {
            // Runs once per timer interval while tracking is enabled; failures are handled inside
            // VerifyDemoVersion and do not escape the tick.
            VerifyDemoVersion();
        }

        /// <summary>
        /// Activate internal demo license tracking Timer.
        /// </summary>
        public void SetTimeTracking(bool activateTracking)
        {
            // The first tick after enabling comes one full interval later, not immediately.
            trialTimer.Enabled = activateTracking;
            if (trialTimer.Enabled) trialTimer.Start();
            else trialTimer.Stop();
        }
        #endregion

        #region constructors
        /// <summary>
        /// Initializes the class with the mandatory resource file.
        /// </summary>
        private RegistrationManager(string resourceFile, CloseActivateApplicationCallBack closeAppCallback, NotifyCallBack notifyCallBack, CloseActivateApplicationCallBack activateAppCallback) 
        {
            this.closeAppCallBack = closeAppCallback;
            this.notifyCallBack = notifyCallBack;
            this.activateAppCallBack = activateAppCallback;            
            clientLicense = new Desaware.MachineLicense20.ClientLicense(resourceFile);           
            // The license's own event is routed through a private handler so the Demo alert can be
            // shown before subscribers of this class are notified.
            clientLicense.DeferredInstallComplete += new ClientLicense.DeferredInstallCompleteEventHandler(clientLicense_DeferredInstallComplete);

            // Created eagerly; ShowRegistrationForm replaces it if it has been disposed.
            regForm = new RegistrationForm();

            trialTimer = new Timer();
            // One hour is 3,600,000 milliseconds, well within int range.
            trialTimer.Interval = (int)TimeSpan.FromHours(1).TotalMilliseconds;
            trialTimer.Tick += new EventHandler(trialTimer_Tick);
            // Stays off until SetTimeTracking(true), which InstallDemo calls after a successful
            // install.
            trialTimer.Enabled = false;
        }

        #endregion

        #region events

        /// <summary>
        /// An explicit backing delegate lets the relay handler invoke subscribers directly.
        /// </summary>
        private ClientLicense.DeferredInstallCompleteEventHandler deferredInstallComplete;
        public event ClientLicense.DeferredInstallCompleteEventHandler DeferredInstallComplete
        {
            add { deferredInstallComplete += value; }
            remove { deferredInstallComplete -= value; }
        }

        private EventHandler trialVersionExpired;
        public event EventHandler TrialVersionExpired
        {
            add { trialVersionExpired += value; }
            remove { trialVersionExpired -= value; }
        }

        #endregion

        #region events implementation
        private void clientLicense_DeferredInstallComplete(object Sender, ClientLicenseEventArgs e)
        {
            // The alert is limited to the Demo version type, but subscribers are notified in every
            // case.
            if (ProgramVersionLimitator.CurrentVersionType == ProgramVersionType.Demo)
            {
                SEMessageBox.ShowAlert(e.InstallResults.ToString(), new string[0]);
            }

            if (deferredInstallComplete != null) deferredInstallComplete(this, e);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Method used to call RegistrationForm
        /// </summary>
        public DialogResult ShowRegistrationForm(LicensedStatus status, Control owner)
        {
            // Recreating a disposed form lets this method be called repeatedly over the manager's
            // lifetime.
            if (regForm.IsDisposed) regForm = new RegistrationForm();            
            regForm.LoadForm(status);
            return regForm.ShowDialog(owner);
        }

        public void ShowQuitForm(Exception ex, Control owner)
        {
            // A null exception shows nothing.
            if (ex != null)
            {
                ApplicationQuitForm form = new ApplicationQuitForm();
                form.ErrorText = ex.Message;
                form.ShowDialog(owner);
            }
        }

        /// <summary>
        /// Gets the software license status or demo version status
        /// </summary>
        public LicensedStatus GetLicenseStatus(bool validateTempLicense, bool backGround, bool checkValidationStatus)
        {
            // Saved before the try so both the success path and the catch can put the original
            // list back.
            string[] savedLicenseServers = clientLicense.LicenseServers;
            try
            {
                LicensedStatus status = LicensedStatus.SignedLicensed;
                // For the duration of the verification the server list is replaced by a
                // single-entry list.
                if (!validateTempLicense) clientLicense.LicenseServers = new string[] { "http://__" };

                ValidationStatus vl = VerifyLicense(backGround, checkValidationStatus);
                // DemoExpired takes precedence over the license flags, and the deferred offset is
                // not added in that case.
                if (vl == ValidationStatus.DemoExpired) status = LicensedStatus.DemoExpired;
                else
                {
                    if (clientLicense.Licensed) status = LicensedStatus.SignedLicensed;
                    else
                    {
                        if (clientLicense.DemoVersion) status = LicensedStatus.DemoLicensed;
                        else status = LicensedStatus.NotLicensed;
                    }
                    // Adds 8 to the enum value when the license is licensed or demo and deferred,
                    // so DemoLicensed with DeferredLicense becomes the member 8 above
                    // DemoLicensed.
                    if ((clientLicense.Licensed || clientLicense.DemoVersion) && clientLicense.DeferredLicense) status = status + 8;
                }
                if (!validateTempLicense) clientLicense.LicenseServers = savedLicenseServers;
                return status;
            }
            catch (Exception)
            {                
                // The server list is restored before rethrowing; the bare throw keeps the original
                // stack trace.
                if (!validateTempLicense) clientLicense.LicenseServers = savedLicenseServers;
                throw;
            }
        }

        public Desaware.MachineLicense20.ValidationStatus VerifyLicense(bool backGround, bool checkValidationStatus)
        {
            ValidationStatus vs = clientLicense.VerifyLicense(backGround);
            // Deferred and Valid always pass through, and with checkValidationStatus false every
            // status is returned with no event and no exception.
            if (checkValidationStatus && vs != ValidationStatus.Deferred && vs != ValidationStatus.Valid)
            {
                if (vs == ValidationStatus.DemoExpired)
                {
                    // DemoExpired raises TrialVersionExpired instead of throwing and is still
                    // returned to the caller.
                    if (trialVersionExpired != null) trialVersionExpired(this, EventArgs.Empty); 
                }
                else throw new ValidationLicenseException(ClientLicense.GetResultDescription(vs), vs);
            }

            return vs;
        }

        /// <summary>
        /// Installs the license.
        /// </summary>
        /// <param name="installCode">The license code emmitted in response to the commande's request.
        /// This is a basic licence file text (INI like format) for software use)</param>
        /// <returns>0 if OK, InstallErrorResults enum value if problem.</returns>
        public InstallErrorResults InstallLicense(StringDictionary infos, string installCode)
        {
            // Uses the permanent install mode; the result is returned and not thrown.
            InstallErrorResults result = InstallLicense(infos, installCode, InstallationModes.Install);
            return result;
        }

        /// <summary>
        /// Installs the demo program
        /// </summary>
        public void InstallDemo()
        {
            // Set before installing so the demo install runs with the internet requirement on.
            clientLicense.DemoRequireInternet = true;
            InstallErrorResults results = ClientLicense.InstallDemo(InstallationModes.Install);
            // A non-OK result throws with the library's description; on success the demo is
            // verified and hourly tracking starts even if that verification failed, since
            // VerifyDemoVersion catches its own errors.
            if (results != InstallErrorResults.OK)
                throw new InstallationLicenseException(GetErrorMessage(results), results);
            VerifyDemoVersion();
            SetTimeTracking(true);
        }

        public string GetErrorMessage(InstallErrorResults results)
        {
            return clientLicense.GetResultDescription(results);
        }

        public InstallErrorResults InstallTempLicense(StringDictionary infos, string installCode)
        {
            // Same path as InstallLicense but with the temporary install mode.
            InstallErrorResults result = InstallLicense(infos, installCode, InstallationModes.TemporaryInstall);
            return result;
        }
        private InstallErrorResults InstallLicense(StringDictionary infos, string installCode, InstallationModes mode)
        {
            // A null or empty dictionary leaves any CustomData already set on the license
            // untouched.
            if (infos != null && infos.Count > 0)
                clientLicense.CustomData = infos;

            InstallErrorResults result = clientLicense.InstallLicense(installCode, mode);
            return result;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            ;
        }

        #endregion
    }
}
