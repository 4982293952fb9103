/*
 * Response type for the update notification; adds nothing to ResponseBase.
 */
using RalraTec.BaseEntities;

namespace EDefterUpdaterUpdater.Response
{
    public class ResponseAddUpdateNotification : ResponseBase
    {
    }
}
