/*
 * FileProcess table row tracking one file through the sending pipeline, with its step id, status
 * ids, the Merkez-informed flag, per-stage retry counters, timestamps, transfer date and delay
 * days. [Key] is needed because FileId follows neither the Id nor the FileProcessId naming that
 * would make it the key by convention.
 */
using Edefter.Core.FileOperation;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EDefter.Model
{
    [Table("FileProcess")]
    public class FileProcess
    {
        [Key]
        public int FileId { get; set; }
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public int FileStepId { get; set; }
        public int IsMerkezInformed { get; set; }
        public int TryLockedCount { get; set; }
        public int TryCompressCount { get; set; }
        public int TryEncryptCount { get; set; }
        public int TryTransferCount { get; set; }
        public int TryCRCCount { get; set; }
        public DateTime? CreationDate { get; set; }
        public DateTime? ModificationDate { get; set; }
        public int? FileStatusId { get; set; }
        public int? StatusId { get; set; }
        public DateTime? InsertionDate { get; set; }
        public DateTime? TransferDate { get; set; }
        public int DelayedDays { get; set; }
        public string GroupId { get; set; }
        public int PartNumber { get; set; }
    }
}
