/*
 * Response for sending an invalid file; adds no members to the base.
 */
using RalraTec.BaseEntities;

namespace EDefter.Response
{
    public class ResponseSendInvalidFile : ResponseBase
    {
    }
}
