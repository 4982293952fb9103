/*
 * Response for a user check, adding no members to the base type.
 */
using RalraTec.BaseEntities;

namespace EDefter.Response
{
    public class ResponseCheckUser : ResponseBase
    {

    }
}
