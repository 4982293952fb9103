/*
 * Maps Firebase send-result JSON fields onto properties. The counts and identifiers are read as
 * strings rather than numbers.
 */
using Newtonsoft.Json;

namespace RalraTec.HelperEntities.FCM
{
    public class FireBaseResponse
    {
        [JsonProperty("multicast_id")]
        public string MessageId { get; set; }

        [JsonProperty("success")]
        public string SuccessCount { get; set; }

        [JsonProperty("failure")]
        public string FailureCount { get; set; }

        [JsonProperty("canonical_ids")]
        public string CanonicalIds { get; set; }

        /// <summary>
        /// Holds one ResultObject per entry of the JSON "results" array.
        /// </summary>
        [JsonProperty("results")]
        public ResultObject[] Results { get; set; }
    }
}
