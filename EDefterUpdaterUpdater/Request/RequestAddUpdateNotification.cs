/*
 * Request body sent by AddUpdateNotification; MacAddress is filled with the motherboard id.
 */
namespace EDefterUpdaterUpdater.Request
{
    public class RequestAddUpdateNotification
    {
        public string MacAddress { get; set; }
        public string Application { get; set; }
        public int UpdateStatusId { get; set; }
        public string AppVersion { get; set; }
    }
}
