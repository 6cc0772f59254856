using System;

namespace GalroTec
{
    /// <summary>
    /// Request sent to the terminal. The numeric fields are nullable so that unset values can be
    /// told apart from zero.
    /// </summary>
    public class GARBERO_Request
    {
        public int? MessageId { get; set; }
        public int? Step { get; set; }
        public int? ServiceType { get; set; }
        public int? BillPaymentType { get; set; }
        /// <summary>
        /// Text fields such as OrderId and Amount are strings, so leading zeros and fixed widths
        /// pass through unchanged.
        /// </summary>
        public String OrderId { get; set; }               //شماره سفارش
        public String Stan { get; set; }
        public String Date { get; set; }
        public String Time { get; set; }
        public String Amount { get; set; }                //مبلغ ارسالی برای خرید
        public String MobileNo { get; set; }              //شماره همراه
        public String OperatorChargeName { get; set; }    //نام اپراتور شارژ
        public String PurchaseId { get; set; }            //شماره مرجع دریافت شده
        public String BillId { get; set; }                //شماره قبض
        public String PaymentId { get; set; }             //شماره پرداخت
        public String Rrn { get; set; }                   //شماره پیگیری
    }
}
