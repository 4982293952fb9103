/*
 * ReadyHostEdefter row describing a file entry that the host returns in HostEdefterListServerResp.
 * InsertionDate, Donem, FileType and Status are kept as strings, and the explicit Key names the
 * column the ReadyHostEdefterId convention would pick anyway.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EDefter.Model
{
    [Table("ReadyHostEdefter")]
    public class ReadyHostEdefter
    {
        [Key]
        public int ReadyHostEdefterId { get; set; }
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string TaxPayerTitle { get; set; } //Mükellef Adı
        public string DocumentId { get; set; }
        public string TaxPayerTaxNo { get; set; }
        public string InsertionDate { get; set; }
        public string AccountantTitle { get; set; }
        public string Donem { get; set; }
        public string FileType { get; set; }
        public string Status { get; set; }

    }
}
