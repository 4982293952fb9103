/*
 * Row shape for the file list that GetEdefterList returns, merging client files with host-ready
 * entries; the transfer date may be null and BranchNo can only be set within this assembly.
 */
using System;

namespace EDefter.Entities
{
    public class EdefterObj
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string TaxPayerTitle { get; set; } //Mükellef Adı
        public string TaxPayerTaxNo { get; set; }
        public string FileStepDescription { get; set; }
        public DateTime? FileTransferDate { get; set; }   //Dosya Gönderilme Tarihi

        public string Donem { get; set; }
        public string FileType { get; set; }
        public string Status { get; set; }  //Dosya durumu
        public string BranchNo { get; internal set; }
    }
}
