/*
 * A StringWriter that reports UTF-8 without a byte-order mark instead of UTF-16, so XML written
 * through it declares utf-8.
 */
using System.IO;
using System.Text;

namespace EDefter.Helper
{
    public class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding
        {
            get { return new UTF8Encoding(false); }
        }
    }
}
