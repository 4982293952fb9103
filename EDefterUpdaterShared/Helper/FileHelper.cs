/*
 * Provides the file steps of an update: download a package with WebClient, check its SHA-256
 * against an expected hex string, zip a directory as a backup, clear a directory (optionally
 * keeping top-level .db files) and unpack an archive into it. Extraction refuses any entry that
 * resolves outside the target. It also reads a text file and sets a boolean field to true in a
 * JSON file. The methods are independent, so callers choose their order, and each signals failure
 * by throwing.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;
using RalraTec;
using Newtonsoft.Json.Linq;
using SharpCompress.Archives.Zip;
using SharpCompress.Common;
using SharpCompress.Archives;
using System.Security.Cryptography;
using SharpCompress.Readers;

namespace EdefterUpdaterShared.Helper
{
    public static class FileHelper
    {
        public static string ReadFile(string appInfoPath)
        {
            return File.ReadAllText(appInfoPath);
        }

        /// <summary>
        /// Downloads Package With WebClient
        /// </summary>
        public static void DownloadPacketFromUrl(string url, string destinationPath)
        {
            try
            {
                pLogger.DEBUG("Package Downloaded Started");

                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, destinationPath);
                }
            }
            catch (WebException ex)
            {
                throw ex;
            }

            pLogger.DEBUG("Package Downloaded successfully");
        }

        public static void ExtractPackage(FileInfo source, FileInfo destination)
        {
            // A trailing separator is added so the prefix check below cannot be fooled by a
            // sibling folder. Without it, root "C:\dest" would also match "C:\destination2\x".
            string destinationRoot = Path.GetFullPath(destination.FullName);
            if (!destinationRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                destinationRoot += Path.DirectorySeparatorChar;
            }

            using (Stream stream = File.OpenRead(source.FullName))
            {
                // The archive format is detected from the stream contents, not from the file
                // extension.
                IReader reader = ReaderFactory.Open(stream);
                while (reader.MoveToNextEntry())
                {
                    // Directory entries are skipped; their folders are created when files inside
                    // them are written with ExtractFullPath.
                    if (!reader.Entry.IsDirectory)
                    {
                        // GetFullPath resolves "..", so an entry key such as "../x.dll" lands
                        // outside the root and fails the prefix check. The exception stops
                        // extraction, and entries already written stay on disk.
                        string entryPath = Path.GetFullPath(Path.Combine(destinationRoot, reader.Entry.Key));
                        if (!entryPath.StartsWith(destinationRoot, StringComparison.Ordinal))
                        {
                            throw new Exception($"Package entry {reader.Entry.Key} is outside of the destination directory!");
                        }

                        // Entries keep their relative folders, and existing files with the same
                        // name are replaced.
                        reader.WriteEntryToDirectory(destination.FullName, new ExtractionOptions()
                        {
                            ExtractFullPath = true,
                            Overwrite = true
                        });
                    }
                }
            }

            pLogger.DEBUG("Package extracted successfully");
        }

        /// <summary>
        /// Updates JSON file by the given field from appInfo.txt
        /// </summary>
        public static void UpdateTxtFile(string appInfoPath, string field)
        {
            // Parse throws if the file is not a JSON object.
            var json = JObject.Parse(File.ReadAllText(appInfoPath));

            // The field is added if missing or replaced if present; this method can only set a
            // value to true.
            json[field] = true;

            // JObject.ToString writes indented JSON, so the whole file is rewritten in that
            // format.
            File.WriteAllText(appInfoPath, json.ToString());
        }

        /// <summary>
        /// DELETES ALL FILES IN THE DIRECTORY
        /// </summary>
        public static void DeleteAllFiles(string dirPath)
        {
            var directory = new DirectoryInfo(dirPath);

            // Top-level files go first, then each subdirectory recursively. The directory itself
            // is kept.
            foreach (var file in directory.EnumerateFiles())
            {
                file.Delete();
            }

            foreach (var directoryInfo in directory.EnumerateDirectories())
            {
                directoryInfo.Delete(true);
            }

            pLogger.DEBUG($"All Files in {dirPath}  deleted successfully");
        }

        /// <summary>
        /// DELETES ALL FILES EXCEPT DB FILE 
        /// </summary>
        public static void DeleteAllFilesExceptDb(string dirPath)
        {
            var directory = new DirectoryInfo(dirPath);

            foreach (var file in directory.EnumerateFiles())
            {
                // EndsWith here is case-sensitive, so a file named "data.DB" is deleted. Only
                // top-level files are spared: .db files inside subdirectories go with the
                // recursive delete below.
                if (!file.Name.EndsWith(".db"))
                {
                    file.Delete();
                }
            }

            foreach (var directoryInfo in directory.EnumerateDirectories())
            {
               
                directoryInfo.Delete(true);
            }

            pLogger.DEBUG($"All Files of {dirPath} deleted successfully");
        }

        /// <summary>
        /// TAKES BACKUP OF RELEVANT DIRECTORY 
        /// </summary>
        public static void TakeBackup(string source, string target)
        {
            // The backup is a Deflate zip whatever extension the target has.
            using (var archive = ZipArchive.Create())
            {
                archive.AddAllFromDirectory(source);
                archive.SaveTo(target, new SharpCompress.Writers.WriterOptions(CompressionType.Deflate));
            }
            
            pLogger.DEBUG("BackUp taken successfully");
        }

        /// <summary>
        /// GETS PACKAGE AND DECIDE VALIDATION 
        /// </summary>
        public static void ValidatePackage(string filePath, string expectedHash)
        {
            // CalculateFileHash returns uppercase hex, and case is ignored, so a lowercase
            // expected hash also passes. A null expectedHash never matches and throws.
            if (!CalculateFileHash(filePath).Equals(expectedHash, StringComparison.CurrentCultureIgnoreCase))
            {
                throw new Exception("Package HASH is not valid!");
            }
        }
        public static string CalculateFileHash(string filePath)
        {
            try
            {
                // FileMode.Open throws if the file does not exist; the catch below turns that into
                // a plain Exception.
                using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // Reads through a 32 KB buffer.
                    using (var bufferedStream = new BufferedStream(fileStream, 1024 * 32))
                    {
                        var sha = new SHA256Managed();
                        byte[] checksum = sha.ComputeHash(bufferedStream);

                        return BytesToString(checksum);
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message is kept, so callers see a plain Exception instead of, e.g.,
                // FileNotFoundException, and lose the original stack trace.
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// CONVERTS FROM BYTE TO STRING
        /// </summary>
        public static string BytesToString(this byte[] bytes)
        {
            string result = "";
            // Each byte becomes two lowercase hex digits, e.g. 0x0A gives "0a". A 32-byte SHA-256
            // digest gives 64 characters, and an empty array gives "".
            foreach (byte b in bytes) result += b.ToString("x2");

            // Uppercased, so 0x0A ends up as "0A".
            return result.ToUpper();
        }
    }
}
