/*
 * Response base type with an integer error code, descriptions, a message identifier, encrypted
 * data and a list of request parameter errors. Newtonsoft.Json leaves the optional fields out of
 * the JSON when they are null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RalraTec.BaseEntities
{
    public class ResponseBase
    {
        /// <summary>
        /// An int starts at 0, which is PMT_RETURN_CODES.SUCCESS. A new response therefore reads as
        /// success until a code is set.
        /// </summary>
        public int ErrorCode { get; set; }
        public string ErrorDescription { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorDescriptionUI { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string MessageGUID { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string EncryptedData { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<string> RequestParamsErrorList { get; set; }
    }
}
