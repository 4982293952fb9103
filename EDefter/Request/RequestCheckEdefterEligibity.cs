/*
 * Holds six string fields passed as text without parsing, plus an IsAllowed flag that starts as
 * true unless cleared.
 */
namespace EDefter.Request
{
    public class RequestCheckEdefterEligibity
    {
        public string DokumanTipi { get; set; }
        public string Donemi { get; set; }
        public string TekilNo { get; set; }
        public string OlusturmaTarihi { get; set; }
        public string Vkn { get; set; }
        public string FileUniqueId { get; set; }
        public bool IsAllowed { get; set; } = true;
    }
}
