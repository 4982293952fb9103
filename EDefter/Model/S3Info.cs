/*
 * S3Info row with access credentials and an endpoint for an S3-style store, plus a status and a
 * string insertion date.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace EDefter.Model
{
    [Table("S3Info")]
    public class S3Info
    {
        public long S3InfoId { get; set; }
        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
        public string EndPoint { get; set; }
        public int StatusId { get; set; }
        public string InsertionDate { get; set; }
        
    }
}
