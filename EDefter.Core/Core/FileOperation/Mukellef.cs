/*
 * Mukellef adds a tax number to the shared TemelBilgi contact fields.
 */
namespace Edefter.Core.FileOperation
{
    public class Mukellef:TemelBilgi
    {
        public string VergiNo { get; set; }
    }
}
