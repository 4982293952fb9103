/*
 * Holds one session record. It has a numeric id and a record timestamp, user name and password, a
 * file name and tax value, file and session GUIDs, a session key, and an error code with its
 * message.
 */
using System;

namespace Edefter.Core.WebApi.Models.Concrete
{
    public class SessionModel
    {
        public long Id { get; set; }
        public DateTime RecordDate { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string FileName { get; set; }
        public string Tax { get; set; }
        public Guid FileUniqueId { get; set; }
        public Guid SessionId { get; set; }
        public string SessionKey { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
