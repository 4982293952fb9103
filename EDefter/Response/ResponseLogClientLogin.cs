/*
 * Response for logging a client login; adds no members to the base.
 */
using RalraTec.BaseEntities;

namespace EDefter.Response
{
    public class ResponseLogClientLogin : ResponseBase
    {

    }
}
