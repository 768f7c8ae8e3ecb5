/*
 * Extracts the update package into TmpDir and verifies it before anything is applied. When the
 * package file named by UpdaterInfo.Get().UpdateURL does not exist, Perform sets NewVersion to
 * null and returns. Otherwise it sorts each zip entry into the executable replacement, the check
 * list, the signature or an ordinary file, raising NextStep per entry. It then requires both
 * control files, checks the RSA signature over the check list and rejects an older executable.
 * Finally it matches each listed file's SHA-1 hash, so the extracted files must equal the listed
 * ones exactly. Only after all of this is NewVersion stored; Dispose deletes TmpDir.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;

using Com.DrareNor.Updater.Model;
using Com.DrareNor.Updater.Utils;
using Com.EltaNex.Common.Localization;

using ICSharpCode.SharpZipLib.Zip;

using UpdaterInterfaces;
using System.Security.Cryptography;

namespace Com.DrareNor.Updater.Tasks
{
    class CheckAndCopyTask : ATask
    {
        /// <summary>
        /// Public RSA key used only to verify updates.sign.
        /// </summary>
        const string PUBLIC_KEY = "" +
            "<RSAKeyValue>" +
            "<Modulus>rHY1GiliFfm4v3LhEl2Bav2koba6rJoEACQ41+OH8+2vB0O0QSRrdYSn98v6IYQBbQUzZ6KI" +
            "B+IOyNSPggKkR3bM9IEaMBz+7ihOlaHzrYg9sGrbr95uGnyWkOkbRKmy86IH6Cf3bsP74sUaTwlO5Asb" +
            "8tX9lxKsSWkCdOWnk5s=</Modulus>" +
            "<Exponent>AQAB</Exponent>" +
            "</RSAKeyValue>";

        #region Instance constructors
        public CheckAndCopyTask(UpdateInfo ui)
            : base(ui)
        {}
        #endregion
		
		#region ATask Members

        public override void Perform()
        {
            const string CHECK_FILENAME = "updates.check";
            const string SIGN_FILENAME = "updates.sign";

            List<string> lAllowedFiles = new List<string>();
            bool signFound = false, checkFound = false;
            bool bootUpdate = false;

            IUpdaterInfo ui = UpdaterInfo.Get();

            if (!File.Exists(ui.UpdateURL)) {
                uInfos.NewVersion = null;
                return;
            }
            string newVersion = null;
            string extractDir = uInfos.TmpDir;
            using (ZipInputStream s = new ZipInputStream(new FileStream(ui.UpdateURL, FileMode.Open, FileAccess.Read)))
            {
                if (!Directory.Exists(extractDir))
                    Directory.CreateDirectory(extractDir);

                // A 32 KiB copy buffer, reused for every entry.
                byte[] data = new byte[32768];
                ZipEntry entry;
                while ((entry = s.GetNextEntry()) != null)
                {
                    if (entry.IsDirectory)
                    {
                        Console.Out.WriteLine(" Directory > " + entry.Name);
                        continue;
                    }

                    // Rejects entry names that resolve outside TmpDir, such as '../x.dll', before
                    // any directory or file is created for them.
                    EnsureInsideDirectory(extractDir, entry.Name);

                    // Zip names use '/'; parent directories are built from the part before the
                    // last slash.
                    if (entry.Name.LastIndexOf('/') != -1)
                    {
                        string d = Path.Combine(extractDir, entry.Name.Substring(0, entry.Name.LastIndexOf('/')));
                        if (!Directory.Exists(d))
                            Directory.CreateDirectory(d);
                    }
                    using (FileStream streamWriter = new FileStream(Path.Combine(extractDir, entry.Name), FileMode.Create, FileAccess.Write))
                    {

                        if (entry.Size != 0)
                        {
                            int size;
                            while ((size = s.Read(data, 0, data.Length)) > 0)
                                streamWriter.Write(data, 0, size);
                        }
                        streamWriter.Close();
                    }

                    // Names are compared case-insensitively against the full entry path. So the
                    // control files count only at the archive root, and the executable replacement
                    // only as '<ApplicationName>.exe.new' at the root.
                    if (entry.Name.Equals(uInfos.ApplicationName + ".exe.new", StringComparison.InvariantCultureIgnoreCase))
                    {
                        bootUpdate = true;
                        OnLogWrite("E", false);
                        // Allowed paths are stored with backslashes so they match
                        // Path.Combine(extractDir, filename) built later from the check list. The
                        // two control files are never added, so the list needs no lines for them.
                        lAllowedFiles.Add(Path.Combine(extractDir, entry.Name.Replace('/', '\\')));
                    }
                    else if (entry.Name.Equals(CHECK_FILENAME, StringComparison.InvariantCultureIgnoreCase))
                    {
                        checkFound = true;
                        OnLogWrite("C", false);
                    }
                    else if (entry.Name.Equals(SIGN_FILENAME, StringComparison.InvariantCultureIgnoreCase))
                    {
                        signFound = true;
                        OnLogWrite("S", false);
                    }
                    else
                    {
                        OnLogWrite(".", false);
                        lAllowedFiles.Add(Path.Combine(extractDir, entry.Name.Replace('/', '\\')));
                    }
                    this.GoNextStep();
                }
                s.Close();
            }
            OnLogWrite("", true);
            // Both control files are required. Unlike the other errors, this message key is not
            // passed through LocalizedString.
            if (!checkFound || !signFound)
                throw new InvalidDataException("Error.InvalidUpdate");

            string updateExeVersion = null;
            if (bootUpdate) {
                // The new executable's version is read here but compared only after the signature
                // has been verified.
                updateExeVersion = FileVersionInfo.GetVersionInfo(Path.Combine(extractDir, uInfos.ApplicationName + ".exe.new")).FileVersion;
            }
            // Read sign file
            byte[] sig = Convert.FromBase64String(File.ReadAllText(Path.Combine(extractDir, SIGN_FILENAME)));
            // Read update file
            byte[] message = File.ReadAllBytes(Path.Combine(extractDir, CHECK_FILENAME));

            OnLogWrite(LocalizedString.Get("Message.CheckSign"), true);
            this.GoNextStep();

            // Check file signature
            if (!VerifyMessageSign(message, sig))
                throw new InvalidDataException(LocalizedString.Get("Error.CorruptFile"));

            // The running executable's version comes from the current directory, because
            // GetFullPath resolves a relative name, not from BaseDir. The update is refused when
            // CompareVersion(current, update) is positive, and only while the current and server
            // configurations are equal.
            string currentExeVersion = VersionHelper.GetVersion(Path.GetFullPath(uInfos.ApplicationName + ".exe"));
            if (updateExeVersion != null && VersionHelper.CompareVersion(currentExeVersion, updateExeVersion) > 0
                && uInfos.CurrentConfiguration == uInfos.ServerConfiguration)
            {
                Trace.WriteLine(string.Format("{0} update is too old (update: {1} | existing: {2})", Path.GetFullPath(uInfos.ApplicationName + ".exe"), updateExeVersion, currentExeVersion));
                throw new InvalidOperationException(LocalizedString.Get("Error.UpdateTooOld"));
            }
            this.GoNextStep();

            // Check files that was in the check file
            using (StreamReader reader = new StreamReader(new MemoryStream(message)))
            {
                // One SHA-1 instance is reused for every listed file.
                SHA1CryptoServiceProvider sha1Algo = new SHA1CryptoServiceProvider();

                string aLine;
                while ((aLine = reader.ReadLine()) != null)
                {
                    // Lines have the form 'name|Base64 SHA-1'. A line without '|' is ignored
                    // unless it starts with '#version=', whose text after those 9 characters
                    // becomes the new version; for example, '#version=3.2' gives '3.2'. A later
                    // such line replaces an earlier one.
                    int sepIndex = aLine.IndexOf("|");
                    if (sepIndex < 0)
                    {
                        sepIndex = aLine.IndexOf("#version=");
                        if (sepIndex == 0)
                            newVersion = aLine.Substring(9);
                        continue;
                    }

                    string filename = aLine.Substring(0, sepIndex);

                    // Check if such a file is expected -> if not = KO
                    if (!(lAllowedFiles.Contains(Path.Combine(extractDir, filename))))
                        throw new InvalidDataException(LocalizedString.Get("Error.UpdateFileIsMissing", new object[] { filename }));
                    // Removing the name makes a file listed twice fail the second time as missing.
                    // Whatever remains after the loop was extracted but never listed.
                    lAllowedFiles.Remove(Path.Combine(extractDir, filename));

                    // Check if file is present
                    if (File.Exists(Path.Combine(extractDir, filename)))
                    {
                        // The hash is compared as Base64 text, case-sensitively, with everything
                        // after the first '|'.
                        byte[] hashToCheck;
                        using (FileStream fileToCheck = new FileStream(Path.Combine(extractDir, filename), FileMode.Open))
                        {
                            // Compute hash for the file
                            hashToCheck = sha1Algo.ComputeHash(fileToCheck);
                            fileToCheck.Close();
                        }
                        // if hash differs -> KO
                        if (Convert.ToBase64String(hashToCheck) != aLine.Substring(sepIndex + 1))
                            throw new InvalidDataException(LocalizedString.Get("Error.BadFile", new object[] { filename }));
                    }
                    else
                        throw new InvalidDataException(LocalizedString.Get("Error.UpdateFileIsMissing", new object[] { filename }));
                }
                reader.Close();

                // Look for file that are in the update but is not expected to be there
                if (lAllowedFiles.Count > 0)
                    throw new InvalidDataException(LocalizedString.Get("Error.IllegalUpdateFile", new object[] { lAllowedFiles[0] }));
            }

            // Stays null when the check list has no '#version=' line.
            uInfos.NewVersion = newVersion;
        }
        #endregion

        #region Private helper(s)
        static void EnsureInsideDirectory(string baseDir, string entryName)
        {
            // A trailing separator is added so that a sibling such as 'C:\tmp2' fails the prefix
            // test against 'C:\tmp'.
            string root = Path.GetFullPath(baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, entryName));
            if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Error.InvalidUpdate");
        }
        static bool VerifyMessageSign(byte[] message, byte[] sig)
        {
            RSACryptoServiceProvider key = new RSACryptoServiceProvider();

            key.FromXmlString(PUBLIC_KEY);

            // VerifyData hashes the whole message with SHA-1 itself, so sig must be the signature
            // over the exact bytes of updates.check.
            return key.VerifyData(message, new SHA1CryptoServiceProvider(), sig);
        }
        #endregion

        #region IDisposable Members
        override public void Dispose()
        {
            // Removes every extracted file whether or not verification passed; errors during
            // deletion are ignored.
            string updateDir = uInfos.TmpDir;
            try
            {
                if (Directory.Exists(updateDir))
                    Directory.Delete(updateDir, true);
            }
            catch { }
        }
        #endregion
    }
}
