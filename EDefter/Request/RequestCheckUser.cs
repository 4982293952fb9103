/*
 * Carries a user name, a password and a device id.
 */
namespace EDefter.Request
{
    public class RequestCheckUser
    {

        public string UserName { get; set; }
        public string UserPassword { get; set; }

        public string DeviceId { get; set; }
    }
}
