/*
 * Encrypts and decrypts strings through pConvertor's AES helpers, handing both directions the same
 * static EncKey, so text encrypted here decrypts here.
 */
namespace RalraTec
{
    public class DBEncryption
    {
        static string EncKey = "<DB_ENCRYPTION_KEY>";

        public static string DecryptData(string encData)
        {
            return pConvertor.aesDecrypt(encData, EncKey);
        }

        public static string EncryptData(string clearData)
        {
            return pConvertor.aesEncrypt(clearData, EncKey);
        }
    }
}
