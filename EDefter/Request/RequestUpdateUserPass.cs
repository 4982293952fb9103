/*
 * Carries a user name with the current and the new password.
 */
namespace EDefter.Request
{
    public class RequestUpdateUserPass
    {
        public string UserName { get; set; }
        public string UserPassword { get; set; }
        public string NewUserPassword { get; set; }
    }
}
