/*
 * Replaces the installed updater with a newer package and rolls back on failure. The updater
 * folder is backed up, the app info file is read for the URL, hash and version, the running
 * process is stopped, and the package is downloaded, checked and extracted over the emptied
 * folder. The info file is then marked and the service restarted. Any exception wipes the folder,
 * restores the backup and restarts the service. The finally block reports status 1 or 0 to the API
 * in both cases.
 */
using EDefterUpdaterShared;
using EDefterUpdaterShared.DTO;
using EdefterUpdaterShared.Helper;
using EDefterUpdaterUpdater.DTO;
using EDefterUpdaterUpdater.Operations;
using EDefterUpdaterUpdater.Request;
using EDefterUpdaterUpdater.Response;
using RalraTec;
using RalraTec.BaseEntities;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace EDefterUpdaterUpdater
{
    class Program
    {
        static void Main(string[] args)
        {
            pUtil.FastTCPConfig();
            ProLogger.StartLogger();
            Thread.Sleep(100);
            try
            {
                CheckVersion();
            }
            catch (Exception e)
            {
                // Errors from CheckVersion are logged and then rethrown, so the process ends with
                // an error.
                pLogger.EXCEPTION(e);
                throw e;
            }
        }

        static void CheckVersion()
        {
            pLogger.DEBUG("EDefterUpdaterUpdater started running at: " + DateTime.Now.ToString("dd:MM:yyyy HH:mm:ss"));
            DirInfo dirInfo = new DirInfo();
            dirInfo.ServiceName = Constants.EdefterUpdaterServiceName;
            // Root is one level above the executable's folder, e.g. an executable in /opt/app/upd
            // gives /opt/app.
            dirInfo.Root = Directory.GetParent(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)).FullName;
            // Path.GetDirectoryName strips the trailing separator from the temp path, e.g.
            // C:\Temp\ becomes C:\Temp.
            dirInfo.TempDir = RuntimeInformation.IsOSPlatform(OSPlatform.Linux)? Constants.LinuxTempPath: Path.GetDirectoryName(Path.GetTempPath());
            dirInfo.AppInfoPath = Path.Combine(dirInfo.Root,Constants.DatabaseName);
            dirInfo.EdefterUpdaterDirPath = Path.Combine(dirInfo.Root,Constants.EDefterUpdaterDirPath);
            dirInfo.EdefterDirPath = Path.Combine(dirInfo.Root, Constants.EdefterDirPath);
            dirInfo.UpdateOperationDirPath = Path.Combine(dirInfo.TempDir, Constants.EdefterUpdaterUpdaterOperationsDir);
            dirInfo.BackUpDestinationPath = Path.Combine(dirInfo.UpdateOperationDirPath, Constants.BackUpDestinationPath);
            dirInfo.PackagePath = Path.Combine(dirInfo.UpdateOperationDirPath, Constants.PackagePath);
            // The backup and the download are written under this folder, so it is created first;
            // the call does nothing if the folder exists.
            Directory.CreateDirectory(dirInfo.UpdateOperationDirPath);

            FileInfo package = new FileInfo(dirInfo.PackagePath);
            FileInfo edefterUpdaterDir = new FileInfo(dirInfo.EdefterUpdaterDirPath);
            int updateStatus = 0;
            // The object is set here so the finally block has an object to read even when the file
            // read fails.
            AppInfoDTO appInfo = new AppInfoDTO();

            try
            {
                // The backup comes before any change, so the catch block can restore the old files
                // from it.
                FileHelper.TakeBackup(dirInfo.EdefterUpdaterDirPath, dirInfo.BackUpDestinationPath);

                appInfo = FileManagement.GetAppInfo(dirInfo.AppInfoPath);

                ServiceHelper.KillProcess(Constants.EdefterUpdaterProcessName);

                FileHelper.DownloadPacketFromUrl(appInfo.EdefterUpdaterUrl,dirInfo.PackagePath);

                // The hash is checked before the old files are deleted.
                FileHelper.ValidatePackage(dirInfo.PackagePath, appInfo.EdefterUpdaterHash);

                FileHelper.DeleteAllFiles(dirInfo.EdefterUpdaterDirPath);

                FileHelper.ExtractPackage(package, edefterUpdaterDir);

                FileHelper.UpdateTxtFile(dirInfo.AppInfoPath, "IsEdefterUpdaterUpdated");

                ServiceHelper.StartService(dirInfo.ServiceName, 10000);

                // The status stays 0 unless every step above returns without throwing.
                updateStatus = 1;
                pLogger.DEBUG("EDefterUpdater has been updated Successfully!");
            }
            catch (Exception e)
            {
                pLogger.DEBUG("Updating EdefterUpdater Failed");
                pLogger.EXCEPTION(e);
                FileHelper.DeleteAllFiles(dirInfo.EdefterUpdaterDirPath);
                // The backup is extracted like a package to restore the previous files.
                FileHelper.ExtractPackage(new FileInfo(dirInfo.BackUpDestinationPath), edefterUpdaterDir);
                ServiceHelper.StartService(dirInfo.ServiceName, 10000);
            }
            finally
            {
                // The report runs after either success or rollback, even if the rollback throws.
                ServiceManagement.AddUpdateNotification(updateStatus,"EDefterUpdater", appInfo.EdefterUpdaterVersion.ToString());
            }
        }

        static void DeleteEdefter(DirInfo dirInfo)
        {
            ServiceHelper.KillProcess(Constants.EdefterProcessName);
            FileHelper.DeleteAllFiles(dirInfo.EdefterDirPath);
        }
    }
}
