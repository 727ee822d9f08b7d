using System;

namespace CaldaFen
{
    // Информация о чеке, продажа которого возвращается
    public class RefundInfo
    {
        // Идентификатор аппарата
        public string TerminalID { get; set; }

        // Номер чека
        public string ReceiptSeq { get; set; }

        // Фискальный признак
        public string FiscalSign { get; set; }

        // Дата чека
        // Указывается в формате "гггг-ММ-дд чч:мм:сс", например: 2019-08-22 13:34:57
        public string DateTime { get; set; }
    }
}
