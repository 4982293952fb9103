/*
 * Response for running a process; adds no members to the base.
 */
using RalraTec.BaseEntities;

namespace EDefter.Response
{
    public class ResponseRunProcess : ResponseBase
    {

    }
}
