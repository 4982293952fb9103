/*
 * Response for a user info request; adds no members to the base.
 */
using RalraTec.BaseEntities;

namespace EDefter.Response
{
    public class ResponseGetUserInfo : ResponseBase
    {
    }
}
