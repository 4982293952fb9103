/*
 * Plain data holder for one email request. It holds sender, recipients, subject, body, template
 * name and API and client credentials, all as unvalidated strings.
 */
namespace RalraTec.Entities
{
    using RalraTec.Entities.FCM;
    using System;

    public class EmailObject
    {
        public String SenderEmail { get; set; }
        public String SenderName { get; set; }
        public String To { get; set; }
        public String Cc { get; set; }
        public String Topic { get; set; }
        public String Body { get; set; }
        public String UniqueId { get; set; }
        public String TemplateName { get; set; }
        public String ApiKey { get; set; }
        public String ApiPass { get; set; }
        public String ClientName { get; set; }
        public String ClientPass { get; set; }
        /// <summary>
        /// Kept as a string; no date parsing or format check happens in this class.
        /// </summary>
        public String ActivationDate { get; set; }
    }
}
