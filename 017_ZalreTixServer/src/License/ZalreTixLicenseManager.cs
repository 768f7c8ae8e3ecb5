/*
 * Wraps one client license object. It places the license file under the common application data
 * folder, ties it to processor and motherboard identifiers, installs install codes and verifies
 * the license. Library enums are translated into the application's X-prefixed enums. The
 * constructor sets the file path both on the license and in Data.LicensePath, and registers a
 * custom system-match process. Install checks the code before installing and maps numeric result
 * codes. VerifyLicense returns early when the file is missing and maps the status through Convert.
 * Any unmapped result or status throws rather than falling back to a default.
 */
using System;
using System.Diagnostics;
using System.IO;
using Desaware.MachineLicense20;
using Com.EltaNex.Common.Global;
using LicenseMatch;
using ZalreTix.Remote.Dto;
using System.Collections.Specialized;
using Com.EltaNex.Common.ToolBox;
using AppLicenseLib.DLSC;

namespace ZalreTix.Server.License
{
    public class ZalreTixLicenseManager
    {
        public event EventHandler ValidationSuccess;

        #region Private variable(s)

        /// <summary>
        /// The one license object every member reads through; the constructor fully configures it.
        /// </summary>
        private readonly ClientLicense _clientLicense;

        #endregion //Private variable(s)

        /// <summary>
        ///   Gets the Zalretix type.
        /// </summary>
        /// <value> The type of the license. </value>
        public XApplicationLicenseType LicenseType
        {
            get
            {
                XApplicationLicenseType val;
                // Starts from the basic state: licensed wins over demo, and neither gives Invalid.
                if (_clientLicense.Licensed)
                    val = XApplicationLicenseType.Permanent;
                else
                {
                    if (_clientLicense.DemoVersion)
                        val = XApplicationLicenseType.Evaluation;
                    else
                        val = XApplicationLicenseType.Invalid;
                }

                // The two deferred checks run after the base choice and override it; for example
                // Licensed and DeferredLicense both true gives Permanent, then PermanentDeferred.
                // If Licensed, DemoVersion and DeferredLicense were all true, the last check wins
                // and the result is EvaluationDeferred.
                if (_clientLicense.Licensed && _clientLicense.DeferredLicense)
                    val = XApplicationLicenseType.PermanentDeferred;

                if (_clientLicense.DemoVersion && _clientLicense.DeferredLicense)
                    val = XApplicationLicenseType.EvaluationDeferred;

                return val;
            }
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="ZalreTixLicenseManager"/> class.
        /// </summary>
        public ZalreTixLicenseManager()
        {
            _clientLicense = new ClientLicense();
            _clientLicense.ResourceName = "ZalreTix.Server24";
            var appDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "DrareNor");
            // The folder is created up front so the license library can write the file at the path
            // set below.
            if (!Directory.Exists(appDir)) Directory.CreateDirectory(appDir);

            // The same path goes into the global Data.LicensePath and the license object, so
            // traces and other readers see one location.
            Data.LicensePath = Path.Combine(appDir, "ZalreTix.dlsc");
            _clientLicense.LicenseFilePath  = Data.LicensePath;

            // Hardware identifiers the license is matched against, besides the library's own ones.
            var compMatchResources = new ISystemIdentifier[] {
                new ProcessorSystemId(), new MotherBoardId()
            };
            _clientLicense.AdditionalSystemIdentifiers = compMatchResources;
            var siSetName = new ZalreTixSystemMatch();

            // Registers the custom match process under the license's application name, so matching
            // for this application uses ZalreTixSystemMatch.
            SystemMatch.RegisterMatchProcess(_clientLicense.ApplicationName, siSetName);

            // The handler only traces the install result; nothing else reacts to a completed
            // deferred install here.
            _clientLicense.DeferredInstallComplete +=
                new ClientLicense.DeferredInstallCompleteEventHandler(clientLicense_DeferredInstallComplete);
            Trace.WriteLine(String.Concat("LMGR> (ctor) CP = ", _clientLicense.LicenseFilePath, ", DP=", Data.LicensePath));
        }

        /// <summary>
        ///   Handles the DeferredInstallComplete event of the clientLicense control.
        /// </summary>
        /// <param name="Sender"> The source of the event. </param>
        /// <param name="e"> The <see cref="Desaware.MachineLicense20.ClientLicenseEventArgs"/> instance containing the event data. </param>
        private static void clientLicense_DeferredInstallComplete(object Sender, ClientLicenseEventArgs e)
        {
            Trace.WriteLine(String.Concat("LMGR> DeferredInstallComplete install result = ", e.InstallResults));
        }

        /// <summary>
        ///   Gets the custom data from the license
        /// </summary>
        /// <value> The custom data. </value>
        public StringDictionary CustomData
        {
            get
            {
                // Returns the library's dictionary as is; after an Install with empty custom data
                // this is whatever the library keeps for a null assignment.
                var custom = _clientLicense.CustomData;
                return custom;
            }
        }

        /// <summary>
        ///   Gets the serial code.
        /// </summary>
        /// <value> The serial code. </value>
        public string SerialCode
        {
            get { return _clientLicense.InstallationSerial; }
        }

