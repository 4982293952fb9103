/*
 * ConfigSettings table row holding retry limits, thread intervals in minutes, the last list
 * request time and version numbers. The lock, compress, encrypt, transfer and CRC limits are each
 * named after a Try…Count counter on FileProcess. The schema-validation limit lines up by name
 * with QueueLog's SchTryCount.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace EDefter.Model
{
    [Table("ConfigSettings")]
    public class ConfigSettings
    {
        public int ConfigSettingsId { get; set; }
        public int MaxTryLockedCount { get; set; }
        public DateTime? LastEdefterRequestDate { get; set; }
        public int MaxTryCompressCount { get; set; }
        public int MaxTryEncryptCount { get; set; }
        public int MaxTryTransferCount { get; set; }
        public int MaxTrySchValidationCount { get; set; }
        public int MaxTryCRCCount { get; set; }
        public int QueueThreadIntervalMinutes { get; set; }
        public int TransferFileThreadIntervalMinutes { get; set; }
        public decimal EdefterVersion { get; set; }
        public decimal EdefterUpdaterVersion { get; set; }
        public int? StatusId { get; set; }
        public DateTime? InsertionDate { get; set; }
        public int InvalidFileTransferIntervalMinutes { get; set; }
    }
}
