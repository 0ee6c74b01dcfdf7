/*
 * Holds user-facing texts for status flags, with each of the twelve fields named after the
 * matching RroDetails property. Most texts are Ukrainian; DisplayNotConnected is Russian.
 */
namespace LibRro.models
{
    public static class RroEventMessages
    {
        /// <summary>
        /// The fields are static and not readonly, so any code can replace a text at run time, and
        /// the change is seen by every reader.
        /// </summary>
        public static string CheckTapeEnded = "Папір закінчився!";
        public static string CheckTapeEnds = "Закінчується папір";
        public static string DisplayNotConnected = "Дисплей не подключен! Подключите дисплей и перезагрузите РРО.";
        public static string FiscalMemoryError = "Помилка фіскальної пам'яті.";
        public static string FiscalMemoryFull = "Фіскальна пам'ять заповнена.";
        public static string MemoryCardError = "Помилка карти пам'яті.";
        public static string OfflineMode = "РРО у автономному режимі роботи.";
        public static string PrinterCoverIsOpen = "Відкрита кришка принтера.";
        public static string SecurityModuleError = "Помилка модуля безпеки.";
        public static string ServiceModeEnabled = "РРО знакодиться в сервісному режимі.";
        public static string SoftwareVersionNotActivated = "Версія ПО не активована.";
        public static string RebootRequired = "Потрібно перезавантажити РРО.";
    }
}
