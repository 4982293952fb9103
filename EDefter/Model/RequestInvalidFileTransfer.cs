/*
 * Payload naming a file together with a step id, the step description and an insertion time.
 */
using System;

namespace EDefter.Model
{
    public class RequestInvalidFileTransfer
    {
        public string FileName { get; set; }
        public int FileStepId { get; set; }
        public string FileStepDescription { get; set; }
        public DateTime? InsertionDate { get; set; }
    }
}
