/*
 * FileStep table row pairing a numeric step id with its description text.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace EDefter.Model
{
    [Table("FileStep")]
    public class FileStep
    {
        public int FileStepId { get; set; }
        public string FileStepDescription { get; set; }
    }
}
