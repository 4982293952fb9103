/*
 * FileObj tracks one input file through handling: its paths and dates, group key, validity and
 * extraction flags, queue state, parsed EDefterModel and part number.
 */
using Edefter.Core.FileOperation.Model;
using System;
using System.IO;

namespace EDefter.Entities
{
    public class FileObj
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string GroupKey { get; set; }
        /// <summary>
        /// FileType is typed as Enum, so it accepts a value of any enum, such as
        /// EDEFTER_TYPE.Kebir, and callers must cast it back.
        /// </summary>
        public Enum FileType { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime ModificationDate { get; set; }
        public string ExtractedFilePath { get; set; }
        public bool IsFileValid { get; set; }
        public FileInfo FileInfo { get; set; }
        public bool IsFileQueued { get; set; }
        public bool IsZipExtensionValid { get; set; }
        public bool IsExtractionSuccess { get; set; }
        public EDefterModel EdefterInfo { get; set; }
        public long QueueLogId { get; set; }
        public int PartNumber { get; set; }
    }
}
