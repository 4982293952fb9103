/*
 * Wraps a single LoginInfo object describing a client login to record.
 */
using EDefter.Model;

namespace EDefter.Request
{
    public class RequestLogClientLogin
    {
        public LoginInfo LoginInfo { get; set; }
    }
}
