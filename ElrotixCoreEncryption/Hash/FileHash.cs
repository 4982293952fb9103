/*
 * Wraps one file and gives the SHA-256 of its contents. Each call opens and reads the whole file
 * again, so the result reflects the file as it is at that moment.
 */
using Elrotix.Core.Encryption;
using System.IO;
using System.Security.Cryptography;

namespace Elrotix.Core.Hash
{
    public class FileHash
    {
        private FileInfo fileInfo;

        public FileHash(FileInfo fileInfo)
        {
            this.fileInfo = fileInfo;
        }

        /// <summary>
        /// SHA-256 of the file's bytes as upper-case hex.
        /// </summary>
        public string SHA256()
        {
            using (var stream = fileInfo.OpenRead())
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                return sha.ComputeHash(stream).BytesToString();
            }
        }
    }
}
