namespace LibRro
{
    /// <summary>
    /// One-byte command codes. These are mutable static fields, not constants, so assigning one
    /// changes the code that every later request sends.
    /// </summary>
    public static class RroCommands
    {
        //команды для кассового аппарата
        /// <summary>
        /// запрос даты и времени
        /// </summary>
        public static byte GetDateTime = 0x21;

        //команды для принтера РРО
        /// <summary>
        /// вывод информации на дисплей РРО
        /// </summary>
        public static byte DisplayText = 0x81;
        /// <summary>
        /// Вызов звукового сигнала зуммера
        /// </summary>
        public static byte DoSound = 0x82;
        /// <summary>
        /// открытие нефискального документа
        /// </summary>
        public static byte OpenNonFiscalReceipt = 0x60;
        /// <summary>
        /// открытие фискального чека
        /// </summary>
        public static byte OpenFiscalReceipt = 0x63;
        /// <summary>
        /// печать текста
        /// </summary>
        public static byte PrintText = 0x61;
        /// <summary>
        /// закрытие фискального или нефискального документа
        /// </summary>
        public static byte CloseFiscalReceipt = 0x65;
        /// <summary>
        /// добавление товара в справочник товаров
        /// </summary>
        public static byte AddArticul = 0x24;
        /// <summary>
        /// добавление позиции в фискальный чек
        /// </summary>
        public static byte SellItem = 0x64;
        /// <summary>
        /// вывод подытога в фискальный чек
        /// </summary>
        public static byte PrintTotal = 0x6D;
        /// <summary>
        /// итог суммы фискального чека
        /// </summary>
        public static byte Total = 0x67;
        /// <summary>
        /// закрытие чека с оплатой банковской картой
        /// </summary>
        public static byte TotalPan = 0x78;
        /// <summary>
        /// запрос данных оператора
        /// </summary>
        public static byte GetOperator = 0x30;
        /// <summary>
        /// запрос данных отдела
        /// </summary>
        public static byte GetDepartment = 0x33;

        /// <summary>
        /// оповещение автомата об отчете с гашением
        /// </summary>
        public static byte DoZXReport = 0xA1;

        /// <summary>
        /// выдать периодический отчет
        /// </summary>
        public static byte DoPeriodicReport = 0xA2;

        /// <summary>
        /// отмена выполняемой операции
        /// </summary>
        public static byte OperationCancel = 0x6B;
        /// <summary>
        /// Ввести сумму для расчета размена
        /// </summary>
        public static byte EnterSum = 0x6E; //110

        /// <summary>
        /// генерировать оборот вчерашнего дня
        /// </summary>
        public static byte GetDayCount = 0xE2;

        /// <summary>
        /// копия фискального чека или дубликат Z-отчета (по номеру)
        /// </summary>
        public static byte MakeCopyByNum = 0xA5;

        /// <summary>
        /// запрос информации о суммах денег в разных приемниках 
        /// </summary>
        public static byte GetCounter = 0xE0;

        /// <summary>
        /// Отрезка слипа, после операции оплаты.
        /// </summary>
        public static byte Cut = 0x86;

        /// <summary>
        /// Used by GetBillContent with data 'type;number;offset;'.
        /// </summary>
        public static byte GetBillContent = 0xA7;
    }
}
