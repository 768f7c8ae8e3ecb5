// Stand-in for Desaware.MachineLicense20, the machine-licence client library; no registry serves it.
// It is a licence-server stand-in that always refuses: no installation code is valid, an install
// finds no licence server, and a verification never certifies (the certificate's signature cannot be
// checked without the vendor's key), so the machine is neither licensed nor in demo. Only the members
// the product calls (001, 017, 027).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

namespace Desaware.MachineLicense20
{
    /// <summary>Verification results (both the names 001 and 017 read).</summary>
    public enum ValidationStatus
    {
        Certified, TemporarilyCertified, AppNameUnmatched, BadCertificate, BadCertificateFormat,
        DemoNotSupported, InvalidSystem, LicenseExpired, VerificationRequired,
        LicensedDemo, LicensedDemoExpired, LicensedSystemUnMatch, ReinstallRequired, ReinstallRequiredDeferred,
        NotLicensedDemoExpired, NotLicensedDemoReinstall, NotLicensedChanged, NotLincensedUnmatch
    }

    /// <summary>Install results; the callers cast the numbers 1, 2, 4, 100 to 104, and take a result
    /// above 99 as one that removed the licence.</summary>
    public enum InstallErrorResults
    {
        Success = 0,
        NoServer = 4,
        Deferred = 100,
        ServerBlocked = 102
    }

    public enum InstallationModes
    {
        manualMode, manualModeNoUI
    }

    /// <summary>One kind of machine identifier the licence is bound to.</summary>
    public interface ISystemIdentifier
    {
        string Name { get; }
        string[] Values { get; }
    }

    public class MachineLicenseException : Exception
    {
        public MachineLicenseException(string message) : base(message) { }
    }

    public class ClientLicenseEventArgs : EventArgs
    {
        private readonly InstallErrorResults installResults;

        public ClientLicenseEventArgs(InstallErrorResults installResults)
        {
            this.installResults = installResults;
        }

        public InstallErrorResults InstallResults
        {
            get { return installResults; }
        }
    }

    /// <summary>Registered match processes, by application name.</summary>
    public static class SystemMatch
    {
        private static readonly Dictionary<string, Desaware.Dls.ISystemMatch> processes = new Dictionary<string, Desaware.Dls.ISystemMatch>();

        public static void RegisterMatchProcess(string applicationName, Desaware.Dls.ISystemMatch match)
        {
            lock (processes) processes[applicationName ?? string.Empty] = match;
        }
    }

    /// <summary>The licence certificate of one application on this machine.</summary>
    public class ClientLicense : IDisposable
    {
        public delegate void DeferredInstallCompleteEventHandler(object Sender, ClientLicenseEventArgs e);

        /// <summary>Never raised: no install is ever deferred to a licence server.</summary>
        public event DeferredInstallCompleteEventHandler DeferredInstallComplete;

        public ClientLicense() { }

        public ClientLicense(string resourceName)
        {
            ResourceName = resourceName;
        }

        public string ResourceName { get; set; }

        public string LicenseFilePath { get; set; }

        public ISystemIdentifier[] AdditionalSystemIdentifiers { get; set; }

        public StringDictionary CustomData { get; set; }

        /// <summary>The application the certificate is issued for: the resource's name.</summary>
        public string ApplicationName
        {
            get { return ResourceName ?? string.Empty; }
        }

        public bool Licensed { get; private set; }

        public bool DemoVersion { get; private set; }

        public bool DeferredLicense { get; private set; }

        /// <summary>No certificate is ever installed, so no serial either.</summary>
        public string InstallationSerial
        {
            get { return string.Empty; }
        }

        /// <summary>Refuses: a certificate's signature cannot be checked without the vendor's key.</summary>
        public ValidationStatus VerifyLicense(bool allowRequest)
        {
            Licensed = false;
            DemoVersion = false;
            DeferredLicense = false;
            return LicenseFilePath != null && File.Exists(LicenseFilePath)
                ? ValidationStatus.NotLicensedChanged
                : ValidationStatus.NotLicensedDemoExpired;
        }

        /// <summary>Refuses every code.</summary>
        public bool VerifyInstallationCode(string installCode)
        {
            return false;
        }

        /// <summary>Refuses: there is no licence server to install from.</summary>
        public InstallErrorResults InstallLicense(string installCode, InstallationModes mode)
        {
            return InstallErrorResults.NoServer;
        }

        public void Dispose()
        {
            DeferredInstallComplete = null;
        }
    }
}

namespace Desaware.Dls
{
    /// <summary>One identifier value as the certificate records it.</summary>
    public class SystemIdentifierInfo
    {
        public SystemIdentifierInfo(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }
    }

    /// <summary>Custom rule telling whether this machine is the one a certificate was issued for.</summary>
    public interface ISystemMatch
    {
        bool CheckInstallationMatch(SystemIdentifierInfo[] identifiers, SystemIdentifierInfo[] existingEntries);

        bool CheckDemoMatch(SystemIdentifierInfo[] identifiers, SystemIdentifierInfo[] existingEntries);
    }
}
