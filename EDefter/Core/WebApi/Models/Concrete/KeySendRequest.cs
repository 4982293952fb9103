/*
 * Pairs a session identifier string with an encrypted text payload.
 */
namespace Edefter.Core.WebApi.Models.Concrete
{
    public class KeySendRequest
    {
        public string SessionId { get; set; }
        public string EncryptedText { get; set; }
    }
}
