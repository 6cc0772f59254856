/*
 * Holds a payment reply as flat string fields that Newtonsoft.Json reads from JSON, with
 * JsonProperty supplying the spaced keys and the other fields using their C# names. There is no
 * logic, so every value, amounts and dates included, stays as the received text.
 */
using Newtonsoft.Json;

namespace GalroTec
{
    internal class PaymentResponse
    {
        public string STX { get; set; }

        [JsonProperty("Message Len")]
        public string MessageLen { get; set; }

        [JsonProperty("Message ID")]
        public string MessageID { get; set; }

        [JsonProperty("ProcessCode")]
        public string ProcessCode { get; set; }

        [JsonProperty("Term No")]
        public string TermNo { get; set; }

        [JsonProperty("Merchant No")]
        public string MerchantNo { get; set; }

        [JsonProperty("Spent Amount")]
        public string SpentAmount { get; set; }

        /// <summary>
        /// RRN, Date, Time, Other and ETX have no attribute, so their keys are the property names
        /// themselves.
        /// </summary>
        public string RRN { get; set; }

        [JsonProperty("Trace No")]
        public string TraceNo { get; set; }

        /// <summary>
        /// Kept as text, so comparing it means comparing strings, where leading zeros or spaces
        /// count.
        /// </summary>
        [JsonProperty("Response Code")]
        public string ResponseCode { get; set; }

        [JsonProperty("Card No")]
        public string CardNo { get; set; }

        [JsonProperty("Card Name")]
        public string CardName { get; set; }

        public string Date { get; set; }

        public string Time { get; set; }

        [JsonProperty("Response Desc")]
        public string ResponseDesc { get; set; }

        [JsonProperty("Used Discount")]
        public string UsedDiscount { get; set; }

        [JsonProperty("Used Wage")]
        public string UsedWage { get; set; }

        [JsonProperty("Used Loyality")]
        public string UsedLoyality { get; set; }

        [JsonProperty("Discount Amount")]
        public string DiscountAmount { get; set; }

        [JsonProperty("Tip Amount")]
        public string TipAmount { get; set; }

        [JsonProperty("Charge ID")]
        public string ChargeID { get; set; }

        [JsonProperty("Charge Serial")]
        public string ChargeSerial { get; set; }

        public string Other { get; set; }
        /// <summary>
        /// There is no LRC property; with Newtonsoft's default settings, a JSON key that matches no
        /// property is skipped when reading.
        /// </summary>
        public string ETX { get; set; }
    }
}
