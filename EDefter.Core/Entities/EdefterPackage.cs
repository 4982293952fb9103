/*
 * EdefterPackage describes a package by its file count plus a path and a name for each of three
 * files: e-defter, berat and OnayliBerat.
 */
namespace EDefter.Entities
{
    public class EdefterPackage
    {
        public int FilesCount { get; set; }

        public string EdefterPath { get; set; }
        public string BeratPath { get; set; }
        public string OnayliBeratPath { get; set; }
        public string EdefterName { get; set; }
        public string BeratName { get; set; }
        public string OnayliBeratName { get; set; }
    }
}
