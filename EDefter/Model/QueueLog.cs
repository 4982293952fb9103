/*
 * QueueLog row for a queued file path with schema-validation flags and a try count; StatusId and
 * FileStatusId default to 1, and the latter equals FILE_STATUS.QUEUED.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace EDefter.Model
{
    [Table("QueueLog")]
    public class QueueLog
    {
        public long QueueLogId { get; set; }
        public string FilePath { get; set; }
        public string QueueStep { get; set; }
        public int IsSchValidationDone { get; set; }
        public int IsSchValid { get; set; }
        public int SchTryCount { get; set; }
        public int? StatusId { get; set; } = 1;
        public int? FileStatusId { get; set; } = 1;
        public int IsMerkezInformed { get; set; }
        public DateTime? InsertionDate { get; set; }
        public DateTime? ModificationDate { get; set; }
    }
}
