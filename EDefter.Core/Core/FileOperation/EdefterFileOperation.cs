/*
 * Handles the file side of an e-defter package. It finds files under a folder by extension,
 * unpacks an archive that must hold a single entry, checks a three-file set by name, and compares
 * two signature strings. ExtractFile writes into the archive's own folder and checks each entry
 * with IsInsideDirectory before writing it. Failures are logged through pLogger and returned as
 * false, except in GetFilesPath, which logs and then rethrows. The class keeps no state, so its
 * methods can be called in any order.
 */
using System.Collections.Generic;
using System.Linq;
using RalraTec;
using System;
using System.IO;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace Edefter.Core.FileOperation
{
    public class EdefterFileOperation
    {

        /// <summary>
        /// Signatures match after trimming outer whitespace only; the comparison is ordinal and
        /// case sensitive, and a missing signature, left by a file that could not be read, matches none.
        /// </summary>
        public bool CrossValidation(string edefterSignatureInEdefter, string edefterSignatureInOnayliBerat)
        {
            return edefterSignatureInEdefter != null && edefterSignatureInEdefter.Trim() == edefterSignatureInOnayliBerat?.Trim();
        }

        private bool CheckExtractedFilesNames(List<string> extractedFilePathList)
        {
            // Exactly three paths are needed, and any other count, including an empty list, fails
            // before any name is read.
            if (extractedFilePathList.Count != 3)
            {
                pLogger.INFO("eDefter packet does not contains 3 files! it only contains" + extractedFilePathList.Count);
                return false;
            }

            var fileNames = extractedFilePathList.Select(x => Path.GetFileName(x)).ToList();

            var approvedFile = fileNames.Where(x => x.Contains("GIB")).FirstOrDefault();

            if (approvedFile == null)
            {
                pLogger.INFO("Approved GIB Onayli Edefter is missing!");
                return false;
            }

            // The root is the second '-'-separated part of the first name that contains "GIB"
            // (case sensitive); for "GIB-123-X.xml" it is "123", and all three names must then
            // contain "123".
            var rootName = approvedFile.Split('-')[1];

            if (fileNames.Where(x => x.Contains(rootName)).Count() != 3)
            {
                pLogger.INFO("All files does not have the same root name!");
                return false;
            }

            return true;
        }

        public bool ExtractFile(FileInfo file, ref string extractedFilePath, ref bool isPackageContainsMoreThan1File)
        {
            try
            {

                using (Stream stream = File.OpenRead(file.FullName))
                {
                    var reader = ReaderFactory.Open(stream);
                    string fileName = string.Empty;
                    var entryCount = 0;
                    while (reader.MoveToNextEntry())
                    {
                        // The check runs only when a second entry is reached, so the first entry
                        // has already been written to disk by then. A directory entry also counts
                        // as an entry.
                        if (entryCount > 0)
                        {
                            pLogger.INFO("Paket bir den fazla xml dosyası içermemeli");
                            isPackageContainsMoreThan1File = true;
                            return false;
                        }
                        if (!IsInsideDirectory(file.DirectoryName, reader.Entry.Key))
                        {
                            pLogger.INFO("Paket içindeki dosya yolu hedef klasörün dışına çıkıyor: " + reader.Entry.Key);
                            return false;
                        }
                        if (!reader.Entry.IsDirectory)
                        {
                            reader.WriteEntryToDirectory(file.DirectoryName, new ExtractionOptions()
                            {
                                ExtractFullPath = true,
                                Overwrite = true
                            });
                        }
                        fileName = reader.Entry.Key;
                        entryCount++;
                    }
                    // This uses the last entry's key. With no entries, fileName stays empty, the
                    // result is the archive's folder, and the method still returns true.
                    extractedFilePath = Path.Combine(file.DirectoryName, fileName);

                }
                return true;
            }
            catch (Exception ex)
            {
                pLogger.EXCEPTION(ex);
                return false;
            }
        }

        /// <summary>
        /// Both paths go through GetFullPath so that '..' segments are resolved before the
        /// comparison. The added trailing separator stops a sibling such as /data/inbox2 from
        /// passing as inside /data/inbox. A null key resolves to the folder itself and counts as
        /// inside.
        /// </summary>
        private static bool IsInsideDirectory(string directory, string entryKey)
        {
            var basePath = Path.GetFullPath(directory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            var targetPath = Path.GetFullPath(Path.Combine(basePath, entryKey ?? string.Empty));
            return targetPath.StartsWith(basePath, StringComparison.Ordinal);
        }

        public static IEnumerable<string> GetFilesPath(string path, List<string> searchPatterns)
        {
            try
            {
                // Extensions are compared ordinally and include the dot, so ".zip" matches a.zip
                // but not a.ZIP or a.zip.bak. ToList runs the whole walk inside the try, so
                // enumeration errors are logged before being rethrown.
                return Directory.EnumerateFiles(path, "*.*", SearchOption.AllDirectories)
                        .Where(s => searchPatterns.Any(ext => ext == Path.GetExtension(s)))
                        .ToList();
            }
            catch (Exception)
            {
                pLogger.ERR("Error while getting files path", "GetFilesPath");
                throw;
            }

        }
    }
}
