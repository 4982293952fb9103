/*
 * Gathers what is read from one e-defter into one object: taxpayer, accountant and document
 * details, two signature strings, and an error text.
 */
namespace Edefter.Core.FileOperation.Model
{
    public class EDefterModel
    {
        public Mukellef MukellefBilgileri { get; set; }
        public Muhasebeci MuhasebeciBilgileri { get; set; }
        public Dokuman DokumanBilgileri { get; set; }
        public string CounterSignature { get; set; }
        public string EdefterSignature { get; set; }
        public string Error { get; set; }

    }
}
