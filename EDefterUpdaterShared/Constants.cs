/*
 * Names shared by the updater components: Windows service names, process names used to find and
 * kill processes, directory names, the app info file name, archive file names for backup and
 * package, the name of the executable that updates the updater, and a Linux temp directory.
 */
namespace EDefterUpdaterShared
{
    public static class Constants
    {
        public const string EdefterServiceName = "e-DefterBildirim";
        public const string EdefterProcessName = "Edefter";

        public const string EdefterUpdaterProcessName = "EDefterUpdater";
        public const string EdefterAppProcessName = "EDefterApp";

        public const string EdefterUpdaterServiceName = "e-DefterUpdater";

        public const string DatabaseName = "AppInfo.txt";
        public const string EDefterUpdaterDirPath = "EDefterUpdater";
        public const string EdefterDirPath = "EDefter";
        public const string EdefterAppDirPath = "EDefterApp";

        /// <summary>
        /// This value is the same string as EdefterUpdaterUpdaterOperationsDir below, so both
        /// constants name one directory.
        /// </summary>
        public const string EdefterUpdaterOperationsDir = "EdefterUpdaterUpdaterOperations";
        public const string EdefterAppOperationsDir = "EdefterAppOperations";
        
        public const string EdefterUpdaterUpdaterOperationsDir = "EdefterUpdaterUpdaterOperations";

        public const string BackUpDestinationPath = "BACKUP.rar";
        public const string PackagePath = "PACKAGE.rar";

        public const string EDefterUpdaterUpdater = "EDefterUpdaterUpdater";
        public const string EDefterUpdaterUpdaterExe = "EDefterUpdaterUpdater.exe";

        public const string LinuxTempPath = "/tmp";
    }
}
