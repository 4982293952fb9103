/*
 * Muhasebeci adds a contract number to the shared TemelBilgi contact fields.
 */
namespace Edefter.Core.FileOperation
{
    public class Muhasebeci:TemelBilgi
    {
        public string SozlesmeNo { get; set; }
    }
}
