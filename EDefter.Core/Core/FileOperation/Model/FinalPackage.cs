/*
 * FinalPackage groups Package entries, each holding a path, file info, tax number, id and transfer
 * try count.
 */
using System.Collections.Generic;
using System.IO;

namespace Edefter.Core.FileOperation.Model
{
    public class FinalPackage
    {
        public string Path { get; set; }
        public FileInfo FileInfo { get; set; }
        /// <summary>
        /// Packages is a public field that starts as an empty list, so it is non-null unless
        /// reassigned.
        /// </summary>
        public List<Package> Packages = new List<Package>();
    }
    public class Package
    {
        /// <summary>
        /// Inside these classes the Path property hides System.IO.Path, so Path.Combine there would
        /// need the full name.
        /// </summary>
        public string Path { get; set; }
        public FileInfo PackageInfo { get; set; }
        public string TaxPayerTaxNo { get; set; }
        public int FileId { get; set; }
        public int TryTransferCount { get; set; }

    }
}
