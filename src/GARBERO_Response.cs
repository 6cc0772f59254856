/*
 * Holds one transaction result as settable properties with no logic of its own. The class has no
 * access modifier, so it is internal to its assembly. Amounts, identifiers, dates and times are
 * kept as strings, so no parsing or formatting happens here.
 */
using System;

namespace GalroTec
{
    class GARBERO_Response
    {
        public int MessageId { get; set; }
        public String OrderId { get; set; }
        public int ResponseCode { get; set; }
        public int ServiceType { get; set; }
        public String Amount { get; set; }
        public String Discount { get; set; }
        public String MerchantId { get; set; }
        public String TerminalId { get; set; }
        public String PurchaseId { get; set; }
        public String Pan { get; set; }
        public String Rrn { get; set; }
        public String Stan { get; set; }
        public String Date { get; set; }
        public String Time { get; set; }
        public String ChargeVoucherSerial { get; set; }
        public String ChargeVoucherPin { get; set; }
        public String Version { get; set; }
        public String AppName { get; set; }
        /// <summary>
        /// Byte limits TimeOut to 0 through 255; casting a larger int in an unchecked context
        /// wraps, so 300 becomes 44.
        /// </summary>
        public Byte TimeOut { get; set; }
        public String BankName { get; set; }
        public String ProcessCode { get; set; }
        public int ShiftNo { get; set; }
    }
}
