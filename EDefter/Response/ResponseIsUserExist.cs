/*
 * Extends the base response with a flag telling whether a user exists.
 */
using RalraTec.BaseEntities;

namespace EDefter.Response
{
    public class ResponseIsUserExist : ResponseBase
    {
        public bool IsUserExist { get; set; }
    }
}
