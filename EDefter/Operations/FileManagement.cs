/*
 * Scans configured folders into a database-backed queue, and later sends each queued pair of files
 * to a remote service as one encrypted package. SendFilesToQueue and TransferQueuedFiles each open
 * their own database context under their own static lock, so two calls to the same method run one
 * after the other, while queuing and sending can overlap. For each group of two queued files,
 * ProcessFilePipeline checks eligibility, copies, extracts, exchanges a session key, compresses,
 * encrypts, hashes, writes an XML header and zips the results. It then zips both per-file packages
 * into one final archive and uploads it. A failing step records a FILE_STEP, and retryable steps
 * raise a try counter through CheckTryCount. When the device is not yet registered, its identity
 * is gathered from WMI, a native library or shell commands and registered with the host and the
 * local database at the start of each pipeline run.
 */
using Ionic.Zip;
using EDefter.Model;
using Newtonsoft.Json;
using RalraTec;
using Edefter.Core.WebApi.Models.Concrete;
using Elrotix.Core.Compress;
using Elrotix.Core.Encryption.AES;
using Elrotix.Core.Encryption.RSA;
using Elrotix.Core.Hash;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Minio;
using Minio.DataModel.Args;
using EDefter.Entities;
using Edefter.Core.FileOperation;
using EDefter.Enums;
using Edefter.Core.FileOperation.Model;
using System.Text;
using System.Management;
using System.Net.NetworkInformation;
using EDefter.Response;

namespace EDefter.Operations
{
    /// <summary>
    /// Static helpers only; the only shared state is the two lock objects below.
    /// </summary>
    public class FileManagement
    {
        /// <summary>
        /// Guards SendFilesToQueue so that concurrent callers scan folders and insert queue rows
        /// one at a time.
        /// </summary>
        private static readonly object queueLock = new object();
        /// <summary>
        /// Guards TransferQueuedFiles. It is separate from queueLock, so a folder scan can run
        /// while a transfer is in progress.
        /// </summary>
        private static readonly object transferLock = new object();

