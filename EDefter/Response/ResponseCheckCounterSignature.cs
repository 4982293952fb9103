/*
 * Response for a counter signature check, adding no members to the base.
 */
using RalraTec.BaseEntities;

namespace EDefter.Response
{
    public class ResponseCheckCounterSignature : ResponseBase
    {

    }
}
