/*
 * Response for updating paths; adds no members to the base type.
 */
using RalraTec.BaseEntities;

namespace EDefter.Response
{
    public class ResponseUpdateEdefterPath : ResponseBase
    {
    }
}
