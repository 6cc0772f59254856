/*
 * Holds just the outer message fields as strings; "Message LEN" differs from the request's key
 * only in case, which Newtonsoft ignores when reading.
 */
using Newtonsoft.Json;

namespace GalroTec
{
    internal class FrameEnvelope
    {
        public string STX { get; set; }

        [JsonProperty("Message LEN")]
        public string MessageLen { get; set; }

        [JsonProperty("Message ID")]
        public string MessageId { get; set; }

        public string ETX { get; set; }
        public string LRC { get; set; }
    }
}
