/*
 * Holds, for each component, a download URL, a version, an updated flag and, for two of them, an
 * expected hash. Versions are decimals except the form app's, which is a string. The hashes can be
 * checked against FileHelper.CalculateFileHash output, which is uppercase hex.
 */
namespace EDefterUpdaterShared.DTO
{
    public class AppInfoDTO
    {
        public string EdefterUrl { get; set; }
        public string EdefterAppUrl { get; set; }
        public string EdefterUpdaterUrl { get; set; }

        public decimal EdefterVersion { get; set; }
        public decimal EdefterAppVersion { get; set; }
        public decimal EdefterUpdaterVersion { get; set; }

        public bool IsEdefterUpdated { get; set; }
        public bool IsEdefterUpdaterUpdated { get; set; }
        public bool IsEdefterAppUpdated { get; set; }

        public string EdefterFormAppUrl { get; set; }
        public string EdefterFormAppVersion { get; set; }
        public bool IsEdefterFormUpdated { get; set; }

        public string EdefterHash { get; set; }
        public string EdefterUpdaterHash { get; set; }
    }
}
