/*
 * EDEFTER_TYPE names the document kinds with fixed values 0 to 3, and Dokuman carries a document's
 * header details as plain strings beside one of those kinds.
 */
namespace Edefter.Core.FileOperation
{
    public enum EDEFTER_TYPE
    {
        Yemviye = 0,
        Rapor = 1,
        Kebir = 2,
        Other = 3
    }

    public class Dokuman
    {
        /// <summary>
        /// The explicit values mean an unset property reads as Yemviye (0), not Other.
        /// </summary>
        public EDEFTER_TYPE EdefterType { get; set; }
        public string Olusturan { get; set; }
        public string Donemi { get; set; }
        public string TekilNo { get; set; }
        public string OlusturmaTarihi { get; set; }
        public string KaynakUygulama { get; set; }

        public string Aciklama { get; set; }

    }
}
