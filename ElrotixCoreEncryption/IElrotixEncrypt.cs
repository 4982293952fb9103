/*
 * Common contract for the AES and RSA types, where each call reports success as a bool.
 */
namespace Elrotix.Core.Encryption
{
    public interface IElrotixEncrypt
    {
        bool Encrypt();

        bool Decrypt();
    }
}
