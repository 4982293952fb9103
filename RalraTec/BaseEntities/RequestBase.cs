/*
 * Request base type carrying language, app version and device identity fields.
 */
namespace RalraTec.BaseEntities
{
    public class RequestBase
    {
        public string LanguageId { get; set; }
        public string ApkVersion { get; set; }
        public string DeviceId { get; set; }
        public string DeviceType { get; set; }
    }
}
