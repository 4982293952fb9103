/*
 * Carries a user name and password for a user info request.
 */
namespace EDefter.Request
{
    public class RequestGetUserInfo
    {
        public string UserName { get; set; }
        public string UserPassword { get; set; }
    }
}
