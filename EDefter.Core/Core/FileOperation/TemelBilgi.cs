/*
 * TemelBilgi is an abstract base holding the contact fields that Mukellef and Muhasebeci share:
 * title, phone, fax and e-mail.
 */
namespace Edefter.Core.FileOperation
{
    public abstract class TemelBilgi
    {
        public string Unvan { get; set; }
        public string Telefon { get; set; }
        public string Fax { get; set; }
        public string EPosta { get; set; }

    }
}
