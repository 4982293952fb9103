/*
 * Holds S3 connection details (access key, secret key, endpoint) with a status id and an insertion
 * timestamp.
 */
using System;

namespace EDefterUpdaterShared.DTO
{

    public class S3Info
    {
        public long S3InfoId { get; set; }
        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
        public string EndPoint { get; set; }
        public int StatusId { get; set; }
        public DateTime InsertionDate { get; set; }
    }
}
