namespace ZalreTix.Remote.Dto
{
    /// <summary>
    /// Licence state of the application; values are implicit and run from 0 in order, so add new
    /// ones only at the end.
    /// </summary>
    public enum XApplicationLicenseType
    {
        Licensed,
        Demo,
        DeferredLicense,
        DeferredDemo,
        NotLicensed,
        LicenseDisabled
    }

    /// <summary>
    /// Stored as uint with fixed values: Ok = 0, Close = 1, Continue = 2.
    /// </summary>
    public enum TimeBombButton:uint
    {
        Ok = 0,
        Close = 1,
        Continue = 2
    }

    public enum XValidationStatus
    {
        /// <summary>
        /// None = 0; the following values are implicit, so DemoExpired = 1, Success = 3 and
        /// LicenseFileNotFound = 11. Add new values only at the end.
        /// </summary>
        None = 0,
        /// <summary>
        /// Demo expired
        /// </summary>
        DemoExpired,
        /// <summary>
        /// Demo is not registered and internet is not present, so it must be certified
        /// </summary>
        DemoNoInternetDate,
        /// <summary>
        /// Success
        /// </summary>
        Success,    
        /// <summary>
        /// TempSuccess
        /// </summary>
        TempSuccess,
        /// <summary>
        /// FatalError
        /// </summary>
        FatalError,
        /// <summary>
        /// IncorrectSystem
        /// </summary>
        IncorrectSystem,
        /// <summary>
        /// InvalidCertificate
        /// </summary>
        InvalidCertificate,
        /// <summary>
        /// MissingInstallKey
        /// </summary>
        MissingInstallKey,
        /// <summary>
        /// MissingOrIncorrectApplication
        /// </summary>
        MissingOrIncorrectApplication,
        /// <summary>
        /// SignatureVerificationError
        /// </summary>
        SignatureVerificationError,
        /// <summary>
        /// LicenseFileNotFound
        /// </summary>
        LicenseFileNotFound,

    }
    
    /// <summary>
    /// None (0) is distinct from NoError (1); values are implicit, so keep the order.
    /// </summary>
    public enum XInstallErrorResults
    {
        None,
        NoError,
        Error,
        CodeReuseWarning,
        DeferServerError,
        NoLicenseServer,
        ServerError,
        FatalError,
        CodeReuseBlocked,
        InvalidCode,
        NoSuchApplication,
    }
}
