namespace Com.EltaNex.Tools
{
    /// <summary>
    /// Предоставляет перечнь программ для работы с данными в форматах документов.
    /// </summary>
    public enum OfficeProgramType
    {
        /// <summary>
        /// Никакая программа не выбрана.
        /// </summary>
        None = 0,
        /// <summary>
        /// Использовать OpenOfficeOrg.
        /// </summary>
        OpenOffice = 1,
        /// <summary>
        /// Использовать Microsoft Offices Word.
        /// </summary>
        MicrosoftOffice = 2,
    }
}
