/*
 * Runs a periodic self-update of three installed components, the updater itself, Edefter and
 * EdefterApp. UpdateApp asks the host for current versions, URLs and an allowed hour window, then
 * compares them with a local JSON file at AppInfoPath. It rewrites that file with the host's data
 * and per-component "updated" flags, then acts on the flags. If the updater is stale, it launches
 * a separate exe and stops; otherwise it updates Edefter and then EdefterApp. Each target has its
 * own DirInfo, so backups and packages go to separate temp folders.
 */
using EDefterUpdater.DTO;
using EDefterUpdater.Response;
using EDefterUpdaterShared;
using EDefterUpdaterShared.DTO;
using EdefterUpdaterShared.Helper;
using Newtonsoft.Json;
using RalraTec;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace EDefterUpdater.Operations
{
    public class AppManagement
    {
        /// <summary>
        /// Called from a timer, so it must not throw; the outer catch logs every failure, including
        /// a host call or JSON error, and ends this run.
        /// </summary>
        public static void UpdateApp()
        {
            try
            {
                ResponseGetAppInfo appInfoFromHost = ServiceManagement.GetAppInfoFromHost();

                var hour = DateTime.Now.Hour;
                // Both bounds are inclusive local hours: with start 2 and end 5, runs happen at
                // hours 2 to 5. A start greater than the end lets no hour through.
                if (hour > appInfoFromHost.UpdateEndHour || hour < appInfoFromHost.UpdateStartHour) return;

                pLogger.DEBUG($"UpdateApp Thread started at: {DateTime.Now.ToString("HH:mm:ss dd:MM:yyyy")}");

                DirInfo dirInfo = new DirInfo();
                DirInfo appDirInfo = new DirInfo();
                // Two DirInfo objects share Root and AppInfoPath but point at different target
                // folders and temp operation folders.
                PopulateEDefterDirInfo(dirInfo);
                PopulateEDefterAppDirInfo(appDirInfo);

                // Both operation folders must exist before backups and downloads write into them;
                // CreateDirectory does nothing when the folder is already there.
                Directory.CreateDirectory(dirInfo.UpdateOperationDirPath);
                Directory.CreateDirectory(appDirInfo.UpdateOperationDirPath);

                // Seeds the local file only when it is missing or empty, so the read and
                // deserialize below always have content.
                FileManagement.CreateAppInfo(dirInfo.AppInfoPath);
                string appInfo = FileHelper.ReadFile(dirInfo.AppInfoPath);

                AppInfoDTO appInfoObj = JsonConvert.DeserializeObject<AppInfoDTO>(appInfo);

                // A component counts as current only if its stored version is at least the host's
                // and its stored flag is still true.
                bool isEdefterLastVersion = CheckIfLastVersion(appInfoObj.EdefterVersion, appInfoFromHost.EdefterVersion, appInfoObj.IsEdefterUpdated);
                bool isEdefterUpdaterLastVersion = CheckIfLastVersion(appInfoObj.EdefterUpdaterVersion, appInfoFromHost.EdefterUpdaterVersion, appInfoObj.IsEdefterUpdaterUpdated);
                bool isEdefterAppLastVersion = CheckIfLastVersion(appInfoObj.EdefterAppVersion, appInfoFromHost.EdefterAppVersion, appInfoObj.IsEdefterAppUpdated);

                // Holds host versions, URLs and hashes with the flags just computed, so a pending
                // update keeps its false flag on disk until it succeeds.
                AppInfoDTO appInfoObjToBeUpdated = CreateAppInfoDTO(appInfoFromHost, isEdefterLastVersion, isEdefterUpdaterLastVersion, isEdefterAppLastVersion);

                // The file is rewritten only when some component is pending. On the next run the
                // stored version already equals the host's, and the false flag alone keeps the
                // update pending.
                if (!isEdefterLastVersion || !isEdefterUpdaterLastVersion || !isEdefterAppLastVersion)
                    FileManagement.WriteToFile(dirInfo.AppInfoPath, JsonConvert.SerializeObject(appInfoObjToBeUpdated, Formatting.Indented));

                // The updater is handled first and alone. The return leaves Edefter and EdefterApp
                // for a later timer run after the launched exe has done its work.
                if (!appInfoObjToBeUpdated.IsEdefterUpdaterUpdated)
                {
                    pLogger.DEBUG($"Updating EdefterUpdater at: {DateTime.Now.ToString("HH:mm:ss dd:MM:yyyy")}");
                    RunEDefterUpdaterUpdater(dirInfo.ExePath);
                    return;
                }

                // Edefter and EdefterApp are independent checks, so both can update in the same
                // run, Edefter first.
                if (!appInfoObjToBeUpdated.IsEdefterUpdated)
                {
                    pLogger.DEBUG($"Updating Edefter at: {DateTime.Now.ToString("HH:mm:ss dd:MM:yyyy")}");
                    UpdateEdefter(appInfoObjToBeUpdated, dirInfo);
                }

                if (!appInfoObjToBeUpdated.IsEdefterAppUpdated)
                {
                    pLogger.DEBUG($"Updating EdefterApp at: {DateTime.Now.ToString("HH:mm:ss dd:MM:yyyy")}");
                    UpdateEdefterApp(appInfoObjToBeUpdated, appDirInfo);
                }

            }
            catch (Exception ex)
            {
                // Catches anything not already handled inside UpdateEdefter or UpdateEdefterApp.
                pLogger.EXCEPTION(ex);
            }
        }

        /// <summary>
        /// Root is the parent of the entry assembly's folder. If the assembly sits in Root/Updater,
        /// Root is the folder above it, where the local file, the Edefter folder and the
        /// updater-updater exe are placed.
        /// </summary>
        private static void PopulateEDefterDirInfo(DirInfo dirInfo)
        {
            dirInfo.Root = Directory.GetParent(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location)).FullName;
            // On Windows, GetDirectoryName strips the trailing separator that GetTempPath returns;
            // Linux uses a fixed path from Constants.
            dirInfo.TempDir = RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? Constants.LinuxTempPath : Path.GetDirectoryName(Path.GetTempPath());
            dirInfo.AppInfoPath = Path.Combine(dirInfo.Root, Constants.DatabaseName);
            dirInfo.EdefterDirPath = Path.Combine(dirInfo.Root, Constants.EdefterDirPath);
            dirInfo.UpdateOperationDirPath = Path.Combine(dirInfo.TempDir, Constants.EdefterUpdaterOperationsDir);
            dirInfo.BackUpDestinationPath = Path.Combine(dirInfo.UpdateOperationDirPath, Constants.BackUpDestinationPath);
            dirInfo.PackagePath = Path.Combine(dirInfo.UpdateOperationDirPath, Constants.PackagePath);
            dirInfo.ServiceName = Constants.EdefterServiceName;
            dirInfo.ExePath = Path.Combine(dirInfo.Root, Constants.EDefterUpdaterUpdater, Constants.EDefterUpdaterUpdaterExe);
        }

        /// <summary>
        /// Same layout as the Edefter paths, but with the EdefterApp folder and its own operations
        /// folder. ServiceName and ExePath are not set here because the app update starts no
        /// service.
        /// </summary>
        private static void PopulateEDefterAppDirInfo(DirInfo dirInfo)
        {
            dirInfo.Root = Directory.GetParent(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location)).FullName;
            dirInfo.TempDir = RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? Constants.LinuxTempPath : Path.GetDirectoryName(Path.GetTempPath());
            dirInfo.AppInfoPath = Path.Combine(dirInfo.Root, Constants.DatabaseName);
            dirInfo.EdefterAppDirPath = Path.Combine(dirInfo.Root, Constants.EdefterAppDirPath);
            dirInfo.UpdateOperationDirPath = Path.Combine(dirInfo.TempDir, Constants.EdefterAppOperationsDir);
            dirInfo.BackUpDestinationPath = Path.Combine(dirInfo.UpdateOperationDirPath, Constants.BackUpDestinationPath);
            dirInfo.PackagePath = Path.Combine(dirInfo.UpdateOperationDirPath, Constants.PackagePath);
        }

        /// <summary>
        /// Steps run in a fixed order: back up, kill the process, download, check the hash, clear
        /// the folder except the database, extract, and start the service. Only after all of them
        /// succeed is the flag for this component passed to UpdateTxtFile.
        /// </summary>
        private static void UpdateEdefter(AppInfoDTO appInfoObj, DirInfo dirInfo)
        {
            // Sent as the status id: 1 only when every step in the try completes, 0 otherwise.
            var isUpdateSuccess = 0;
            FileInfo packageFileInfo = new FileInfo(dirInfo.PackagePath);
            FileInfo edefterFileInfo = new FileInfo(dirInfo.EdefterDirPath);
            try
            {
                FileHelper.TakeBackup(dirInfo.EdefterDirPath, dirInfo.BackUpDestinationPath);
                ServiceHelper.KillProcess(Constants.EdefterProcessName);
                FileHelper.DownloadPacketFromUrl(appInfoObj.EdefterUrl, dirInfo.PackagePath);
                // The hash check comes before any deletion, so a bad download throws while the
                // installed files are still in place.
                FileHelper.ValidatePackage(dirInfo.PackagePath, appInfoObj.EdefterHash);
                FileHelper.DeleteAllFilesExceptDb(dirInfo.EdefterDirPath);
                FileHelper.ExtractPackage(packageFileInfo, edefterFileInfo);
                ServiceHelper.StartService(dirInfo.ServiceName, 10000);
                FileHelper.UpdateTxtFile(dirInfo.AppInfoPath, "IsEdefterUpdated");
                isUpdateSuccess = 1;
                pLogger.DEBUG("EDefter has been updated Successfully!");
            }
            catch (Exception ex)
            {
                pLogger.DEBUG("Updating Edefter Failed");
                pLogger.EXCEPTION(ex);
                // Any failed step restores the folder from the backup and starts the service
                // again, so Edefter is not left stopped.
                UpdateRollBack(dirInfo, dirInfo.ServiceName);
            }
            finally
            {
                // Runs on success and failure alike; AddUpdateNotification catches its own errors,
                // so this cannot mask the outcome.
                ServiceManagement.AddUpdateNotification(isUpdateSuccess, "Edefter", appInfoObj.EdefterVersion.ToString());
            }
        }

        private static void DeleteEdefter(DirInfo dirInfo)
        {
            ServiceHelper.KillProcess(Constants.EdefterProcessName);
            FileHelper.DeleteAllFiles(dirInfo.EdefterDirPath);
        }

        /// <summary>
        /// Follows the Edefter sequence without a hash check or a service start. The whole folder
        /// is cleared before extraction, and on failure the backup is extracted in place without
        /// any rollback method.
        /// </summary>
        private static void UpdateEdefterApp(AppInfoDTO appInfoObj, DirInfo dirInfo)
        {
            FileInfo packageFileInfo = new FileInfo(dirInfo.PackagePath);
            FileInfo edefterAppFileInfo = new FileInfo(dirInfo.EdefterAppDirPath);

            int isUpdateSuccess = 0;
            try
            {
                FileHelper.TakeBackup(dirInfo.EdefterAppDirPath, dirInfo.BackUpDestinationPath);
                ServiceHelper.KillProcess(Constants.EdefterAppProcessName);
                FileHelper.DownloadPacketFromUrl(appInfoObj.EdefterAppUrl, dirInfo.PackagePath);
                FileHelper.DeleteAllFiles(dirInfo.EdefterAppDirPath);
                FileHelper.ExtractPackage(packageFileInfo, edefterAppFileInfo);
                FileHelper.UpdateTxtFile(dirInfo.AppInfoPath, "IsEdefterAppUpdated");
                isUpdateSuccess = 1;
                pLogger.DEBUG("EDefterApp has been updated Successfully!");
            }
            catch (Exception ex)
            {
                pLogger.DEBUG("Updating EdefterApp Failed");
                pLogger.EXCEPTION(ex);
                // Clears whatever a partial extraction left, then extracts the backup into the app
                // folder.
                FileHelper.DeleteAllFiles(dirInfo.EdefterAppDirPath);
                FileHelper.ExtractPackage(new FileInfo(dirInfo.BackUpDestinationPath), edefterAppFileInfo);
            }
            finally
            {
                ServiceManagement.AddUpdateNotification(isUpdateSuccess, "EDefterApp", appInfoObj.EdefterAppVersion.ToString());
            }
        }

        /// <summary>
        /// Clears the Edefter folder, extracts the backup into it and starts the named service. The
        /// 10000 argument matches the one used by the normal update path.
        /// </summary>
        private static void UpdateRollBack(DirInfo dirInfo, string serviceName)
        {
            FileHelper.DeleteAllFiles(dirInfo.EdefterDirPath);
            FileHelper.ExtractPackage(new FileInfo(dirInfo.BackUpDestinationPath), new FileInfo(dirInfo.EdefterDirPath));
            ServiceHelper.StartService(serviceName, 10000);
        }

        /// <summary>
        /// Copies versions, URLs and hashes from the host response; each flag is the result of
        /// CheckIfLastVersion, not the host's value.
        /// </summary>
        private static AppInfoDTO CreateAppInfoDTO(ResponseGetAppInfo appInfoFromHost, bool isEdefterLastVersion, bool isEdefterUpdaterLastVersion, bool isEdefterAppLastVersion)
        {
            return new AppInfoDTO
            {
                EdefterUrl = appInfoFromHost.EdefterUrl,
                EdefterUpdaterUrl = appInfoFromHost.EdefterUpdaterUrl,
                EdefterAppUrl = appInfoFromHost.EdefterAppUrl,
                EdefterUpdaterVersion = appInfoFromHost.EdefterUpdaterVersion,
                EdefterVersion = appInfoFromHost.EdefterVersion,
                EdefterAppVersion = appInfoFromHost.EdefterAppVersion,
                IsEdefterUpdated = isEdefterLastVersion,
                IsEdefterUpdaterUpdated = isEdefterUpdaterLastVersion,
                IsEdefterAppUpdated = isEdefterAppLastVersion,
                EdefterHash = appInfoFromHost.EdefterHash,
                EdefterUpdaterHash = appInfoFromHost.EdefterUpdaterHash,
            };
        }

        /// <summary>
        /// Starts the exe through the shell and does not wait for it to finish; UseShellExecute
        /// must be true for Verb to take effect.
        /// </summary>
        private static void RunEDefterUpdaterUpdater(string exePath)
        {
            ProcessStartInfo processInfo = new ProcessStartInfo(exePath)
            {
                UseShellExecute = true,
                // There is no "runas" verb off Windows; .NET refuses any verb but "open" there.
                Verb = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "runas" : ""
            };
            Process.Start(processInfo);
        }

        /// <summary>
        /// Versions compare as decimals, not as dotted strings: client 1.2 against host 1.3 gives
        /// false, and client 1.3 against 1.3 gives false if the stored flag is false.
        /// </summary>
        private static bool CheckIfLastVersion(decimal appClientVersion, decimal appHostVersion, bool isUpdated)
        {
            return appClientVersion >= appHostVersion && isUpdated;
        }
    }
}
