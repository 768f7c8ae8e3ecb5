/*
 * Reads hardware identifiers and decides whether a machine still matches its stored license
 * entries. MotherBoardId and ProcessorSystemId query WMI when they are constructed and keep
 * SHA-256/Base64 hashes of each baseboard serial number and processor ID, published under the
 * names held in LicenseString. ZalreTixSystemMatch receives current and stored identifier arrays,
 * groups each by name, and applies per-name rules. The rules require the processor to match and
 * the motherboard to match (unless the current set has no motherboard), and they allow at most one
 * listed NIC value to be missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Management;
using System.Net.NetworkInformation;

using Desaware.Dls;
using Desaware.MachineLicense20;

namespace LicenseMatch
{
    public class ZalreTixSystemMatch : Desaware.Dls.ISystemMatch
    {
        public bool CheckInstallationMatch(SystemIdentifierInfo[] identifiers, SystemIdentifierInfo[] existingEntries)
        {
            bool isProcessorMatch = false, isBoardMatch = false;
            int nicMatchCount = 0;

            // Several entries can share a name, so values are grouped into lists per name;
            // duplicate values are kept.
            Dictionary<string, List<string>> Identifiers = new Dictionary<string, List<string>>();
            Dictionary<string, List<string>> ExistingEntries = new Dictionary<string, List<string>>();

            foreach(SystemIdentifierInfo s in identifiers)
            {
                if (!Identifiers.ContainsKey(s.Name))
                    Identifiers.Add(s.Name, new List<string>());

                Identifiers[s.Name].Add(s.Value);
            }

            foreach (SystemIdentifierInfo s in existingEntries)
            {
                if (!ExistingEntries.ContainsKey(s.Name))
                    ExistingEntries.Add(s.Name, new List<string>());

                ExistingEntries[s.Name].Add(s.Value);
            }


            // If the current set has no motherboard entry, the board rule passes. If the stored
            // set lacks one while the current set has it, isBoardMatch stays false and the whole
            // check fails.
            if (!Identifiers.ContainsKey(LicenseString.MOTHERBOARD))
            {
                isBoardMatch = true;
            }
            else if (Identifiers.ContainsKey(LicenseString.MOTHERBOARD) &&
                ExistingEntries.ContainsKey(LicenseString.MOTHERBOARD) &&
                Identifiers[LicenseString.MOTHERBOARD].Count > 0)
            {
                // Only the first current value is compared; any stored value may equal it.
                isBoardMatch = ExistingEntries[LicenseString.MOTHERBOARD].Contains(Identifiers[LicenseString.MOTHERBOARD][0]);
            }

            // Unlike the board rule, a missing processor entry on either side leaves
            // isProcessorMatch false, so the check fails.
            if (Identifiers.ContainsKey(LicenseString.PROCESSOR_ID) &&
                ExistingEntries.ContainsKey(LicenseString.PROCESSOR_ID) &&
                Identifiers[LicenseString.PROCESSOR_ID].Count > 0)
            {
                isProcessorMatch = ExistingEntries[LicenseString.PROCESSOR_ID].Contains(Identifiers[LicenseString.PROCESSOR_ID][0]);
            }

            if (Identifiers.ContainsKey(LicenseString.NICMAC) &&
                ExistingEntries.ContainsKey(LicenseString.NICMAC) &&
                Identifiers[LicenseString.NICMAC].Count > 0 &&
                ExistingEntries[LicenseString.NICMAC].Count > 0)
            {
                List<string> nicIds = Identifiers[LicenseString.NICMAC];

                // Only values equal to one of the two fixed strings are considered; every other
                // NIC value is skipped. Each considered value that is absent from the stored list
                // adds one to the count.
                foreach (string n in nicIds)
                {
                    if (n != "jljiaDP8flr715PZgr1Hyv3WSWuf6EcHLQE2joGhcbk=" &&
                        n != "wMvpDhJOie4RHYUr8RZytbrW0IDFFPBvh9lsBrsGQYk=")
                        continue;

                    if (!ExistingEntries[LicenseString.NICMAC].Contains(n))
                        nicMatchCount++;
                }
            }

            // With both fixed values present and neither stored, the count is 2 and this is false;
            // an empty NIC list on either side gives 0 and passes.
            bool isAnyNicMatch = nicMatchCount <= 1;

            return isProcessorMatch && isAnyNicMatch == true && isBoardMatch;
        }

        /// <summary>
        /// Demo licenses use exactly the same rules as installations.
        /// </summary>
        public bool CheckDemoMatch(SystemIdentifierInfo[] identifiers, SystemIdentifierInfo[] existingEntries)
        {
            return CheckInstallationMatch(identifiers, existingEntries);
        }
    }

    static class LicenseString
    {
        /// <summary>
        /// Returns the Base64 encoded SHA-256 hash of the string.
        /// </summary>
        public static string GetHash256OfString(string source)
        {
            System.Security.Cryptography.SHA256Managed s = new System.Security.Cryptography.SHA256Managed();
            s.ComputeHash(System.Text.Encoding.ASCII.GetBytes(source));
            byte[] mac = s.Hash;
            s.Clear();
            return Convert.ToBase64String(mac);
        }

        public static readonly string PROCESSOR_ID = "PROCESSORID";
        public static readonly string NICMAC = "NICMAC";
        public static readonly string MOTHERBOARD = "MOTHERBOARD";
    }

    public class MotherBoardId : ISystemIdentifier
    {
        private readonly string[] values;

        /// <summary>
        /// Each Win32_BaseBoard instance contributes one hashed serial, so Values can hold zero or
        /// several entries.
        /// </summary>
        public MotherBoardId()
        {
            List<string> vals = new List<string>();

            var command = new ManagementObjectSearcher("Select * From Win32_BaseBoard");
            var queryCol = command.Get();
            foreach (ManagementObject mo in queryCol)
            {
                vals.Add(LicenseString.GetHash256OfString(mo["SerialNumber"].ToString()));
            }
            values = vals.ToArray();
        }

        public string Name
        {
            get { return LicenseString.MOTHERBOARD; }
        }

        public string[] Values
        {
            get { return values; }
        }
    }

    public class ProcessorSystemId : ISystemIdentifier
    {
        private readonly string[] values;

        public string Name
        {
            get { return LicenseString.PROCESSOR_ID; }
        }

        /// <summary>
        /// Each Win32_Processor instance adds one hashed ProcessorID. On a multi-socket machine
        /// this gives several values, of which CheckInstallationMatch compares only the first.
        /// </summary>
        public ProcessorSystemId()
        {
            List<string> vals = new List<string>();

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_Processor");
            ManagementObjectCollection coll = searcher.Get();
            foreach (ManagementBaseObject share in coll)
            {
                vals.Add(LicenseString.GetHash256OfString(share["ProcessorID"].ToString()));
            }

            values = vals.ToArray();
        }

        public string[] Values
        {
            get
            {
                return values;
            }
        }
    }
}
