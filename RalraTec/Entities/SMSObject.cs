/*
 * Plain data holder for one SMS request. It holds the phone number and message text plus API and
 * client credentials, all as unvalidated strings.
 */
namespace RalraTec.Entities
{
    using System;

    public class SMSObject
    {
        public String apiKey { get; set; }
        public String apiPass { get; set; }
        public String telephone { get; set; }
        public String smsText { get; set; }
        public String uniqueId { get; set; }
        public String clientName { get; set; }
        public String clientPass { get; set; }
        public String activationDate { get; set; }
    }
}
