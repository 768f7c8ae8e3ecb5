namespace Com.EltaNex.Applications.Configuration
{
    /// <summary>
    /// Имена параметров конфигурации модуля анархивации.
    /// </summary>
    //Для записи как и для чтения
    public static class ArchiveItemName
    {
        /// <summary>
        /// Сообщение об ошибке в процессе архивации.
        /// </summary>
        public const string ArchiveErrorMessage = "archive_error";
        /// <summary>
        /// Директория для хранения архивов.
        /// </summary>
        public const string ArchiveDirectory = "archive_directory";
        /// <summary>
        /// True - если выполняется автоматическая архивация.
        /// </summary>
        public const string AutoArchive = "archive_auto";
        /// <summary>
        /// True - если выполнять процесс архивации во время запуска приложения.
        /// </summary>
        public const string ArchiveAtStartUp = "archive_startUp";
        /// <summary>
        /// Сообщение о прошедшем архивировании.
        /// </summary>
        public const string ArchiveMessage = "archive_message";
        /// <summary>
        /// True - если архивировать по истечении периода.
        /// </summary>
        public const string ArchivePeriodEnabled = "archive_period_enabled";
    }
}
