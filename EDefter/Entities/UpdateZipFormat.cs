/*
 * Pairs a zip format id with the IsAllowed value to set.
 */
namespace EDefter.Entities
{
    public class UpdateZipFormat
    {
        public int ZipFormatId { get; set; }
        public int IsAllowed { get; set; }
    }
}
