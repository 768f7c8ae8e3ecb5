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
        LicenseDisabled,
        /// <summary>
        /// The server's names (017 ZalreTixLicenseManager, XLicenseService).
        /// </summary>
        Permanent,
        Evaluation,
        Invalid,
        PermanentDeferred,
        EvaluationDeferred,
        Deferred,
        DeferredAfterPermanent
    }

    /// <summary>
    /// Stored as uint with fixed values: Ok = 0, Close = 1, Continue = 2.
    /// </summary>
    public enum TimeBombButton:uint
    {
        Ok = 0,
        Close = 1,
        Continue = 2,
        Open = 3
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

        /// <summary>
        /// The server's statuses (017 ZalreTixLicenseManager). The server compares them with '>':
        /// after RefreshFailed networking stops (XLicenseService), after LicencedChanged a licence
        /// or trial must be installed (VerifyLicenseState); so the usable ones come first.
        /// </summary>
        Valid,
        GracePeriod,
        LicencedDemo,
        RefreshFailed,
        LicencedSystemUnMatch,
        LicencedDemoExpired,
        LicencedChanged,
        ReinstallRequiredDeferred,
        ReinstallRequired,
        NotLicencedDemoExpired,
        NotLicencedDemoReinstall,
        NotLicencedChanged,
        NotLicencedUnmatch,
        NoLicenseFile,
    }
    
    /// <summary>
    /// None (0) is distinct from NoError (1); values are implicit, so keep the order.
    /// </summary>
    public enum XInstallErrorResults
    {
        None,
        NoError,
        /// <summary>
        /// The server's results (017 ZalreTixLicenseManager.Install) stand among these: from
        /// CodeReuseBlocked on, the server deletes the licence file (XLicenseService.Install).
        /// </summary>
        Success,
        SuccessInstalled = Success,
        Error,
        CodeReuseWarning,
        Deferred,
        DeferredPending,
        DeferServerError,
        NoLicenseServer,
        ServerUnavailable,
        Cancelled,
        ServerError,
        FatalError,
        CodeReuseBlocked,
        InvalidCode,
        NoSuchApplication,
        Failure,
        SystemMatchRequired,
        RemovalRequired,
    }
}
