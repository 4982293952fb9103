/*
 * Response to an update notification; adds nothing to ResponseBase.
 */
using RalraTec.BaseEntities;

namespace EDefterUpdater.Response
{
    public class ResponseAddUpdateNotification : ResponseBase
    {
    }
}
