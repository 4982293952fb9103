/*
 * Device table row describing this machine's hardware, operating system, network addresses and
 * installed versions, keyed by the string DeviceId. UserLogin sends it to the host for
 * registration, and GetEdefterList identifies the client to the host by its MacAdress.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace EDefter.Model
{
    [Table("Device")]
    public class Device
    {
        public string DeviceId { get; set; }
        public string BaseBoard { get; set; }
        public string BIOSSerialNumber { get; set; }
        public string DiskDriveManufacturer { get; set; }
        public string DiskDriveSerialNumber { get; set; }
        public string OperatingSystemVersion { get; set; }
        public string MacAdress { get; set; }
        public string LocalIpAddress { get; set; }
        public string PublicIpAddress { get; set; }
        public string EdefterVersion { get; set; }
        public string EdefterUpdaterVersion { get; set; }
        public string ProcessorId { get; set; }
        public DateTime? InsertionDate { get; set; }
        public int StatusId { get; set; }
    }
}
