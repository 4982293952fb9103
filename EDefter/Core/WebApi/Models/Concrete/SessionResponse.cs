/*
 * Extends the shared response base with a session id, a session certificate, S3 details and an
 * already-sent flag.
 */
using EDefter.Model;
using RalraTec.BaseEntities;

namespace Edefter.Core.WebApi.Models.Concrete
{
    public class SessionResponse : ResponseBase
    {
        public string SessionId { get; set; }
        public string SessionCert { get; set; }
        public S3Info S3Info { get; set; }
        public bool IsSentBefore { get; set; }
    }
}