        /// <summary>
        ///   Gets the install code from the license file.
        /// </summary>
        /// <value> The install code. </value>
        public string InstallCode
        {
            get
            {
                // Reads the license file again on every access; when the read does not succeed,
                // the empty string is returned instead of throwing.
                var l = new DLSCFile(_clientLicense.LicenseFilePath);
                if (l.SuccessfulRead) return l.InstallKey;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        ///   Installation codes the is valid.
        /// </summary>
        /// <param name="installCode"> The install code. </param>
        /// <returns>
        /// <c>true</c> if [is installation code valid] [the specified install code]; otherwise, <c>false</c>.
        /// </returns>
        public bool InstallationCodeIsValid(string installCode)
        {
            return _clientLicense.VerifyInstallationCode(installCode);
        }

        /// <summary>
        ///   Deletes the license file.
        /// </summary>
        public void DeleteLicenseFile()
        {
            // A missing file is ignored; otherwise the file is removed through the secure delete
            // helper rather than File.Delete.
            if (File.Exists(_clientLicense.LicenseFilePath))
                FileHelper.SecureFileDelete(_clientLicense.LicenseFilePath);
        }

        /// <summary>
        ///   Installs the specified install code.
        /// </summary>
        /// <param name="installCode"> The install code. </param>
        /// <param name="customData"> The custom data. </param>
        /// <returns> </returns>
        public XInstallErrorResults Install(string installCode, StringDictionary customData)
        {
            // Both null and empty codes raise ArgumentNullException.
            if (string.IsNullOrEmpty(installCode)) throw new ArgumentNullException("installCode", "InstallCode is required");

            var isValid = InstallationCodeIsValid(installCode);
            // An invalid code throws before any custom data or license state is changed.
            if (!isValid) throw new Exception("License.InvalidCode");

            // An empty dictionary is treated like null and clears the custom data, so data from an
            // earlier install is not carried into this one.
            if (customData != null && customData.Count > 0)
                _clientLicense.CustomData = customData;
            else
                _clientLicense.CustomData = null;

            Trace.WriteLine(String.Concat("LMGR> (Install) CP = ", _clientLicense.LicenseFilePath, ", DP=", Data.LicensePath));
            // Installs in manual mode with no UI, so a server process gets a result code instead
            // of a dialog.
            var resInstall = _clientLicense.InstallLicense(installCode, InstallationModes.manualModeNoUI);
            Trace.WriteLine("LMGR> License manager after install. ir = " + resInstall);

            // Maps library results by numeric value; for example 101 becomes RemovalRequired and
            // 104 becomes DeferredPending. Any value not listed, such as 3, throws
            // InvalidCastException to the caller.
            switch (resInstall)
            {
                case InstallErrorResults.Success:
                    return XInstallErrorResults.Success;
                case (InstallErrorResults)101:
                    return XInstallErrorResults.RemovalRequired;
                case (InstallErrorResults)1:
                    return XInstallErrorResults.Failure;
                case (InstallErrorResults)2:
                    return XInstallErrorResults.Cancelled;
                case (InstallErrorResults)100:
                    return XInstallErrorResults.Deferred;
                case (InstallErrorResults)4:
                    return XInstallErrorResults.ServerUnavailable;
                case (InstallErrorResults)104:
                    return XInstallErrorResults.DeferredPending;
                case (InstallErrorResults)103:
                    return XInstallErrorResults.SystemMatchRequired;
                default:
                    throw new InvalidCastException(resInstall + " cannot be cast into XInstallErrorResults");
            }
        }

        /// <summary>
        ///   Verifies the license.
        /// </summary>
        /// <returns> </returns>
        public XValidationStatus VerifyLicense()
        {
            Trace.WriteLine(String.Concat("LMGR> (VerifyLicense) CP = ", _clientLicense.LicenseFilePath, ", DP=", Data.LicensePath));
            // Returns NoLicenseFile without asking the library when the file is absent.
            if (!File.Exists(_clientLicense.LicenseFilePath))  return XValidationStatus.NoLicenseFile;

            var status = _clientLicense.VerifyLicense(false);

            return Convert(status);
        }

        /// <summary>
        ///   Converts the specified ValidatonStatus into a XValidationStatus
        /// </summary>
        /// <param name="status"> The status. </param>
        /// <returns> </returns>
        private static XValidationStatus Convert(ValidationStatus status)
        {
            XValidationStatus val;
            // Maps exactly nine library statuses one-to-one; any other value throws
            // ArgumentException, which VerifyLicense lets through to its caller.
            switch (status)
            {
                case ValidationStatus.LicensedDemo:
                    val = XValidationStatus.LicencedDemo;
                    break;
                case ValidationStatus.LicensedDemoExpired:
                    val = XValidationStatus.LicencedDemoExpired;
                    break;
                case ValidationStatus.LicensedSystemUnMatch:
                    val = XValidationStatus.LicencedSystemUnMatch;
                    break;
                case ValidationStatus.ReinstallRequired:
                    val = XValidationStatus.ReinstallRequired;
                    break;
                case ValidationStatus.ReinstallRequiredDeferred:
                    val = XValidationStatus.ReinstallRequiredDeferred;
                    break;
                case ValidationStatus.NotLicensedDemoExpired:
                    val = XValidationStatus.NotLicencedDemoExpired;
                    break;
                case ValidationStatus.NotLicensedDemoReinstall:
                    val = XValidationStatus.NotLicencedDemoReinstall;
                    break;
                case ValidationStatus.NotLicensedChanged:
                    val = XValidationStatus.NotLicencedChanged;
                    break;
                case ValidationStatus.NotLincensedUnmatch:
                    val = XValidationStatus.NotLicencedUnmatch;
                    break;
                default:
                    throw new ArgumentException(status + " cannot be converted into XValidationStatus", "status");
            }

            return val;
        }
    }
}
