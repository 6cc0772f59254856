/*
 * Holds one bill-payment request as flat string fields that Newtonsoft.Json maps to and from JSON.
 * JsonProperty attributes give most fields keys with spaces, and the rest use their C# names. The
 * class has no logic, so callers supply every value.
 */
using Newtonsoft.Json;
using System;

namespace GalroTec
{
    internal class BillPaymentRequest
    {
        /// <summary>
        /// No attribute, so the JSON key is exactly "STX"; the same holds for Tel, Name, Other, ETX
        /// and LRC.
        /// </summary>
        public string STX { get; set; }

        [JsonProperty("Message Len")]
        public string MessageLen { get; set; }

        [JsonProperty("Message ID")]
        public string MessageID { get; set; }

        [JsonProperty("Request Type")]
        public string RequestType { get; set; }

        /// <summary>
        /// The attribute repeats the property name, so the key would be "ProcessCode" without it
        /// too.
        /// </summary>
        [JsonProperty("ProcessCode")]
        public string ProcessCode { get; set; }

        [JsonProperty("Code Page")]
        public string CodePage { get; set; }

        [JsonProperty("Print Type")]
        public string PrintType { get; set; }

        [JsonProperty("Service Code")]
        public string ServiceCode { get; set; }

        /// <summary>
        /// Amounts and counts are strings, so no parsing, range check or number formatting happens
        /// here; the caller decides the exact text.
        /// </summary>
        [JsonProperty("Spent Amount")]
        public string SpentAmount { get; set; }

        [JsonProperty("Discount Amount")]
        public string DiscountAmount { get; set; }

        [JsonProperty("Invoice Count")]
        public string InvoiceCount { get; set; }

        [JsonProperty("Invoice No")]
        public string InvoiceNo { get; set; }

        [JsonProperty("Bill ID")]
        public string BillID { get; set; }

        [JsonProperty("Payment ID")]
        public string PaymentID { get; set; }

        public string Tel { get; set; }

        [JsonProperty("National ID")]
        public string NationalID { get; set; }

        public string Name { get; set; }

        [JsonProperty("Acc NO")]
        public string AccNO { get; set; }

        [JsonProperty("Charge ID")]
        public string ChargeID { get; set; }

        public string Other { get; set; }

        [JsonProperty("Print Description")]
        public string PrintDescription { get; set; }

        public string ETX { get; set; }
        public string LRC { get; set; }
    }
}
