/*
 * Request body for GetAppInfo; IsAllowed is sent as true.
 */
namespace EDefterUpdater.Request
{
    public class RequestGetAppInfo
    {
        public bool IsAllowed { get; set; } = true;
    }
}
