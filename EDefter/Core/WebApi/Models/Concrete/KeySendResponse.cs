/*
 * Carries an integer error code and a text error description, both settable.
 */
namespace Edefter.Core.WebApi.Models.Concrete
{
    public class KeySendResponse
    {
        public int ErrorCode { get; set; }

        public string ErrorDescription { get; set; }
    }
}
