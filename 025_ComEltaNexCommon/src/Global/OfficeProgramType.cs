#region Using

#endregion

namespace Com.EltaNex.Common.Global
{
    public enum OfficeProgramType
    {
        /// <summary>
        /// No supported office program found.
        /// </summary>
        None,

        OpenOffice,

        MicrosoftOffice
    }
}
