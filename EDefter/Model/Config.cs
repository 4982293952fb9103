/*
 * Config table row for one path; a new instance defaults to ConfigSettingsId 1, StatusId 1 and its
 * construction time as InsertionDate, while LastCheckDate stays null.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace EDefter.Model
{
    [Table("Config")]
    public class Config
    {
        public int ConfigId { get; set; }
        public string Path { get; set; }
        public int ConfigSettingsId { get; set; } = 1;
        public string Description { get; set; }
        public int? StatusId { get; set; } = 1;
        public DateTime? InsertionDate { get; set; } = DateTime.Now;
        public DateTime? LastCheckDate { get; set; }
    }
}
