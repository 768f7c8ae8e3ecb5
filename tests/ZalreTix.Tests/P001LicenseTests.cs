using System;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Forms;
using AppLicenseLib;
using AppLicenseLib.DLSC;
using AppLicenseLib.Manager;
using Desaware.Dls;
using Desaware.MachineLicense20;
using LicenseMatch;
using Xunit;

namespace ZalreTix.Tests
{
    public class P001LicenseTests
    {
        /// <summary>
        /// Answers for a manual install with no UI and a fixed install code, and offers no form, so
        /// creating a manager never waits on a person.
        /// </summary>
        private class Collector : ICodeEntryInputCollector
        {
            public InstallationModes InstallModesOption { get { return InstallationModes.manualModeNoUI; } }
            public string InstallCode { get { return "ABCD-EFGH"; } }
            public StringDictionary CustomData { get { return null; } }
            public ILicenseManager LicenseManager { set { } }
            public int RetryCount { get; set; }
            public Form GetCodeEntryCollectorForm() { return null; }
        }

        [Fact]
        public void LicenseManager_WithNoLicenceServer_IsNotLicensed()
        {
            // GetTempFileName leaves an empty file, so the licence path exists but holds no
            // licence.
            var licence = new ClientLicense { ResourceName = "ZalreTix.Server24", LicenseFilePath = Path.GetTempFileName() };
            ILicenseManager manager = BaseLicenseManager.CreateLicenseManager(false, new Collector(), licence);
            Assert.Equal(ApplicationLicenseType.NotLicensed, manager.LicenseType);
            Assert.NotNull(AppLicenseLib.Exceptions.ValidationException.CreateException(licence.VerifyLicense(true)));
            // With true as the first argument and no collector, the same licence reports
            // LicenseDisabled rather than NotLicensed.
            Assert.Equal(ApplicationLicenseType.LicenseDisabled, BaseLicenseManager.CreateLicenseManager(true, null, licence).LicenseType);
        }

        /// <summary>
        /// The licence is deleted only when the result is 100 or more and the install is not
        /// deferred; 99 or a deferred 100 keeps it.
        /// </summary>
        [Theory]
        [InlineData(100, false, true)]
        [InlineData(100, true, false)]
        [InlineData(99, false, false)]
        public void InstallResultAbove99_DeletesTheLicenceOnlyForAnImmediateInstall(int result, bool deferred, bool deleted)
        {
            Assert.Equal(deleted, new PostInstallOrVerifyArgs(deferred, (InstallErrorResults)result).LicenseDeletedOnInstall);
        }

        [Fact]
        public void CertificateFile_FieldsAreRead_AndABrokenOneIsNotTrusted()
        {
            string file = Path.GetTempFileName();
            // A complete certificate: application name, install key, one named processor
            // identifier and an expiry date, all of which DLSCFile exposes as read.
            File.WriteAllText(file, "<License><Application><Name>ZalreTix.Server24</Name></Application><InstallKey>K-1</InstallKey>"
                + "<SystemIdentifiers><Id Name=\"PROCESSORID\">p1</Id></SystemIdentifiers><ExpirationDate>2030-01-01</ExpirationDate></License>");
            var dlsc = new DLSCFile(file);
            Assert.True(dlsc.SuccessfulRead);
            Assert.Equal("K-1", dlsc.InstallKey);
            Assert.Equal("PROCESSORID", dlsc.SystemID[0].Name);
            Assert.Equal("2030-01-01", dlsc.ExpirationDate);

            // An Id with no Name attribute is enough to make the read fail.
            File.WriteAllText(file, "<License><SystemIdentifiers><Id>no name</Id></SystemIdentifiers></License>");
            Assert.False(new DLSCFile(file).SuccessfulRead);
            // A file that no longer exists also reads as unsuccessful rather than throwing.
            File.Delete(file);
            Assert.False(new DLSCFile(file).SuccessfulRead);
        }

        [Theory]
        [InlineData("p1", "b1", true)]
        [InlineData("p2", "b1", false)]
        [InlineData("p1", "b2", false)]
        [InlineData("p1", null, true)]
        public void MachineMatch_NeedsTheProcessorAndTheBoardTheLicenceRecorded(string processor, string board, bool match)
        {
            var existing = new[] { new SystemIdentifierInfo("PROCESSORID", "p1"), new SystemIdentifierInfo("MOTHERBOARD", "b1") };
            // With no board value the current machine reports only its processor; a matching
            // processor alone still counts as a match.
            var current = board == null
                ? new[] { new SystemIdentifierInfo("PROCESSORID", processor) }
                : new[] { new SystemIdentifierInfo("PROCESSORID", processor), new SystemIdentifierInfo("MOTHERBOARD", board) };
            Assert.Equal(match, new ZalreTixSystemMatch().CheckInstallationMatch(current, existing));
        }
    }
}
