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

        /// <summary>
        /// 009's name for None.
        /// </summary>
        UNDEFINED = None,

        OpenOffice,

        MicrosoftOffice,

        /// <summary>
        /// OpenOffice Writer: stored code 1.
        /// </summary>
        Writer = OpenOffice,

        /// <summary>
        /// Microsoft Word: stored code 2.
        /// </summary>
        Word = MicrosoftOffice
    }
}
