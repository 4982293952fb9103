/*
 * ZipFormat row naming an archive format with an IsAllowed flag; it defaults to status 1 and a
 * yyyyMMddHHmmss text timestamp.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace EDefter.Model
{
    [Table("ZipFormat")]
    public class ZipFormat
    {
        public int ZipFormatId { get; set; }
        public string ZipFormatName { get; set; }
        public int IsAllowed { get; set; }
        public int? StatusId { get; set; } = 1;
        public string InsertionDate { get; set; } = DateTime.Now.ToString("yyyyMMddHHmmss");
    }
}
