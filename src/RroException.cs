/*
 * Turns a numeric registrar error code into an exception whose message is a fixed Russian
 * description, and keeps the raw code in ErrorCode for callers that branch on it. The constructor
 * passes the code through the static Build lookup into the base Exception message, so the text is
 * fixed at construction. Codes read as a group in the low byte and an entry in the high byte; for
 * example, 0x0105 is entry 01 of group 05, fiscal memory. A code with no case gets a generic
 * message that shows the code in hex.
 */
using System;
namespace LibRro
{
    [Serializable]
    public class RroException : Exception
    {
        /// <summary>
        /// Holds the raw code as received, including codes that Build does not know, so callers can
        /// test it without parsing the message.
        /// </summary>
        public long ErrorCode { get; }

        /// <summary>
        /// Build is static because it runs inside the base constructor call, before this instance's
        /// ErrorCode is assigned.
        /// </summary>
        public RroException(long ErrorCode) : base(Build(ErrorCode))
        {
            this.ErrorCode = ErrorCode;
        }

        static string Build(long ErrorCode)
        {
            // Each case matches one exact value. The long code is compared with the int constants
            // after widening, with no masking, so any code above 0xFFFF reaches the default case.
            switch (ErrorCode)
            {
                //RRO
                case 0x0001: return "Неопределенная ошибка оборудования";
                // Group 01 covers hardware faults: printer, RAM, program checksum, flash, display,
                // clock, power drop, and SIM and MMC storage.
                case 0x0101: return "Ошибка принтера. Отказ печатающего механизма.";
                case 0x0201: return "Ошибка RAM";
                case 0x0301: return "Ошибка Контрольная сумма памяти программ. ";
                case 0x0401: return "Ошибка flash памяти. Нет физического доступа к Flash памяти.";
                case 0x0501: return "Ошибка Дисплея (дисплей не подключён к регистратору)";
                case 0x0601: return "Ошибка часов, необходимо скорректировать время";
                case 0x0701: return "Ошибка возникла вследствие понижения питания (просадка питающей сети).";
                case 0x0801: return "SIM: отказ оборудования. Требуется замена или восстановление microSD носителя.";
                case 0x0901: return "MMC: отказ оборудования. Требуется замена или восстановление microSD носителя.";
                // Group 02 covers protocol and command errors, such as an unknown command code, an
                // unsupported function, an empty message or a buffer overflow.
                case 0x0002: return "Нет такой команды с таким кодом (возможно неверно выбран протокол обмена регистратора с ПК).";
                case 0x0102: return "Данная функция не поддерживается в данной модели регистартора. ";
                case 0x0202: return "В сообщении нет данных";
                case 0x0302: return "Переполнение буфера приемника/передатчика";
                // Group 03 covers field format errors, where the high byte is the ordinal of the
                // bad field according to the message text. Only fields 00 to 03 are mapped, so
                // 0x0403 falls to the default case.
                case 0x0003:
                case 0x0103:
                case 0x0203:
                case 0x0303: return "Формат поля 0xNN03 неверен, где NN -Порядковый номер неверного поля";
                // Group 04 covers field value errors with the same field-number layout, mapped for
                // fields 00 to 07. They all share one text that does not name the field, so read
                // ErrorCode to find it; for example, 0x0504 points at field 05.
                case 0x0004:
                case 0x0104:
                case 0x0204:
                case 0x0304:
                case 0x0404:
                case 0x0504:
                case 0x0604:
                case 0x0704: return "Значение поля 0xNN04 неверен, где NN -Порядковый номер неверного поля";
                // Group 05 covers fiscal memory and date and time rules, including a shift older
                // than 24 hours that needs a Z report and documents left unsent to the acquirer
                // for 72 hours.
                case 0x0005: return "Нет свободного места для записи в ФП";
                case 0x0105: return "Ошибка записи в ФП";
                case 0x0205: return "Заводской номер не установлен";
                case 0x0305: return "Дата последней записи меньше чем та, что пытаемся установить";
                case 0x0405: return "Нельзя выходить за пределы суток";
                case 0x0505: return "Ошибка фискальной памяти";
                case 0x0605: return "Фискальная память исчерпана";
                case 0x0705: return "Данная команда выполняется только в фискальном режиме";
                case 0x0805: return "дата и время не были установлены с момента последнего аварийного обнуления ОЗУ";
                case 0x0905: return "С начала смены прошло более 24х часов. Необходимо выполнить Z-отчёт.";
                case 0x0A05: return "Необходимо скорректировать время. Установите текущее время.";
                case 0x0B05: return "Ошибка в формате таблицы";
                case 0x0C05: return "Ошибка в формате даты";
                case 0x0D05: return "Ошибка в формате времени";
                case 0x0E05: return "Время что пытаемся установить меньше текущего";
                case 0x0F05: return "Есть не отправленные эквайру документы в течение 72 часов или более";
                // Group 06 is a wrong access password.
                case 0x0006: return "Неверный пароль доступа. ";
                // Group 07 covers device mode and shift state errors. 0x0807 has no case here, so
                // it reaches the default case.
                case 0x0007: return "Неверный режим аппарата (перемычка)";
                case 0x0107: return "В данном состоянии смены не выполнима. (Возможно, требуется выполнить принудительное обнуление контрольной ленты).";
                case 0x0207: return "Необходимо выгрузить контрольную ленту (бумажную/подписанную)";
                case 0x0307: return "Аппарат находится в автономном режиме.";
                case 0x0407: return "Смена закрыта но не обнулена. (Возможно, требуется выполнить принудительное обнуление контрольной ленты).";
                case 0x0507: return "Персонализация не выполнена.";
                case 0x0607: return "Не все данные переданы эквайеру перед сменой налоговых номеров.";
                case 0x0707: return "Версия внутреннего ПО не активирована. Требуется ключ активации ПО.";
                case 0x0907: return "Неверный ключ активации версии.";
                case 0x0A07: return "Удаленный сервис не активирован.";
                // Group 08 is arithmetic overflow.
                case 0x0008: return "Переполнение математики";
                // Group 09 covers internal memory errors: uncleared data, an uninitialized
                // pointer, an out-of-range address, an undersized buffer and bad data.
                case 0x0009: return "Не очищено";
                case 0x0109: return "Чтение/запись по неинициализированному указателю";
                case 0x0209: return "Адрес/параметр за пределами зоны";
                case 0x0309: return "Выделен недостаточный буфер";
                case 0x0409: return "Ошибка данных";
                // Group 0A covers the item, cashier and tax database. 0x000A has the same text as
                // 0x010B.
                case 0x000A: return "Недостаточно свободного места для выполнения команды";
                case 0x010A: return "Длина записи больше максимума (>255)";
                case 0x020A: return "Артикул/Кассир/.. с данным кодом не найден";
                case 0x030A: return "Индекс за пределами базы";
                case 0x040A: return "Артикул с данным кодом существует. Для проверки \u00A0используйте «Команда 37h: Чтение параметров товара по коду.";
                case 0x050A: return "Налог запрещен";
                case 0x060A: return "Продаж по налоговой группе не было";
                case 0x070A: return "Использование такого типа налога запрещено";
                // Group 0B covers receipt and document state, including sales, voids, payments,
                // discounts and totals, from 0x000B up to 0x120B.
                case 0x000B: return "Неверное состояние документа выполняется попытка повторно открыть документ, или выполняется попытка выполнить продажу без предварительного: открытия чека.";
                case 0x010B: return "Недостаточно свободного места для выполнения команды";
                case 0x020B: return "Неизвестный тип записи продажи";
                case 0x030B: return "Аннуляция: не может начинаться с данной операции";
                case 0x040B: return "Аннуляция: данная операция в чеке не найдена";
                case 0x050B: return "Аннуляция: последовательность неполная";
                case 0x060B: return "Аннулировать нечего";
                case 0x070B: return "Копия заданных чеков недоступна";
                case 0x080B: return "Недостаточно наличности для выполнения операции";
                case 0x090B: return "Данный вид оплаты в этом чеке запрещен.";
                case 0x0A0B: return "Сдача с данного вида оплаты запрещена";
                case 0x0B0B: return "Значение скидки вышло за пределы";
                case 0x0C0B: return "Переполнение итога по чеку";
                case 0x0D0B: return "Переполнение по оплатам";
                case 0x0E0B: return "Вышли за пределы буфера";
                case 0x0F0B: return "Продажа: ошибка в количестве";
                case 0x100B: return "Продажа: ошибка в цене";
                case 0x110B: return "Аннуляция: удаляемая последовательность заблокирована";
                case 0x120B: return "Продажа: достигнуто максимальное количество позиций в чеке (комментарии считаются как позиции)";
                // Group C0 covers checks on a temporary buffer.
                case 0x00C0: return "TMPBuff: Не соответствует заголовок";
                case 0x01C0: return "TMPBuff: данные не совпали с ранее сохраненными";
                case 0x02C0: return "TMPBuff: за пределами буфера";
                // Group D0 covers SIM security module errors for hashing, signing, keys and
                // document integrity.
                case 0x00D0: return "SIM: неправильный порядок вычисления хэша";
                case 0x01D0: return "SIM: подпись не совпадает";
                case 0x02D0: return "SIM: текущий открытый ключ не соответствует сохраненному в ФП";
                case 0x03D0: return "SIM: Ошибка закрытого ключа";
                case 0x04D0: return "SIM: ID_DEV не установлен";
                case 0x05D0: return "SIM: Неверное состояние карты";
                case 0x06D0: return "SIM: Ошибка подписывания";
                case 0x07D0: return "SIM: Ошибка формата XML";
                case 0x08D0: return "SIM: Ошибка версии ключа";
                case 0x09D0: return "SIM: Документ уничтожен";
                case 0x0AD0: return "SIM: Документ изменен";
                case 0x0BD0: return "SIM: Неверный размер документа";
                case 0x0CD0: return "SIM: Копия документа временно не доступна. Идет передача данных.";
                // Group D1 covers MMC memory card and file errors.
                case 0x00D1: return "MMC: карточку необходимо форматировать";
                case 0x01D1: return "MMC: Недостаточно свободного места для выполнения команды";
                case 0x02D1: return "MMC: Ошибка создания файла, файл с таким именем уже существует";
                case 0x03D1: return "MMC: Ошибка чтения файла, запрошенный размер на чтение больше фактического размера файла";
                case 0x04D1: return "MMC: Попытка произвести операции с открытым файлом";
                case 0x05D1: return "MMC: ошибка открытия файла - не найден файл или директорию";
                case 0x06D1: return "MMC: AccessMode";
                case 0x07D1: return "MMC: rErrSD_PathLength";
                case 0x08D1: return "MMC: Ошибка открытия/создания файла";
                case 0x09D1: return "MMC: Ошибка записи файла";
                // Group F0 holds format string entries 00 to 04, then DBF file entries 05 to 0B.
                case 0x00F0: return "ФСтрока: Параметры";
                case 0x01F0: return "ФСтрока: Тип данных";
                case 0x02F0: return "ФСтрока: Выбор шрифта";
                case 0x03F0: return "ФСтрока: Выравнивание";
                case 0x04F0: return "ФСтрока: Позиции в строке";
                case 0x05F0: return "DBF: Формат файла неверен";
                case 0x06F0: return "DBF: Количество полей больше максимального";
                case 0x07F0: return "DBF: Обращение к несуществующей записи";
                case 0x08F0: return "DBF: Недопустимый тип поля";
                case 0x09F0: return "DBF: Неверное значение в поле";
                case 0x0AF0: return "DBF: Значение для поиска не задано";
                case 0x0BF0: return "DBF: do not open";
                // Group F1 covers input line errors and cancellation by the user.
                case 0x00F1: return "Строка ввода: Величина за пределами";
                case 0x01F1: return "Строка ввода: Нельзя изменять";
                case 0x02F1: return "Отменено пользователем";
                // The x4 format writes lowercase hex padded to at least four digits after the
                // literal prefix, so 0x0807 shows as 0807, while a larger code prints all of its
                // digits.
                default: return $"Неизвестная ошибка: код 0х{ErrorCode:x4}";
            }
        }
    }
}
