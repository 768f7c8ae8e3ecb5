/*
 * Contract for reading and writing keyed string settings, with named keys for text, default text
 * and merge, and for checking which office programs are installed.
 */
#region Using

#endregion

namespace Com.EltaNex.Common.Global
{
    public interface IMergeConfigManager
    {
        string KeyForText { get; }
        OfficeProgramType CurrentOfficeProgram { get; }
        bool AnyOfficeProgramInstalled();
        bool IsInstalled(OfficeProgramType programType);
        string KeyForDefaultText { get; }
        string KeyForMerge { get; }
        string GetValue(string key);

        void SetValue(string key, string value);
    }
}
