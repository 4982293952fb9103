/*
 * Carries a VKN value and a password for a user login.
 */
namespace EDefter.Request
{
    public class RequestUserLogin
    {
        public string VKN { get; set; }
        public string UserPassword { get; set; }
    }
}
