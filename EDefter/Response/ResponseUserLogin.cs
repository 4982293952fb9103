/*
 * Extends the base response with the user and an integer first-login indicator.
 */
using EDefter.Model;
using RalraTec.BaseEntities;

namespace EDefter.Response
{
    public class ResponseUserLogin : ResponseBase
    {

        public User User { get; set; }
        public int IsUserFirstLogin { get; set; }
    }
}
