/*
 * Describes the requesting client with its MAC, public and local IP addresses, device and file
 * identifiers, taxpayer number and title, and two version strings.
 */
namespace Edefter.Core.WebApi.Models.Concrete
{
    public class SessionRequest
    {
        public string MacAddress { get; set; }
        public string FileName { get; set; }
        public string TaxPayerTaxNo { get; set; }
        public string TaxPayerTitle { get; set; }
        public string DeviceId { get; set; }
        public string FileUniqueId { get; set; }
        public string PublicIpAddress { get; set; }
        public string LocalIpAddress { get; set; }
        public string EdefterVersion { get; set; }
        public string EdefterUpdaterVersion { get; set; }
        /// <summary>
        /// Starts as true, so a request that never sets it stays allowed.
        /// </summary>
        public bool IsAllowed { get; set; } = true;
    }
}
