/*
 * Returns a result code with a count of delayed days, without the base.
 */
using EDefter.Enums;

namespace EDefter.Response
{
    public class ResponseCheckEdefterEligibity
    {
        public ResultCode ResultCode { get; set; }
        public int DelayedDays { get; set; }
    }
}
