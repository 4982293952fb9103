/*
 * Response for a password change; adds nothing to the shared base.
 */
using RalraTec.BaseEntities;

namespace EDefter.Response
{
    public class ResponseChangeUserPass : ResponseBase
    {
    }
}
