/*
 * Response for sending a file; adds no members to the base type.
 */
using RalraTec.BaseEntities;

namespace EDefter.Response
{
    public class ResponseSendFile : ResponseBase
    {

    }
}
