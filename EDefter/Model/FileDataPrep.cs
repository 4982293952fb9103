/*
 * FileDataPrep table row holding taxpayer, accountant, document and period details for one file,
 * linked to its FileProcess row. FileId matches the FileProcess key name, so by convention it acts
 * as the foreign key for that navigation. The properties with internal setters can only be
 * assigned from within this assembly.
 */
using Edefter.Core.FileOperation;
using System.ComponentModel.DataAnnotations.Schema;

namespace EDefter.Model
{
    [Table("FileDataPrep")]
    public class FileDataPrep
    {
        public int FileDataPrepId { get; set; }

        public string TaxPayerTitle { get; set; }
        public string TaxPayerTaxNo { get; set; }
        public string AccountantTitle { get; set; }
        public string DocumentId { get; set; }
        public string CounterSignature { get; set; }
        public virtual FileProcess FileProcess { get; set; }
        public int FileId { get; set; }
        public EDEFTER_TYPE DokumanTipi { get; internal set; }
        public string Donem { get; internal set; }
        public string TekilNo { get; internal set; }
        public string OlusturmaTarihi { get; internal set; }
        public string SourceApplication { get; internal set; }
    }
}
