/*
 * Holds the paths and service name used during an update run; Program sets every property once,
 * before any backup, download or restore step reads them.
 */
namespace EDefterUpdaterUpdater.DTO
{
    public class DirInfo
    {
        public string Root { get; set; }
        public string TempDir { get; set; }
        public string AppInfoPath { get; set; }
        public string EdefterUpdaterDirPath { get; set; }
        public string UpdateOperationDirPath { get; set; }
        public string BackUpDestinationPath { get; set; }
        public string PackagePath { get; set; }
        public string ServiceName { get; set; }
        public string EdefterDirPath { get; internal set; }
    }
}
