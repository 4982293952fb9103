/*
 * Host reply read by UpdateApp. Versions compare as decimals, so 1.10 is less than 1.9. The two
 * hours are inclusive bounds on the local hour.
 */
using RalraTec.BaseEntities;

namespace EDefterUpdater.Response
{
    public class ResponseGetAppInfo : ResponseBase
    {
        public decimal EdefterVersion { get; set; }
        public decimal EdefterUpdaterVersion { get; set; }
        public decimal EdefterAppVersion { get; set; }
        public string EdefterUrl { get; set; }
        public string EdefterAppUrl { get; set; }
        public string EdefterUpdaterUrl { get; set; }
        public string EdefterHash { get; set; }
        public string EdefterUpdaterHash { get; set; }
        public int UpdateStartHour { get; set; }
        public int UpdateEndHour { get; set; }
    }
}
