using System;

namespace LibRro
{
    /// <summary>
    /// I. Необходимая информация о кассире
    ///  Название - наименование кассира
    ///  Продажа - право пробивания чека продажи
    ///  Индекс - индекс кассира
    /// </summary>
    public class RroOperatorInfo
    {
        /// <summary>
        /// Shown by ToString, e.g. in lists bound to this object.
        /// </summary>
        public string Name { get; set; }
        public bool Sale { get; set; }
        /// <summary>
        /// The cashier's index as used by the register.
        /// </summary>
        public int Index { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
