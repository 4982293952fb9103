/*
 * Response type that adds no members to ResponseBase's error fields.
 */
using RalraTec.BaseEntities;

namespace EDefter.Model
{
    public class SendInvalidFileResponse:ResponseBase
    {
    }
}
