/*
 * Exposes license verification and installation to remote callers on top of one license manager.
 * Verify is the hub, and it acts on each result. A Valid status stops a running time bomb. A
 * status ranked above RefreshFailed stops networking in the virtual space service. Clients are
 * notified only when the status changes to Valid. LicenseType, and through it IsDeferred, call
 * Verify on every read, so reading them can trigger those same side effects.
 */
namespace ZalreTix.Server
{
    using System.Collections.Specialized;
    using System.Diagnostics;
    using ZalreTix.Remote.Dto;
    using ZalreTix.Remote.Server;
    using ZalreTix.Server.License;
    using ZalreTix.Server.State;

    class XLicenseService : XBaseService, IXLicenseService
    {
        private readonly ZalreTixLicenseManager licenseManager;

        public XLicenseService(IServerStateContext context)
            : base(context)
        {
            this.licenseManager = new ZalreTixLicenseManager();
        }

        /// <summary>
        /// Status from the previous Verify call. It starts at the enum's zero value, so the first
        /// Valid result notifies clients unless Valid is that zero value.
        /// </summary>
        private XValidationStatus oldStatus;

        public XValidationStatus Verify()
        {
            XValidationStatus status = this.licenseManager.VerifyLicense();
            if (this.Context.RemoteServer.TimeBombManager.Started && status == XValidationStatus.Valid)
            {
                this.Context.RemoteServer.TimeBombManager.StopBombing();
            }
            else if (status > XValidationStatus.RefreshFailed)
            {
                if (this.Context.CoreServer.VirtualSpaceService != null)
                    this.Context.CoreServer.VirtualSpaceService.StopNetworking();    
            }

            // Clients are notified once per transition into Valid. Repeated Valid results stay
            // silent.
            if (this.oldStatus != status && status == XValidationStatus.Valid)
            {
                this.Context.RemoteServer.UpdateClients(EventType.ChangedLicenseValidationStatus, System.EventArgs.Empty);
            }
            this.oldStatus = status;
            return status;
        }

        public StringDictionary CustomData
        {
            get { return this.licenseManager.CustomData; }
        }

        public bool InstallationCodeIsValid(string installCode)
        {
            return this.licenseManager.InstallationCodeIsValid(installCode);
        }

        public void ConfirmInstallationCode()
        {
            this.Context.Continue();
        }

        public XInstallErrorResults Install(string installCode, StringDictionary customData)
        {
            Trace.WriteLine("LMGR> XLS install enter");
            BlockHelper.Delete();
            XInstallErrorResults installRes = this.licenseManager.Install(installCode, customData);
            Trace.WriteLine("LMGR> INSTALL result = " + installRes);
            // Results declared at or after CodeReuseBlocked in the enum remove the license file.
            // The result is still returned unchanged to the caller.
            if (installRes >= XInstallErrorResults.CodeReuseBlocked)
            {
                this.licenseManager.DeleteLicenseFile();
            }

            return installRes;
        }

        public XApplicationLicenseType LicenseType
        {
            get
            {
                Verify();
                return licenseManager.LicenseType;
            }
        }

        public bool IsDeferred
        {
            get
            {
                XApplicationLicenseType type = this.LicenseType;
                return type == XApplicationLicenseType.Deferred || type == XApplicationLicenseType.DeferredAfterPermanent;
            }
        }

        /// <summary>
        /// Maps each install result to a message resource key, and success maps to License.NoError.
        /// Any value not listed yields an empty string.
        /// </summary>
        public string GetErrorMessage(XInstallErrorResults results)
        {
            switch (results)
            {
                case XInstallErrorResults.CodeReuseBlocked:
                    return "License.CodeReuseBlocked";

                case XInstallErrorResults.CodeReuseWarning:
                    return "License.CodeReuseWarning";

                case XInstallErrorResults.DeferServerError:
                    return "License.DeferServerError";

                case XInstallErrorResults.InvalidCode:
                    return "License.InvalidCode";

                case XInstallErrorResults.NoLicenseServer:
                    return "License.NoLicenseServer";

                case XInstallErrorResults.NoSuchApplication:
                    return "License.NoSuchApplication";

                case XInstallErrorResults.ServerError:
                    return "License.ServerError";

                case XInstallErrorResults.SuccessInstalled:
                    return "License.NoError";

                default:
                    return System.String.Empty;
            }
        }

        public XLicenseInfo CurrentLicenseInfo
        {
            get
            {
                // Each custom data pair is copied into the new info object. A null dictionary
                // leaves the info's custom data as constructed.
                StringDictionary customData = this.CustomData;
                XLicenseInfo license = new XLicenseInfo(licenseManager.SerialCode, licenseManager.InstallCode);

                if (customData != null)
                {
                    foreach (string key in customData.Keys)
                    {
                        license.CustomData.Add(key, customData[key]);
                    }
                }
                return license;
            }
        }
    }
}
