using System.Security.Cryptography;

namespace EDefter.Operations
{
    public class KeyManagement
    {

        public static byte[] RSADecryptData(byte[] dataToDecrypt, RSAParameters key)
        {
            using (var RSA = new RSACryptoServiceProvider(2048))
            {
                // The 2048 passed to the constructor is replaced by whatever key ImportParameters
                // loads, so the key size follows the caller's parameters. Not persisting keeps the
                // imported key out of the machine key store when the provider is disposed.
                RSA.PersistKeyInCsp = false;
                RSA.ImportParameters(key);

                // Decryption needs the private part of the key and the same PKCS#1 v1.5 padding
                // used by RSAEncryptData.
                return RSA.Decrypt(dataToDecrypt, RSAEncryptionPadding.Pkcs1);
            }
        }

        public static byte[] RSAEncryptData(byte[] dataToEncrypt, RSAParameters key)
        {
            using (var RSA = new RSACryptoServiceProvider(2048))
            {
                RSA.PersistKeyInCsp = false;
                // Import the RSA Key information. This only needs
                // to include the public key information.
                RSA.ImportParameters(key);


                // PKCS#1 v1.5 padding limits the input to the key size in bytes minus 11, so 245
                // bytes for a 2048-bit key; anything longer throws.
                return RSA.Encrypt(dataToEncrypt, RSAEncryptionPadding.Pkcs1);
            }
        }

        public static byte[] RSASignData(byte[] dataToSign, RSAParameters key)
        {
            using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider(2048))
            {
                RSA.PersistKeyInCsp = false;
                RSA.ImportParameters(key);

                // The signature is SHA-256 with PKCS#1 padding and needs the private key.
                return RSA.SignData(dataToSign, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }

        }

        public static bool RSAVerifyData(byte[] dataToVerify, byte[] signature, RSAParameters key)
        {
            using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider(2048))
            {
                RSA.PersistKeyInCsp = false;
                // Import the RSA Key information. This only needs
                // to include the public key information.
                RSA.ImportParameters(key);

                // This must use the same SHA-256 and PKCS#1 choice as RSASignData or every signature
                // will fail to verify.
                return RSA.VerifyData(dataToVerify, signature, HashAlgorithmName.SHA256,RSASignaturePadding.Pkcs1);
            }

        }

    }
}
