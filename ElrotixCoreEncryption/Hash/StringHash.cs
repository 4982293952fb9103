using Elrotix.Core.Encryption;

namespace Elrotix.Core.Hash
{
    public class StringHash
    {
        private string input;

        public StringHash(string input)
        {
            this.input = input;
        }

        /// <summary>
        /// SHA-256 of the UTF-8 text as upper-case hex.
        /// </summary>
        public string SHA256()
        {
            return input.SHA256_UTF8();
        }
    }
}
