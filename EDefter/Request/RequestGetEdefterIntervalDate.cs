/*
 * Carries a user name and password for a date interval request.
 */
namespace EDefter.Request
{
    public class RequestGetEdefterIntervalDate
    {
        public string UserName { get; set; }
        public string UserPassword { get; set; }
    }
}
