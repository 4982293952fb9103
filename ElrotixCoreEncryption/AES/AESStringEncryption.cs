/*
 * Wraps string AES work done by RalraTec.pConvertor: Encrypt and Decrypt each pass hexaText and
 * key to it and store the string result in the public cryptedText or decryptedText field, which
 * callers read after the call.
 */
using System.Security.Cryptography;

namespace Elrotix.Core.Encryption.AES
{
    public class AESStringEncryption : AES
    {
        private string hexaText;
        public string cryptedText;
        public string decryptedText;
        private string key;
        private string iv;
        private PaddingMode paddingMode;
        private CipherMode cipherMode;

        public AESStringEncryption(string hexaText, string key, string iv, PaddingMode paddingMode = PaddingMode.None, CipherMode cipherMode = CipherMode.CBC)
        {
            this.hexaText = hexaText;
            this.key = key;
            this.iv = iv;
            this.paddingMode = paddingMode;
            this.cipherMode = cipherMode;
        }

        /// <summary>
        /// Returns true whenever the call does not throw.
        /// </summary>
        public override bool Encrypt()
        {
            this.cryptedText = RalraTec.pConvertor.aesEncrypt(hexaText, key);
            return true;
        }

        public override bool Decrypt()
        {
            this.decryptedText = RalraTec.pConvertor.aesDecrypt(hexaText, key);
            return true;
        }
    }
}
