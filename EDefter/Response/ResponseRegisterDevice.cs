/*
 * Response for a device registration; adds no members to the base.
 */
using RalraTec.BaseEntities;

namespace EDefter.Response
{
    public class ResponseRegisterDevice : ResponseBase
    {
    }
}
