/*
 * Binds a JSON response to string properties through Newtonsoft.Json. JsonProperty attributes map
 * keys containing spaces, such as "Order Id", to C# names, while properties without the attribute
 * bind by their own name.
 */
using Newtonsoft.Json;

namespace GalroTec
{
    public class ResponseJson
    {
        [JsonProperty("PurchaseId")]
        public string PurchaseId { get; set; }
        [JsonProperty("ProcessCode")]
        public string ProcessCode { get; set; }
        [JsonProperty("BankName")]
        public string BankName { get; set; }
        /// <summary>
        /// A missing ShiftNo key leaves 0, while a non-numeric value such as "A1" makes
        /// deserialization throw.
        /// </summary>
        [JsonProperty("ShiftNo")]
        public int ShiftNo { get; set; }
        [JsonProperty("Order Id")]
        public string OrderId { get; set; }
        [JsonProperty("Term No")]
        public string TermNo { get; set; }
        [JsonProperty("Merchant No")]
        public string MerchantNo { get; set; }
        [JsonProperty("Spent Amount")]
        public string SpentAmount { get; set; }
        /// <summary>
        /// Without an attribute this binds to the key "RRN"; Newtonsoft also matches names
        /// case-insensitively by default, so "Rrn" fills it too.
        /// </summary>
        public string RRN { get; set; } = null;
        [JsonProperty("Trace No")]
        public string TraceNo { get; set; }
        /// <summary>
        /// ResponseCode is a string here, unlike the int in GARBERO_Response.
        /// </summary>
        [JsonProperty("Response Code")]
        public string ResponseCode { get; set; }
        [JsonProperty("Card No")]
        public string CardNo { get; set; }
        [JsonProperty("Card Name")]
        public string CardName { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public string Result { get; set; }
        public string ErrorDescription { get; set; }
    }
    
}
