/*
 * Encrypts or decrypts a whole file with AES using the hex key and IV given at construction. The
 * source file is read fully into memory, and the result is written to the destination file, which
 * is created or overwritten. Before encrypting, Encrypt pads the plaintext with space bytes to a
 * multiple of 16. Decrypt writes out whatever the decryptor yields, including those space bytes.
 * Both methods return true once the destination is written and let I/O or cipher exceptions
 * propagate.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Elrotix.Core.Encryption.AES
{
    public class AESFileEncryption : AES
    {
        private FileInfo sourceFileInfo;
        private FileInfo destFileInfo;
        private string key;
        private string iv;
        private PaddingMode paddingMode;
        private CipherMode cipherMode;

        /// <summary>
        /// key and iv are hex strings that HexToBytes decodes when a method runs; the default
        /// PaddingMode.None relies on Encrypt's own space padding to keep the data a whole number
        /// of blocks.
        /// </summary>
        public AESFileEncryption(FileInfo sourceFileInfo, FileInfo destFileInfo, string key, string iv, PaddingMode paddingMode = PaddingMode.None, CipherMode cipherMode = CipherMode.CBC)
        {
            this.sourceFileInfo = sourceFileInfo;
            this.destFileInfo = destFileInfo;
            this.key = key;
            this.iv = iv;
            this.paddingMode = paddingMode;
            this.cipherMode = cipherMode;
        }

        public override bool Encrypt()
        {
            byte[] sourceBytes = File.ReadAllBytes(sourceFileInfo.FullName);
            using RijndaelManaged aesEncryption = new RijndaelManaged();
            // Each hex character carries 4 bits, so a 64-character key gives KeySize 256 and a
            // 32-character key gives 128.
            aesEncryption.KeySize = key.Length * 4;
            aesEncryption.BlockSize = 128;
            aesEncryption.Padding = paddingMode;
            // HexToBytes returns null for odd-length or non-hex text, and assigning null to IV or
            // Key throws.
            aesEncryption.IV = iv.HexToBytes();
            aesEncryption.Key = key.HexToBytes();
            aesEncryption.Mode = cipherMode;

            // Rounds up to whole 16-byte blocks: a 20-byte file gives remainder 4 and blockCount
            // 2, so 32 bytes with the last 12 being spaces; an empty file gives 0 blocks.
            int remainder = sourceBytes.Length % 16;
            int blockCount = 0;
            if (remainder != 0)
            {
                blockCount = (sourceBytes.Length / 16) + 1;
            }
            else
            {
                blockCount = (sourceBytes.Length / 16);
            }

            byte[] sourceBytesNew = new byte[blockCount * 16];

            for (int i = 0; i < sourceBytesNew.Length; i++)
            {
                sourceBytesNew[i] = 32; //32 => 공백
            }

            Array.Copy(sourceBytes, sourceBytesNew, sourceBytes.Length); //sourceBytes를 sourceBytesNew 0번째부터 복사해준다.

            MemoryStream memoryStream = new MemoryStream();

            using CryptoStream cryptoStream = new CryptoStream(memoryStream, aesEncryption.CreateEncryptor(), CryptoStreamMode.Write);

            // Writes in chunks of at most 1 MiB; the chunk size only bounds each Write call.
            byte[] buffer = new byte[1048576];  //buffer size need not be equal to stream size

            int left = sourceBytesNew.Length, position = 0;
            while (left > 0)
            {
                int size = left > buffer.Length ? buffer.Length : left;
                cryptoStream.Write(sourceBytesNew, position, size);
                position += size;
                left -= size;
            }

            // Emits the final block; it must run before ToArray, or the output would lack that
            // block.
            cryptoStream.FlushFinalBlock();
            byte[] destBytes = memoryStream.ToArray();
            memoryStream.Close();

            using (FileStream fileStream = new FileStream(destFileInfo.FullName, FileMode.Create, FileAccess.Write))
            {
                fileStream.Write(destBytes, 0, destBytes.Length);
                return true;
            }
        }

        public override bool Decrypt()
        {
            byte[] sourceBytes = File.ReadAllBytes(sourceFileInfo.FullName);
            // Decrypted output is never longer than the ciphertext, so this buffer is large
            // enough; position records how many bytes were actually produced.
            byte[] destBytes = new byte[sourceBytes.Length];

            RijndaelManaged aesEncryption = new RijndaelManaged();
            aesEncryption.KeySize = key.Length * 4;
            aesEncryption.BlockSize = 128;
            aesEncryption.Key = key.HexToBytes();
            aesEncryption.IV = iv.HexToBytes();
            aesEncryption.Padding = paddingMode;
            aesEncryption.Mode = cipherMode;

            MemoryStream memoryStream = new MemoryStream(sourceBytes);
            CryptoStream cryptoStream = new CryptoStream(memoryStream, aesEncryption.CreateDecryptor(), CryptoStreamMode.Read);

            byte[] buffer = new byte[1048576];  //buffer size need not be equal to stream size

            int left = destBytes.Length, position = 0;
            while (left > 0)
            {
                int size = cryptoStream.Read(destBytes, position, left > buffer.Length ? buffer.Length : left);
                // Read returns 0 at the end of the stream, which ends the loop early when padding
                // removal left fewer bytes than the buffer holds.
                if (size == 0)
                    break;
                position += size;
                left -= size;
            }

            cryptoStream.Close();

            using (FileStream fileStream = new FileStream(destFileInfo.FullName, FileMode.Create, FileAccess.Write))
            {
                // Writes only the bytes produced, up to position.
                fileStream.Write(destBytes, 0, position);
                return true;
            }
        }
    }
}