        /// <summary>
        /// Native call returning an ANSI string. GetMotherBoardId strips it of dashes and stores it
        /// as the Windows device identifier in the MacAdress field.
        /// </summary>
        [DllImport("mbuuid.dll", EntryPoint = "getmbuuid", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        public static extern string GetMBId();

        /// <summary>
        /// Collects every file with a supported zip extension under each configured path and adds
        /// it to the queue with that config's id. Failures for one config are logged and the loop
        /// moves on to the next. An empty config list raises an exception that the outer handler
        /// only logs, so callers never see an error.
        /// </summary>
        public static void SendFilesToQueue()
        {
            try
            {
                lock (queueLock)
                {
                    pLogger.INFO("Queue Thread started");

                    using (var _db = new EDefterDbContext())
                    {
                        var configList = DbManagement.GetConfigList(_db);

                        // The exception is thrown inside the outer try, so it ends the scan and
                        // reaches the catch at the bottom of the method rather than the caller.
                        if (configList.Count() < 1)
                            throw new Exception("No Edefter Path has been set !");

                        foreach (var config in configList)
                        {
                            // The per-config try keeps one missing or unreadable folder from
                            // stopping the scan of the others.
                            try
                            {
                                var supportedZipExtensions = DbManagement.GetSupportedZipExtensions(_db);

                                var supportedFiles = EdefterFileOperation.GetFilesPath(config.Path, supportedZipExtensions).ToList();

                                DbManagement.AddToQueue(_db, supportedFiles, config.ConfigId, config.Path);
                            }
                            catch (Exception ex)
                            {
                                pLogger.EXCEPTION(ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                pLogger.EXCEPTION(ex);
            }
        }

        /// <summary>
        /// Expects partialFiles sorted by ascending PartNumber, one group per part. It finds the
        /// first gap between neighbours and cuts the list off there. Example: parts 1,2,4,5 give a
        /// mismatch at i=1 (4-1=3, not 2), so missingPartIndex is 2, RemoveRange(2,2) leaves [1,2],
        /// and the log names part 3 along with the path of part 2. With zero or one group nothing
        /// is checked.
        /// </summary>
        internal static void CheckMissingParts(List<IGrouping<string, FileObj>> partialFiles, EDefterDbContext _db)
        {
            bool isPartsMissing = false;
            int missingPartIndex = -1;
            if (partialFiles.Count() > 1)
            {
                // The loop stops at Count-1 so that i+1 stays in range. Each group's first element
                // supplies that group's part number.
                for (int i = 0; i < partialFiles.Count() - 1; i++)
                {
                    if ((partialFiles[i + 1].First().PartNumber - 1) != (partialFiles[i].First().PartNumber))
                    {
                        isPartsMissing = true;
                        missingPartIndex = i + 1;

                        break;
                    }
                }

                if (isPartsMissing)
                {
                    // The tail is removed first. missingPartIndex is at least 1, so
                    // missingPartIndex-1 still points to the last kept part, which the message and
                    // detail below read.
                    partialFiles.RemoveRange(missingPartIndex, partialFiles.Count - missingPartIndex);

                    string message = string.Format("Parça No {0} eksiktir", partialFiles[missingPartIndex-1].First().PartNumber + 1);
                    string detail = "[Önceki parça yolu]: " + partialFiles[missingPartIndex-1].First().FilePath;

                    // The gap is recorded as a queue log with ADD_TO_QUEUE_ERROR status. The list
                    // has already been trimmed, so the caller sees only the contiguous prefix.
                    DbManagement.InsertQueueLog(_db, message, detail, FILE_STATUS.ADD_TO_QUEUE_ERROR);
                }
            }
        }

        /// <summary>
        /// Loads queued files grouped by GroupId together with the config settings and hands both
        /// to ProcessFilePipeline. It returns early with an info log when nothing is queued. Every
        /// exception is logged here and not propagated, including CheckService's rethrow and a
        /// failed device registration.
        /// </summary>
        public static void TransferQueuedFiles()
        {
            try
            {
                lock (transferLock)
                {
                    pLogger.INFO("File Sending Thread started");

                    using (var _db = new EDefterDbContext())
                    {
                        // Each group is meant to hold the two files that make up one transfer;
                        // ProcessFilePipeline skips groups of any other size.
                        var fileGroupList = DbManagement.GetQueuedFileList(_db).GroupBy(x => x.GroupId).ToList();

                        var configSettings = DbManagement.GetConfigSettings(_db);

                        if (fileGroupList.Count <= 0)
                        {
                            pLogger.INFO("There is no file in the queue!");
                            return;
                        }

                        ProcessFilePipeline(_db, fileGroupList, configSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                pLogger.EXCEPTION(ex);
            }
        }

        /// <summary>
        /// Runs every group through the stages in order and stops a group at the first failing
        /// stage by breaking out of the inner loop. A group is uploaded only when both of its files
        /// produced a package. Intermediate files go under rootPath in fixed subfolders named
        /// EncryptedFiles and CompressedFiles. Database steps and statuses are written through
        /// DbManagement as each stage passes or fails.
        /// </summary>
        private static void ProcessFilePipeline(EDefterDbContext _db, List<IGrouping<string, FileProcess>> fileGroupList, ConfigSettings configSettings)
        {
            // Throws when the service cannot be reached, which ends the whole run before any file
            // is touched. The exception reaches TransferQueuedFiles' handler.
            CheckService();

            var _edefterFileOperation = new EdefterFileOperation();

            // Device registration runs only on Windows or Linux. On any other platform neither
            // branch runs, and GetCertificateAndSessionIdAndS3Info later fails if no Device row
            // exists.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                RegisterDevice();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                RegisterDeviceForLinux();

            // On Windows, GetDirectoryName drops the trailing separator of the temp path, so a
            // temp path like C:\Temp\ becomes C:\Temp, and the "/"-joined paths below do not get a
            // doubled separator.
            string rootPath = RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "/tmp" : Path.GetDirectoryName(Path.GetTempPath());

            foreach (var fileGroup in fileGroupList)
            {
                // There is one Stopwatch per group. Each stage calls Start, and the StopWatch
                // helper stops it, logs it and resets it, so every logged time covers only that
                // stage.
                Stopwatch stopWatch = new Stopwatch();

                FinalPackage finalPackage = new FinalPackage();

                // Groups of any size other than two are logged in full and skipped. No step or
                // status is written for them here.
                if (fileGroup.Count() != 2)
                {
                    pLogger.INFO("fileGroupList: " + JsonConvert.SerializeObject(fileGroupList));

                    pLogger.INFO("FileGroup: " + JsonConvert.SerializeObject(fileGroup));

                    pLogger.INFO(string.Format("File count is {0}. But it must be two", fileGroup.Count()));

                    continue;
                }

                // Shared across both files of the group. SendSessionKey replaces it for each file,
                // so each package carries its own session id and key.
                var sessionResponse = new SessionResponse();

                // Any break below leaves this loop for the whole group, so the second file is not
                // processed either. The group then fails the package count check after the loop
                // and is not uploaded.
                foreach (var file in fileGroup)
                {
                    FileInfo _sourceFileInfo = new FileInfo(file.FilePath);

                    string fileNameForLog = _sourceFileInfo.Name;

                    stopWatch.Start();
                    DbManagement.UpdateFileStep(_db, file.FileId, FILE_STEP.File_Sending_Pipeline_Started);
                    StopWatch("Update File Step", stopWatch, fileNameForLog);


                    stopWatch.Start();
                    // A vanished source file is marked DELETED and ends the group.
                    if (!_sourceFileInfo.Exists)
                    {
                        pLogger.INFO(string.Format("the file: {0} does not exist!", file.FileId));
                        DbManagement.UpdateFileStatus(_db, file.FileId, FILE_STATUS.DELETED);
                        break;
                    }
                    StopWatch("File Exist Control", stopWatch, fileNameForLog);


                    stopWatch.Start();
                    // Also outputs the FileDataPrep and FileProcess rows. The eligibility call,
                    // the header and the package record all read these later.
                    var processDelayedFile = GetTransferDay(_db, file.FileId, out var fileDataprepForCheck, out var currentFileProcess);

                    // Example: inserted on day D with DelayedDays 3 gives D+3. Until that date the
                    // file is marked File_Restricted and the group waits for a later run.
                    if (processDelayedFile.Date > DateTime.Today.Date)
                    {
                        pLogger.INFO(string.Format("Edefter will not be transferred today!. Edefter transfer date: {0}", processDelayedFile.Date));

                        DbManagement.UpdateFileStep(_db, file.FileId, FILE_STEP.File_Restricted);

                        break;
                    }

                    // The eligibility check runs when the config value is 1, which is also the
                    // default; any other value skips it.
                    if (pUtil.GetConfigInt("CheckEdefterEligibity", 1) == 1)
                    {
                        ResponseCheckEdefterEligibity responseCheckEdefterEligibity = ServiceManagement.CheckEdefterEligibity(fileDataprepForCheck);

                        // SENT_BEFORE marks the file as sent. SEND_AFTER stores the returned delay
                        // days, which makes GetTransferDay postpone the file on later runs. Any
                        // other result code continues with the pipeline.
                        if (responseCheckEdefterEligibity.ResultCode == ResultCode.SENT_BEFORE)
                        {
                            DbManagement.UpdateFileStatus(_db, currentFileProcess.FileId, FILE_STATUS.SENT);
                            DbManagement.UpdateFileStep(_db, file.FileId, FILE_STEP.File_Sent_Before);
                            pLogger.INFO("File " + currentFileProcess.FileName + " has already been sent to the server");
                            break;
                        }
                        else if (responseCheckEdefterEligibity.ResultCode == ResultCode.SEND_AFTER)
                        {
                            DbManagement.UpdateDelayedDays(_db, currentFileProcess, responseCheckEdefterEligibity.DelayedDays);
                            DbManagement.UpdateFileStep(_db, file.FileId, FILE_STEP.File_Restricted);
                            break;
                        }
                    }

                    StopWatch("File IntervalDate Control", stopWatch, fileNameForLog);


                    stopWatch.Start();
                    // An older version is given SENT status, so it leaves the queue without being
                    // uploaded in this run.
                    if (!DbManagement.CheckIfFileLastVersion(_db, file))
                    {
                        pLogger.INFO(string.Format("the file: {0} is not the latest version!", file.FileId));
                        DbManagement.UpdateFileStatus(_db, file.FileId, FILE_STATUS.SENT);
                        break;
                    }
                    StopWatch("File Modified Control", stopWatch, fileNameForLog);


                    stopWatch.Start();
                    // A lock counts as a retryable failure. The TryLockedCount counter grows until
                    // MaxTryLockedCount, and then the file gets PROCESSING_ERROR.
                    bool isLocked = IsFileLocked(_sourceFileInfo);
                    if (isLocked)
                    {
                        DbManagement.UpdateFileStep(_db, file.FileId, FILE_STEP.File_Locked);
                        CheckTryCount(_db, file.FileId, file.TryLockedCount, configSettings.MaxTryLockedCount, "TryLockedCount");
                        break;
                    }
                    DbManagement.UpdateFileStep(_db, file.FileId, FILE_STEP.File_Not_locked);
                    StopWatch("File Locked Control", stopWatch, fileNameForLog);


                    // The copy keeps the source file's name directly under rootPath. An existing
                    // file with that name is overwritten.
                    var _copiedFilePath = rootPath + "/" + _sourceFileInfo.Name;
                    stopWatch.Start();
                    var copiedSuccessfully = CopyFileToFolder(_sourceFileInfo.FullName, _copiedFilePath);
                    if (copiedSuccessfully == false)
                        break;
                    StopWatch("Copy File To Temp", stopWatch, fileNameForLog);


                    var _encryptionFolder = rootPath + "/EncryptedFiles";
                    var _compressedFolder = rootPath + "/CompressedFiles";

                    var extractedPath = string.Empty;
                    // From here on the pipeline works on the copy, so the original in the watched
                    // folder is only read.
                    _sourceFileInfo = new FileInfo(_copiedFilePath);

                    stopWatch.Start();

                    bool isExtractionFailedAtPacketProcess = false;
                    // On success, extractedPath is set through ref. The extracted file's name then
                    // sets the names of the .comp, .enc, header and .zip files below.
                    if (!_edefterFileOperation.ExtractFile(_sourceFileInfo, ref extractedPath, ref isExtractionFailedAtPacketProcess))
                    {
                        DbManagement.UpdateFileStep(_db, file.FileId, FILE_STEP.File_Extract_Fail);
                        break;
                    }

                    _sourceFileInfo = new FileInfo(extractedPath);

                    StopWatch("Extract", stopWatch, fileNameForLog);
                    string sessionKey = string.Empty;
                    stopWatch.Start();
                    // Creates a fresh key, obtains a session from the host and sends the
                    // RSA-encrypted key. sessionKey and sessionResponse come back through ref
                    // parameters.
                    var sessionKeyTransferSuccessful = SendSessionKey(_db, file, ref sessionResponse, ref sessionKey);

                    if (sessionKeyTransferSuccessful == false)
                    {
                        DbManagement.UpdateFileStep(_db, file.FileId, FILE_STEP.File_SessionKey_Failed);
                        break;
                    }

                    var sessionId = sessionResponse.SessionId;
                    StopWatch("Transferring AES Key", stopWatch, fileNameForLog);


                    stopWatch.Start();
                    Directory.CreateDirectory(_compressedFolder);

                    // Example: an extracted file named book.xml is compressed to
                    // CompressedFiles/book.comp.
                    var _fileCompressedDest = new FileInfo(rootPath + "/CompressedFiles/" + Path.GetFileNameWithoutExtension(_sourceFileInfo.Name) + ".comp");

                    bool isCompressSuccessfull = CompressFile(_sourceFileInfo, _fileCompressedDest);
                    if (isCompressSuccessfull == false)
                    {
                        DbManagement.UpdateFileStep(_db, file.FileId, FILE_STEP.File_Compress_Fail);
                        CheckTryCount(_db, file.FileId, file.TryCompressCount, configSettings.MaxTryCompressCount, "TryCompressCount");
                        break;
                    }
                    DbManagement.UpdateFileStep(_db, file.FileId, FILE_STEP.File_Compressed);

                    StopWatch("File Compress", stopWatch, fileNameForLog);

                    long originalFileSize = _sourceFileInfo.Length;
                    long compressedFileSize = _fileCompressedDest.Length;

                    // Integer division by 1000 truncates, so for example 2,499 bytes is logged as
                    // 2 KB.
                    pLogger.DEBUG("Original File Size: " + (originalFileSize / 1000).ToString() + "  KB");
                    pLogger.DEBUG("Compressed File Size: " + (compressedFileSize / 1000).ToString() + "  KB");


                    stopWatch.Start();
                    Directory.CreateDirectory(_encryptionFolder);

                    var _fileEncryptionDest = new FileInfo(rootPath + "/EncryptedFiles/" + Path.GetFileNameWithoutExtension(_sourceFileInfo.Name) + ".enc");

                    // The compressed file, not the extracted one, is encrypted with this file's
                    // session key.
                    var isEncryptSuccessful = EncryptFile(_fileCompressedDest, _fileEncryptionDest, sessionKey);
                    if (isEncryptSuccessful == false)
                    {
                        DbManagement.UpdateFileStep(_db, file.FileId, FILE_STEP.File_Encryption_Fail);
                        CheckTryCount(_db, file.FileId, file.TryEncryptCount, configSettings.MaxTryEncryptCount, "TryEncryptCount");
                        break;
                    }
                    DbManagement.UpdateFileStep(_db, file.FileId, FILE_STEP.File_Encrypted);

                    StopWatch("File Encryption", stopWatch, fileNameForLog);

                    stopWatch.Start();
                    string fileHashValue = string.Empty;

                    // The hash is taken over the encrypted file. It goes into the header both in
                    // clear and AES-encrypted with the session key.
                    var isCRCCheckSuccessful = CalculateFileHash(_fileEncryptionDest, ref fileHashValue);
                    if (isCRCCheckSuccessful == false)
                    {
                        DbManagement.UpdateFileStep(_db, file.FileId, FILE_STEP.File_CRC_Control_Fail);
                        CheckTryCount(_db, file.FileId, file.TryCRCCount, configSettings.MaxTryCRCCount, "TryCRCCount");
                        break;
                    }
                    DbManagement.UpdateFileStep(_db, file.FileId, FILE_STEP.File_CRC_Controlled);

                    StopWatch("File Getting Hash", stopWatch, fileNameForLog);

                    stopWatch.Start();
                    string headerFilePath = string.Empty;
                    // The header is written to EncryptedFiles as HEADER_ plus the extracted file's
                    // name. Its path comes back through ref for packing.
                    var createHeaderFileSuccessful = CreateHeaderXMLFile(_sourceFileInfo, rootPath, fileHashValue, sessionId, fileDataprepForCheck, sessionKey, ref headerFilePath);
                    if (createHeaderFileSuccessful == false)
                        break;

                    // Each per-file package holds the .enc file and its header, and shares the
                    // .enc file's base name.
                    var _packageFileDest = rootPath + "/EncryptedFiles/" + Path.GetFileNameWithoutExtension(_sourceFileInfo.Name) + ".zip";
                    var packSuccessful = PackFiles(_fileEncryptionDest.FullName, headerFilePath, _packageFileDest);
                    if (packSuccessful == false)
                        break;

                    // Keeps the file id and the transfer try count that apply after the upload,
                    // because the final result is written for both files together.
                    finalPackage.Packages.Add
                        (
                        new Package()
                        {
                            Path = _packageFileDest,
                            PackageInfo = new FileInfo(_packageFileDest),
                            TaxPayerTaxNo = fileDataprepForCheck.TaxPayerTaxNo,
                            FileId = currentFileProcess.FileId,
                            TryTransferCount = currentFileProcess.TryTransferCount
                        }
                        );

                    StopWatch("File Transfer Package Prep", stopWatch, fileNameForLog);
                }

                // Fewer than two packages means one file stopped at some stage, so the group is
                // not uploaded.
                if (finalPackage.Packages.Count() < 2)
                    continue;

                stopWatch.Start();

                // Example: a first package at EncryptedFiles/book.zip gives the final path
                // EncryptedFiles/[Final]book.zip.
                finalPackage.Path = rootPath + "/EncryptedFiles/[Final]" + Path.GetFileNameWithoutExtension(finalPackage.Packages[0].Path) + ".zip";

                finalPackage.FileInfo = new FileInfo(finalPackage.Path);

                // The final archive holds the two per-file zips side by side at its root.
                var finalPackSuccessful = PackFiles(finalPackage.Packages[0].Path, finalPackage.Packages[1].Path, finalPackage.Path);

                if (finalPackSuccessful == false)
                    continue;

                // A nonzero ErrorCode marks both files File_Sent_Error and raises each one's
                // transfer try count.
                ResponseSendFile responseSendFile = ServiceManagement.SendFile(finalPackage.FileInfo);

                if (responseSendFile.ErrorCode != 0)
                {
                    DbManagement.UpdateFile(_db, finalPackage.Packages[0].FileId, FILE_STEP.File_Sent_Error);
                    DbManagement.UpdateFile(_db, finalPackage.Packages[1].FileId, FILE_STEP.File_Sent_Error);

                    // Each file is checked against the TryTransferCount captured when its package
                    // was built.
                    CheckTryCount(_db, finalPackage.Packages[0].FileId, finalPackage.Packages[0].TryTransferCount, configSettings.MaxTryTransferCount, Edefter.Core.FileOperation.Utils.Constants.TryTransferCount);
                    CheckTryCount(_db, finalPackage.Packages[1].FileId, finalPackage.Packages[1].TryTransferCount, configSettings.MaxTryTransferCount, Edefter.Core.FileOperation.Utils.Constants.TryTransferCount);
                }
                else
                {
                    pLogger.INFO("\n\n");
                    pLogger.INFO("[FileSent] File  " + finalPackage.FileInfo.Name + " has been sent successfully to the server!");
                    DbManagement.UpdateFile(_db, finalPackage.Packages[0].FileId, FILE_STEP.File_Sent);
                    DbManagement.UpdateFile(_db, finalPackage.Packages[1].FileId, FILE_STEP.File_Sent);
                    StopWatch("File Transfer", stopWatch, finalPackage.FileInfo.Name);

                    // EncryptedFiles is emptied only after a successful upload. The copy, the
                    // extracted file and CompressedFiles are not removed here.
                    ClearDirectory(rootPath + "/EncryptedFiles");
                }
            }
        }

        /// <summary>
        /// Deletes every file and then every subdirectory (recursively) under path, but keeps the
        /// directory itself. DirectoryInfo.GetFiles throws when the directory does not exist.
        /// </summary>
        private static void ClearDirectory(string path)
        {
            DirectoryInfo di = new DirectoryInfo(path);
            foreach (FileInfo file in di.GetFiles())
            {
                file.Delete();
            }
            foreach (DirectoryInfo dir in di.GetDirectories())
            {
                dir.Delete(true);
            }
        }

        /// <summary>
        /// Sends a GET to the configured switch URL plus "/IsAuth" and reads the body to the end,
        /// then discards it. GetResponse raises a WebException for connection failures and for
        /// non-success HTTP statuses. Every failure is logged and rethrown, so the caller treats
        /// the service as unreachable.
        /// </summary>
        public static void CheckService()
        {
            try
            {
                string uri = "IsAuth";

                string url = pUtil.GetConfigStr("EDEFTER_API_SWTICH_URL", "") + "/" + uri;

                var myHttpWebRequest = (HttpWebRequest)WebRequest.Create(url);

                myHttpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

                using (HttpWebResponse myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse())
                {
                    using (Stream receiveStream = myHttpWebResponse.GetResponseStream())
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream))
                        {
                            readStream.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                pLogger.ERR("Service is not reachable!", "CheckService");
                throw ex;
            }
        }

        /// <summary>
        /// Returns true when a GET to a fixed URL opens without error, and false on any exception.
        /// </summary>
        private static bool CheckInternet()
        {
            try
            {
                using (WebClient client = new WebClient())
                using (client.OpenRead("http://google.com/generate_204"))
                    return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Expects a FileProcess row for fileId. When DelayedDays is zero or negative it returns
        /// today, so the caller's "later than today" test never restricts. Otherwise InsertionDate
        /// must have a value, and the result is that date plus DelayedDays.
        /// </summary>
        private static DateTime GetTransferDay(EDefterDbContext _db, int fileId, out FileDataPrep fileDataprep, out FileProcess fileProcess)
        {
            fileDataprep = DbManagement.GetFileDataPrep(_db, fileId);

            fileProcess = _db.FileProcess.FirstOrDefault(x => x.FileId == fileId);

            if (fileProcess.DelayedDays <= 0)
                return DateTime.Today;

            return fileProcess.InsertionDate.Value.AddDays(fileProcess.DelayedDays);
        }

        /// <summary>
        /// Uploads the package to a fixed bucket, creating the bucket first if it is missing, under
        /// the package's file name. The async calls are blocked on with Result and Wait, so
        /// failures arrive as exceptions, usually wrapped in AggregateException. They are logged
        /// and turned into false.
        /// </summary>
        private static bool TransferFileToHostWithMinio(FileInfo filePackage, string taxPayerTaxNo, S3Info s3Info)
        {
            string bucketName = "edefterfiles";
            string objectName = filePackage.Name ?? "";
            string filePath = filePackage.FullName;
            try
            {
                var minio =
                    new MinioClient().WithEndpoint(s3Info.EndPoint)
                                     .WithCredentials(s3Info.AccessKey,
                                                      s3Info.SecretKey).Build();
                var found = minio.BucketExistsAsync(new BucketExistsArgs().WithBucket(bucketName)).Result;
                if (!found)
                {
                    minio.MakeBucketAsync(new MakeBucketArgs().WithBucket(bucketName)).Wait();
                }

                minio.PutObjectAsync(new PutObjectArgs().WithBucket(bucketName).WithObject(objectName).WithFileName(filePath)).Wait();
                return true;
            }
            catch (Exception ex)
            {

                pLogger.INFO("Error occured while transfering the file");
                pLogger.EXCEPTION(ex);
                return false;
            }
        }

        private static void TimeLog(TimeSpan ts, string process, string fileName)
        {
            // Example: 1 minute 2.5 seconds is written as "00 hours 01 minutes 02 seconds 0500
            // milliseconds".
            pLogger.DEBUG(string.Format("File : {0} {1} Elapsed Time: {2:00} hours {3:00} minutes {4:00} seconds {5:0000} milliseconds", fileName, process, ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds));
        }
        /// <summary>
        /// Reset after logging is needed because Start on a stopped Stopwatch keeps adding to the
        /// earlier elapsed time, which would mix stages together.
        /// </summary>
        private static void StopWatch(string process, Stopwatch stopWatch, string fileName)
        {
            stopWatch.Stop();
            TimeSpan ts = stopWatch.Elapsed;
            TimeLog(ts, process, fileName);
            stopWatch.Reset();
        }

        /// <summary>
        /// Copies with overwrite enabled. Any exception is logged and returned as false, and the
        /// caller then ends the group.
        /// </summary>
        public static bool CopyFileToFolder(string source, string destination)
        {
            try
            {
                Directory.CreateDirectory(Edefter.Core.FileOperation.Utils.Constants.QueuedFolderPath);
                File.Copy(source, destination, true);
                return true;
            }
            catch (Exception ex)
            {
                pLogger.INFO("Error while copying the file to Temp Folder");
                pLogger.EXCEPTION(ex);
                return false;
            }
        }

        /// <summary>
        /// Extracts every entry next to the archive, overwriting existing files. It returns the
        /// path of the first entry, so only that entry is tracked.
        /// </summary>
        private static bool UnzipFile(FileInfo file, ref string extractedFilePath)
        {
            try
            {
                using (ZipFile zip = ZipFile.Read(file.FullName))
                {
                    zip.ExtractAll(file.DirectoryName, ExtractExistingFileAction.OverwriteSilently);
                    extractedFilePath = file.DirectoryName + "/" + zip[0].FileName;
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
        /// Returns false without throwing in every failure case: a wrong key length, a sent-before
        /// file (which also gets SENT status), a session error code, a failed key decryption or a
        /// rejected key post. Exceptions are logged and also give false.
        /// </summary>
        private static bool SendSessionKey(EDefterDbContext _db, FileProcess file, ref SessionResponse sessionResponse, ref string sessionKey)
        {
            try
            {
                sessionKey = GenerateAESKey();

                // GenerateAESKey turns 32 random bytes into hex, so any valid key is exactly 64
                // characters.
                if (!(sessionKey.Length == 64))
                    return false;

                // Any database or HTTP failure comes back as ErrorCode 1 and is caught by the
                // check below.
                sessionResponse = GetCertificateAndSessionIdAndS3Info(_db, file);

                if (sessionResponse.IsSentBefore)
                {
                    pLogger.INFO(string.Format("File {0} has already been sent to the server!", file.FileId));
                    DbManagement.UpdateFileStatus(_db, file.FileId, FILE_STATUS.SENT);
                    return false;
                }

                if (sessionResponse.ErrorCode != 0)
                {
                    pLogger.INFO(string.Format("session error code: {0} //  {1}   ", sessionResponse.ErrorCode, sessionResponse.ErrorDescription));
                    return false;
                }

                // The master-key RSA operation recovers the daily public key modulus from the
                // session certificate. An empty result is treated as a failure.
                var publicDailyKeyModulus = DecryptCertificate(sessionResponse.SessionCert);
                pLogger.INFO("decrypte certificate --> pubic daily key:" + publicDailyKeyModulus);

                if (string.IsNullOrEmpty(publicDailyKeyModulus))
                    throw new Exception("error while decrypting the certificate");

                // Throws if no FileDataPrep row exists for this file. The catch below turns that
                // into false.
                var counterSignature = _db.FileDataPrep.FirstOrDefault(x => x.FileId == file.FileId).CounterSignature;

                // The plaintext is a 14-character timestamp, then the 64-character key, then the
                // session id and the counter signature, with no separators.
                string orjText = string.Format("{0}{1}{2}{3}", DateTime.Now.ToString("yyyyMMddHHmmss"), sessionKey, sessionResponse.SessionId, counterSignature);

                string orjHex = pConvertor.AsciiToHex(orjText);

                var fixedLength = 480;
                // PadRight fills the hex string with 'F' up to 480 characters. Example: a
                // 400-character string gets 80 'F's. PadRight never shortens, so a longer string
                // is passed on unchanged.
                orjHex = (orjHex ?? "").PadRight(fixedLength, 'F');

                string encryptedText = EncryptText(orjHex, publicDailyKeyModulus);

                pLogger.INFO("encrypted text (datetime + session key + sessionId +berat) : " + encryptedText);

                bool isSuccessful = SendAESKeyAndSessionIdToHost(encryptedText, sessionResponse.SessionId);

                if (isSuccessful == false)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                pLogger.INFO("Error occured while Generating, Encrypting or Transferring AES key");

                pLogger.EXCEPTION(ex);
                return false;
            }
        }

        /// <summary>
        /// BitConverter writes the 32 bytes as "AB-CD-…". Removing the dashes leaves 64 uppercase
        /// hex characters, a 256-bit key.
        /// </summary>
        private static string GenerateAESKey()
        {
            RNGCryptoServiceProvider rNGCryptoServiceProvider = new RNGCryptoServiceProvider();
            byte[] random = new byte[32];
            rNGCryptoServiceProvider.GetBytes(random);
            return BitConverter.ToString(random).Replace("-", "");
        }

        /// <summary>
        /// Posts the encrypted key and session id as JSON to the SendKey endpoint and reports
        /// success only when the response's ErrorCode is 0.
        /// </summary>
        private static bool SendAESKeyAndSessionIdToHost(string encryptedText, string sessionId)
        {
            KeySendRequest keySendRequest = new KeySendRequest()
            {
                EncryptedText = encryptedText,
                SessionId = sessionId
            };

            string _ipPortURL = pUtil.GetConfigStr("EDEFTER_API_SWTICH_URL", "http://localhost:7889/EdefterApiSwitch");

            pLogger.INFO("\n");
            pLogger.INFO("SendKey Request Clear --> " + JsonConvert.SerializeObject(keySendRequest));

            string respJSON = pSender.HttpPostJson(_ipPortURL, "SendKey", JsonConvert.SerializeObject(keySendRequest));

            var keySendResponse = JsonConvert.DeserializeObject<KeySendResponse>(respJSON);

            pLogger.INFO("SendKey Response Clear --> " + JsonConvert.SerializeObject(keySendResponse));

            if (keySendResponse.ErrorCode == 0)
                return true;

            return false;
        }



        /// <summary>
        /// Opening for ReadWrite fails while another process holds an incompatible handle. Any
        /// failure counts as locked, including a missing file or denied access, and the exception
        /// is logged.
        /// </summary>
        public static bool IsFileLocked(FileInfo fileInfo)
        {
            try
            {
                using (FileStream stream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.ReadWrite))
                {

                }

                return false;
            }
            catch (IOException ex)
            {
                pLogger.EXCEPTION(ex);
                return true;
            }
            catch (Exception ex)
            {
                pLogger.EXCEPTION(ex);
                return true;
            }
        }

        /// <summary>
        /// The modulus is the daily key recovered by DecryptCertificate, and the exponent comes
        /// from the PGK_PUBLIC_EXPONENT setting. The result is the library's output after DeSign.
        /// </summary>
        private static string EncryptText(string text, string publicDailyKey)
        {
            //RSA Sifreleme..
            RSAResult objRSAKEys = new RSAResult();
            objRSAKEys.sbExponent = new StringBuilder(pUtil.GetConfigStr("PGK_PUBLIC_EXPONENT", ""));
            objRSAKEys.sbModulus = new StringBuilder(publicDailyKey);

            RSAStringEncryption objRSA = new RSAStringEncryption(text, objRSAKEys);

            objRSA.DeSign();

            return objRSA.output.ToString();
        }


        /// <summary>
        /// Uses the exponent and modulus from the PMK_PUBLIC_EXPONENT and PUBLIC_MASTER_KEY_MODULUS
        /// settings on the uppercased certificate. The first 32 characters of the output are
        /// dropped and the rest is the daily key modulus. An output shorter than 32 characters
        /// makes Substring throw.
        /// </summary>
        private static string DecryptCertificate(string sessionCert)
        {
            // RSA Decrypt.

            RSAResult objRSAKEys = new RSAResult();
            objRSAKEys.sbExponent = new StringBuilder(pUtil.GetConfigStr("PMK_PUBLIC_EXPONENT", ""));
            objRSAKEys.sbModulus = new StringBuilder(pUtil.GetConfigStr("PUBLIC_MASTER_KEY_MODULUS", ""));

            RSAStringEncryption objRSA = new RSAStringEncryption(sessionCert.ToUpper(), objRSAKEys);
            objRSA.DeSign();

            return objRSA.output.ToString().Substring(32);
        }

        /// <summary>
        /// Deletes each given file in turn. FileInfo.Delete does not throw for a missing file, and
        /// the extracted file is skipped when its path is empty. Any exception stops the remaining
        /// deletions and is only logged.
        /// </summary>
        private static void ClearFiles(FileInfo fileCompressedDest, FileInfo fileEncryptionDest, string headerFilePath, string packageFilePath, string copiedFilePath, string extractedPath)
        {
            try
            {
                FileInfo headerXMLFile = new FileInfo(headerFilePath);
                var packageInfo = new FileInfo(packageFilePath);
                var copiedFileInfo = new FileInfo(copiedFilePath);

                fileCompressedDest.Delete();
                fileEncryptionDest.Delete();
                headerXMLFile.Delete();
                packageInfo.Delete();
                copiedFileInfo.Delete();

                if (!string.IsNullOrEmpty(extractedPath))
                {
                    var extractedFileInfo = new FileInfo(extractedPath);
                    extractedFileInfo.Delete();
                }
            }
            catch (Exception ex)
            {
                pLogger.INFO("Error while deleting files");
                pLogger.EXCEPTION(ex);
            }
        }
        /// <summary>
        /// Deletes both directories recursively. If the first delete throws, the second is not
        /// attempted, and the error is only logged.
        /// </summary>
        private static void DeleteDirectories(string compressedDirPath, string encryptedDirPath)
        {
            try
            {
                DirectoryInfo compressedPath = new DirectoryInfo(compressedDirPath);
                DirectoryInfo encryptedPath = new DirectoryInfo(encryptedDirPath);
                compressedPath.Delete(true);
                encryptedPath.Delete(true);
            }
            catch (Exception ex)
            {
                pLogger.INFO("Error occured while deleting files");
                pLogger.EXCEPTION(ex);
            }
        }

        /// <summary>
        /// Requires a registered device, a config settings row and a FileDataPrep row for the file.
        /// It builds a GetSession request from them and posts it. Every exception becomes ErrorCode
        /// 1 with the exception message, so callers only need to check ErrorCode.
        /// </summary>
        private static SessionResponse GetCertificateAndSessionIdAndS3Info(EDefterDbContext _db, FileProcess file)
        {
            SessionResponse sessionResponse = new SessionResponse();
            try
            {
                var device = _db.Device.FirstOrDefault();
                if (device == null)
                    throw new Exception("Device has not been registered");

                var configSettings = _db.ConfigSettings.FirstOrDefault();
                if (configSettings == null)
                    throw new Exception("ConfigSettings Unfound");

                var fileDataprep = _db.FileDataPrep.Where(x => x.FileId == file.FileId).FirstOrDefault();
                if (fileDataprep == null)
                    throw new Exception(string.Format("File {0} Not found in db", file.FileId));

                SessionRequest sessionRequest = new SessionRequest()
                {
                    FileName = Path.GetFileName(file.FilePath),
                    FileUniqueId = fileDataprep.DocumentId,
                    MacAddress = device.MacAdress,
                    TaxPayerTaxNo = fileDataprep.TaxPayerTaxNo,
                    DeviceId = device.DeviceId,
                    EdefterVersion = configSettings.EdefterVersion.ToString(),
                    EdefterUpdaterVersion = configSettings.EdefterUpdaterVersion.ToString(),
                    LocalIpAddress = GetLocalIpAddress(),
                    PublicIpAddress = GetPublicIp(),
                    TaxPayerTitle = fileDataprep.TaxPayerTitle
                };

                string _ipPortURL = pUtil.GetConfigStr("EDEFTER_API_SWTICH_URL", "http://localhost:7889/EdefterApiSwitch");

                pLogger.INFO("\n");
                pLogger.INFO("GetSession Request Clear --> " + JsonConvert.SerializeObject(sessionRequest));

                var respJSON = pSender.HttpPostJson(_ipPortURL, "GetSession", JsonConvert.SerializeObject(sessionRequest));

                sessionResponse = JsonConvert.DeserializeObject<SessionResponse>(respJSON);

                pLogger.INFO("GetSession Response Clear --> " + JsonConvert.SerializeObject(sessionResponse));
            }
            catch (Exception ex)
            {
                sessionResponse.ErrorCode = 1;
                sessionResponse.ErrorDescription = ex.Message;
                pLogger.EXCEPTION(ex);
            }
            return sessionResponse;
        }

        /// <summary>
        /// headerFilePath is assigned before the write so that a write failure logs the real path.
        /// If building or serializing the header fails first, the log shows the path still empty.
        /// </summary>
        private static bool CreateHeaderXMLFile(FileInfo fileInfo, string rootPath, string fileHashValue, string sessionId, FileDataPrep fileDataprep, string sessionKey, ref string headerFilePath)
        {
            try
            {
                var headerXMLObj = PopulateHeaderObj(fileHashValue, fileDataprep, sessionId, sessionKey);

                var headerXMLString = headerXMLObj.SerializeToXml();

                if (string.IsNullOrEmpty(headerXMLString))
                    throw new Exception("Serializing data to XML has failed!");

                headerFilePath = rootPath + "/EncryptedFiles/HEADER_" + fileInfo.Name;

                File.WriteAllText(headerFilePath, headerXMLString, Encoding.UTF8);

                return true;
            }
            catch (Exception ex)
            {
                pLogger.INFO("Error occured while creating Header XML File of the file at " + headerFilePath);
                pLogger.EXCEPTION(ex);
                return false;
            }
        }

        /// <summary>
        /// Encrypts the clear file hash with the session key (AES, CBC, no padding) and stores both
        /// forms. The header hash is computed last because it reads fields that must already be
        /// filled.
        /// </summary>
        private static HeaderXML PopulateHeaderObj(string fileHashValue, FileDataPrep fileDataprep, string _sessionId, string _sessionKey)
        {
            var encryption = new AESStringEncryption(fileHashValue, _sessionKey, "00000000000000000000000000000000", PaddingMode.None, CipherMode.CBC);

            encryption.Encrypt();

            string encryptedHash = encryption.cryptedText;

            var xmlObj = new HeaderXML()
            {
                TaxPayerTitle = fileDataprep.TaxPayerTitle,
                TaxPayerTaxNo = fileDataprep.TaxPayerTaxNo,
                AccountantTitle = fileDataprep.AccountantTitle,
                DocumentId = fileDataprep.DocumentId,
                CreationDate = DateTime.Now.ToString("yyyyMMddHHmmss"),
                HashClear = fileHashValue,
                HashEncrypted = encryptedHash,
                SessionId = _sessionId,
                Donem = fileDataprep.Donem,
                SourceApplication = fileDataprep.SourceApplication
            };

            // The header hash covers the taxpayer title, tax number, creation date, accountant
            // title, document id and session id. It does not cover the file hashes, Donem or
            // SourceApplication.
            xmlObj.HeaderHash = CalculateHeaderHash(xmlObj);

            return xmlObj;
        }

        /// <summary>
        /// Adds both files at the root of a new zip and saves it to packageFilePath. Any exception
        /// is logged with file1's path and returned as false.
        /// </summary>
        private static bool PackFiles(string file1, string file2, string packageFilePath)
        {
            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    zip.AddFile(file1, "");
                    zip.AddFile(file2, "");
                    zip.Save(packageFilePath);
                }

                return true;
            }
            catch (Exception ex)
            {
                pLogger.INFO("Error occured while packing the pack for the file: " + file1);
                pLogger.EXCEPTION(ex);
                return false;
            }
        }

        /// <summary>
        /// The fields are concatenated without separators, with null fields adding nothing, and the
        /// result is hashed with SHA-256. CalculateStringHash returns an empty string instead of
        /// throwing.
        /// </summary>
        public static string CalculateHeaderHash(HeaderXML headerXML)
        {
            var concatenatedText = headerXML.TaxPayerTitle +
                                   headerXML.TaxPayerTaxNo +
                                   headerXML.CreationDate +
                                   headerXML.AccountantTitle +
                                   headerXML.DocumentId +
                                   headerXML.SessionId;

            return CalculateStringHash(concatenatedText);
        }

        /// <summary>
        /// Compresses with LZMA into destFileInfo. Exceptions are logged and returned as false,
        /// which the pipeline counts against TryCompressCount.
        /// </summary>
        private static bool CompressFile(FileInfo fileInfo, FileInfo destFileInfo)
        {
            try
            {
                var compress = new LzmaSdkCompress();

                compress.Compress(fileInfo, destFileInfo);

                return true;
            }
            catch (Exception ex)
            {
                pLogger.EXCEPTION(ex);
                return false;
            }
        }

        /// <summary>
        /// Sets hash to the SHA-256 of the file's contents. Exceptions are logged and returned as
        /// false, counted against TryCRCCount.
        /// </summary>
        private static bool CalculateFileHash(FileInfo file, ref string hash)
        {
            try
            {
                hash = new FileHash(file).SHA256();

                return true;
            }
            catch (Exception ex)
            {
                pLogger.EXCEPTION(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string when hashing throws, so callers get a value even on failure.
        /// </summary>
        public static string CalculateStringHash(string input)
        {
            string hash = string.Empty;

            try
            {
                hash = new StringHash(input).SHA256();
            }
            catch (Exception ex)
            {
                pLogger.EXCEPTION(ex);
            }

            return hash;
        }

        /// <summary>
        /// Returns the library's own Encrypt result, so a false from the library is a failure as
        /// well as a thrown exception.
        /// </summary>
        private static bool EncryptFile(FileInfo fileCompressedDest, FileInfo fileEncryptionDest, string sessionKey)
        {
            try
            {
                return new AESFileEncryption(fileCompressedDest, fileEncryptionDest, sessionKey, "00000000000000000000000000000000", PaddingMode.None, CipherMode.CBC).Encrypt();
            }
            catch (Exception ex)
            {
                pLogger.EXCEPTION(ex);
                return false;
            }
        }

        /// <summary>
        /// tryCountField names the counter to raise. Example with maxTryCount 3: counts 0, 1 and 2
        /// are raised, and at 3 the file gets PROCESSING_ERROR, which ends further retries.
        /// </summary>
        private static void CheckTryCount(EDefterDbContext _db, int fileId, int tryCount, int maxTryCount, string tryCountField)
        {
            pLogger.INFO(string.Format("File Process Pipeline Error in File ID: {0}", fileId));

            if (tryCount < maxTryCount)
            {
                DbManagement.UpdateFileTryCount(_db, fileId, tryCountField);
            }
            else
            {
                DbManagement.UpdateFileStatus(_db, fileId, FILE_STATUS.PROCESSING_ERROR);
            }
        }

        /// <summary>
        /// Runs only when no device is registered. It builds the Windows device record, registers
        /// it with the host and stores it locally only when the host returns ErrorCode 0. Otherwise
        /// it throws, which ends the pipeline run.
        /// </summary>
        internal static void RegisterDevice()
        {
                if (DbManagement.CheckIfDeviceIsNotRegistered())
                {
                    var device = CreateDeviceObj();

                    var registerDeviceResponse = ServiceManagement.RegisterDeviceInHost(device);

                    if (registerDeviceResponse.ErrorCode == 0)
                    {
                        RegisterDeviceInClient(device);
                    }
                    else
                    {
                        throw new Exception("Device has not been registered!");
                    }
                }
        }
        /// <summary>
        /// Same flow as RegisterDevice, but with the device record built from shell commands.
        /// </summary>
        internal static void RegisterDeviceForLinux()
        {
            if (DbManagement.CheckIfDeviceIsNotRegistered())
            {
                var device = CreateDeviceObjForLinux();

                var registerDeviceResponse = ServiceManagement.RegisterDeviceInHost(device);

                if (registerDeviceResponse.ErrorCode == 0)
                {
                    RegisterDeviceInClient(device);
                }
                else
                {
                    throw new Exception("Device has not been registered!");
                }
            }
        }

        /// <summary>
        /// Creates a new GUID on every call, so the id is stable only because the stored device is
        /// reused once registered. Config settings are read in a short-lived context of its own.
        /// GetMotherBoardId throws on a bad id, which stops registration.
        /// </summary>
        internal static Device CreateDeviceObj()
        {
            var localIp = GetLocalIpAddress();
            var publicIp = GetPublicIp();
            ConfigSettings configSettings;

            using (var _db = new EDefterDbContext())
            {
                configSettings = DbManagement.GetConfigSettings(_db);
            }

            return new Device()
            {
                DeviceId = Guid.NewGuid().ToString(),
                EdefterVersion = configSettings.EdefterVersion.ToString(),
                EdefterUpdaterVersion = configSettings.EdefterUpdaterVersion.ToString(),
                BaseBoard = ManagementObjectSearch("BaseBoard", "Product"),
                BIOSSerialNumber = ManagementObjectSearch("BIOS", "SerialNumber"),
                DiskDriveManufacturer = ManagementObjectSearch("DiskDrive", "Manufacturer"),
                DiskDriveSerialNumber = ManagementObjectSearch("DiskDrive", "SerialNumber"),
                OperatingSystemVersion = ManagementObjectSearch("OperatingSystem", "Version"),
                MacAdress = GetMotherBoardId(),
                LocalIpAddress = localIp,
                PublicIpAddress = publicIp,
                ProcessorId = ManagementObjectSearch("Processor", "ProcessorId"),
                InsertionDate = DateTime.Now,
                StatusId = (int)STATUS.ACTIVE
            };
        }
        public static string GetPublicIp()
        {
            try
            {
                return pUtil.GetConfigStr("DefaultPublicIp", "0.0.0.0");
            }
            catch (Exception)
            {
                pLogger.ERR("Couldn't get public ip address", "GetPublicIp");
                return pUtil.GetConfigStr("DefaultPublicIp", "0.0.0.0");
            }

        }

        public static string GetLocalIpAddress()
        {
            string ip = string.Empty;
            try
            {
                ManagementObjectSearcher s = new ManagementObjectSearcher("SELECT IPAddress FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'");
                foreach (var o in s.Get())
                {
                    var adapter = (ManagementObject)o;
                    string[] addresses = (string[])adapter["IPAddress"];
                    ip = addresses.FirstOrDefault(address => address.Contains('.'));
                    if (ip != null)
                        break;
                }

                return ip;
            }
            catch (Exception)
            {
                ip = "0.0.0.0";
                return ip;
            }
        }

        /// <summary>
        /// Fills only the fields that the shell commands below provide. Version, BIOS, disk
        /// manufacturer and IP fields stay unset. The commands rely on sudo access for dmidecode.
        /// </summary>
        internal static Device CreateDeviceObjForLinux()
        {
            var baseBoardCommand = "sudo dmidecode --string baseboard-product-name";
            var processorIdCommand = "sudo dmidecode | grep -w UUID | sed \"s/^.UUID\\: //g\"";
            // Reads the fifth field of the default route line, which is the interface name, and
            // prints that interface's hardware address from sysfs.
            var macAddressCommand = "cat /sys/class/net/$(ip route show default | awk '/default/ {print $5}')/address";

            var diskDriveSerialNumberCommand = "lsblk --nodeps -o serial -n";
            // Tries lsb_release first, then the release files, then uname, and keeps only the
            // first line of output.
            var operatingSystemVersionCommand = "( lsb_release -ds || cat /etc/*release || uname -om ) 2>/dev/null | head -n1";

            return new Device()
            {
                DeviceId = Guid.NewGuid().ToString(),
                BaseBoard = baseBoardCommand.Bash(),
                DiskDriveSerialNumber = diskDriveSerialNumberCommand.Bash(),
                OperatingSystemVersion = operatingSystemVersionCommand.Bash(),
                MacAdress = macAddressCommand.Bash(),
                ProcessorId = processorIdCommand.Bash(),
                InsertionDate = DateTime.Now,
                StatusId = (int)STATUS.ACTIVE
            };
        }

        /// <summary>
        /// Saves the device in a context of its own, separate from the caller's context.
        /// </summary>
        public static void RegisterDeviceInClient(Device device)
        {
            using (var _db = new EDefterDbContext())
            {
                _db.Add(device);

                _db.SaveChanges();

                pLogger.INFO("Device has been registered successfully in client");
            }
        }

        /// <summary>
        /// Queries Win32_ plus tableName, for example Win32_BIOS for ("BIOS", "SerialNumber"). It
        /// returns the property of the first object only. A null property makes ToString throw,
        /// which gives "", and so do no results or a failed query.
        /// </summary>
        public static string ManagementObjectSearch(string tableName, string propertyName)
        {
            try
            {
                using ManagementObjectSearcher s = new ManagementObjectSearcher("Select * from Win32_" + tableName);
                using ManagementObjectCollection results = s.Get();
                foreach (var queryObj in results)
                {
                    try
                    {
                        return queryObj[propertyName].ToString();
                    }
                    catch (Exception)
                    {
                        return "";
                    }
                }
            }
            catch (Exception)
            {
                pLogger.ERR("Management Object Search Problem. ////---  DeviceName:" + tableName + " -- DeviceInfo:" + propertyName, "ManagementObjectSearch");
                return "";
            }
            return "";
        }
        /// <summary>
        /// Strips dashes from the native id. An empty id, or one containing a long run of zeros, is
        /// rejected with an exception so that it cannot be registered as the device identity.
        /// </summary>
        public static string GetMotherBoardId()
        {
            pLogger.INFO("Getting  MotherBoard Started");
            var motherBoardId = GetMBId().Replace("-", "");
            pLogger.INFO("MotherBoard is equal to: " + motherBoardId);

            if (string.IsNullOrEmpty(motherBoardId) || motherBoardId.Contains("000000000000000000000000"))
                throw new Exception("problem when taking MotherBoardId");

            return motherBoardId;
        }

        /// <summary>
        /// Prefers the first Ethernet interface that is up and falls back to the first Wi-Fi
        /// interface that is up. PhysicalAddress.ToString gives hex digits without separators. If
        /// neither is found, it throws after logging.
        /// </summary>
        public static string GetMacAddress()
        {
            var macAddress = string.Empty;
            try
            {
                macAddress = NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                .Select(nic => nic.GetPhysicalAddress().ToString())
                .FirstOrDefault();

                if(string.IsNullOrEmpty(macAddress))
                    macAddress = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    .Select(nic => nic.GetPhysicalAddress().ToString())
                    .FirstOrDefault();
            }
            catch (Exception ex)
            {
                pLogger.ERR("problem when taking MacAddress", "GetMacAddress");
                pLogger.EXCEPTION(ex);
            }

            pLogger.INFO("MacAddress is equal to " + macAddress);

            if (string.IsNullOrEmpty(macAddress))
            {
                pLogger.ERR("MacAddress is Empty!!", "GetMacAddress");
                throw new Exception("MacAddress has not been retrieved successfully!");
            }

            return macAddress;
        }

        internal static bool CheckIfPathIsValid(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// Starts the fixed executable through the shell with the "runas" verb, which requests
        /// elevation on Windows. It throws when the file is missing.
        /// </summary>
        internal static void RunProcess()
        {
            string edefterAppPath = @"C:\AllPublish\e-DefterBildirim\EDefterApp\EdefterApp\EDefterApp.exe";

            if(!File.Exists(edefterAppPath))
            {
                throw new Exception("File does not exist");
            }

            ProcessStartInfo processStartInfo = new ProcessStartInfo(edefterAppPath);

            processStartInfo.UseShellExecute = true;

            processStartInfo.Verb = "runas";

            Process.Start(processStartInfo);
        }

        /// <summary>
        /// Names that start with "GIB-" must split into six dash-separated parts, and others into
        /// five. The last part is parsed as an integer, which drops leading zeros:
        /// "GIB-a-b-c-d-0012" gives "12". A wrong part count gives "". A non-numeric last part
        /// throws and is logged, and also gives "".
        /// </summary>
        public static string GetBranchNo(string fileName)
        {
            try
            {
                int idx = fileName.StartsWith("GIB-") ? 6 : 5;

                string[] fileNameParts = fileName.Split('-');
                if (fileNameParts.Length == idx)
                {
                    int branchNo = Convert.ToInt32(fileNameParts[idx - 1]);
                    return branchNo.ToString();
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                pLogger.ERR("Error occured while getting branch no from file name !", "GetBranchNo");
                pLogger.EXCEPTION(ex);
                return "";
            }
        }
    }
}
