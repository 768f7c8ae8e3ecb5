/*
 * Covers license checking and installation: Install takes a code plus custom data and returns
 * result codes, which GetErrorMessage turns into text.
 */
using System.Collections.Specialized;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Remote.Server
{
    public interface IXLicenseService
    {
        string GetErrorMessage(XInstallErrorResults results);
        XLicenseInfo CurrentLicenseInfo { get; }
        XApplicationLicenseType LicenseType { get; }
        bool IsDeferred { get; }
        /// <summary>
        /// StringDictionary keys are case-insensitive and stored in lower case.
        /// </summary>
        StringDictionary CustomData { get; }
        XValidationStatus Verify();
        XInstallErrorResults Install(string installCode, StringDictionary customData);
        bool InstallationCodeIsValid(string installCode);
        void ConfirmInstallationCode();
    }
}
