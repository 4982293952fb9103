/*
 * Header values for a file: taxpayer, period, hashes, session and creation data, all held as
 * strings. Unlike the neighbouring models it carries no Table attribute.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace EDefter.Model
{
    public class HeaderXML
    {
        public int FileDataPrepId { get; set; }

        public string TaxPayerTitle { get; set; }
        public string TaxPayerTaxNo { get; set; }
        public string AccountantTitle { get; set; }
        public string DocumentId { get; set; }

        public string Donem { get; set; }

        public string HashClear { get; set; }
        public string HashEncrypted { get; set; }
        public string CreationDate { get; set; }
        public string SourceApplication { get; set; }
        public string SessionId { get; set; }
        public string HeaderHash { get; set; }


    }
}
