/*
 * Wraps the Device to register; IsAllowed defaults to true unless set.
 */
using EDefter.Model;

namespace EDefter.Request
{
    public class RequestRegisterDevice 
    {
        public Device Device { get; set; }
        public bool IsAllowed { get; set; } = true;
    }
}
