/*
 * Groups ledger file paths by name, checks each group and records it in the EDefter database
 * queue, and supplies the database helpers the rest of the program uses for files, queue logs,
 * users, devices and settings. AddToQueue builds a key from each file name and splits the groups
 * on the key's fourth segment into non-partial and partial sets. SendByGroup then takes each group
 * through classification, extraction, size, XML, cross-signature and counter-signature checks. A
 * QueueLog row per file, opened by InsertQueueLog and rewritten by UpdateQueueLog, tracks each
 * step. A group that gets through ends with FileProcess and FileDataPrep rows sharing one GroupId.
 * Methods that take an EDefterDbContext work in the caller's context; the others that reach the
 * database open and dispose their own.
 */
using Edefter.Core.FileOperation;
using Edefter.Core.FileOperation.Model;
using Edefter.Core.FileOperation.Utils;
using EDefter.Entities;
using EDefter.Enums;
using EDefter.Model;
using EDefter.Request;
using EDefter.Response;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using RalraTec;
using RalraTec.BaseEntities;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Linq;

namespace EDefter.Operations
{
    /// <summary>
    /// Holds only static members and keeps no state of its own, so every call depends only on its
    /// arguments, the database and the config values it reads.
    /// </summary>
    public class DbManagement
    {
        /// <summary>
        /// Entry point for one scan: non-partial groups are sent before partial ones, and each
        /// batch gets a fresh EDefterModel so the parse results of the two batches stay separate.
        /// The db, basePath and file list are passed through unchanged to the helpers.
        /// </summary>
        public static void AddToQueue(EDefterDbContext db, List<string> allFilesPath, int configId, string basePath)
        {
            var edefterFileOperation = new EdefterFileOperation();

            // An empty list returns before any grouping, so neither GetNonPartialFiles nor
            // GetPartialFiles runs.
            if (allFilesPath.Count <= 0)
            {
                pLogger.INFO("Klasörde hiç bir dosya bulunmamaktadır");
                return;
            }

            pLogger.INFO("\n");
            pLogger.DEBUG("allFilesPath: -->" + JsonConvert.SerializeObject(allFilesPath));

            // Building the groups parses every file name. A name that does not fit the
            // dash-separated layout throws here, outside SendByGroup's per-group catch, and so
            // ends the whole call.
            var nonPartialFiles = GetNonPartialFiles(allFilesPath);
            if (nonPartialFiles.Count > 0)
            {
                SendByGroup(db, basePath, edefterFileOperation, new EDefterModel(), nonPartialFiles);
            }

            var partialFiles = GetPartialFiles(allFilesPath);
            if (partialFiles.Count > 0)
            {
                // The missing-part check runs only for partial groups and can be turned off by
                // setting CheckMissingParts to anything other than 1; the default is 1.
                if (pUtil.GetConfigInt("CheckMissingParts", 1) == 1)
                    FileManagement.CheckMissingParts(partialFiles, db);

                SendByGroup(db, basePath, edefterFileOperation, new EDefterModel(), partialFiles);
            }
        }

        /// <summary>
        /// Handles each group in its own try block, so a failure in one group is logged and the
        /// loop moves on to the next. The eDefterInfo argument is filled by the ledger file's XML
        /// parse and is then replaced for the berat parse.
        /// </summary>
        private static void SendByGroup(EDefterDbContext db, string basePath, EdefterFileOperation edefterFileOperation, EDefterModel eDefterInfo, List<IGrouping<string, FileObj>> fileGroups)
        {
            foreach (var fileGroup in fileGroups)
            {
                // Both holders start as empty objects, so the finally block can read
                // ExtractedFilePath even when the group is skipped before any file is picked.
                // File.Exists returns false for a null path, so nothing is deleted in that case.
                FileObj edefterFile = new FileObj();
                FileObj onayliBeratFile = new FileObj();
                try
                {
                    pLogger.ERR("\n", "SendByGroup");
                    pLogger.INFO($"Group file kontrol ediliyor:{fileGroup?.Key}");
                    pLogger.DEBUG($"FILEGROUP FILES: {JsonConvert.SerializeObject(fileGroup)}");

                    // One GUID per group becomes the GroupId of both FileProcess rows, which links
                    // the ledger and its berat after they are queued.
                    var fileID = Guid.NewGuid();
                    string extractedFilePath = string.Empty;
                    // CheckEdefterGroup also sets FileType on the group's members. The two
                    // FirstOrDefault lookups below depend on that, so this call has to come first.
                    if (!CheckEdefterGroup(fileGroup))
                    {
                        continue;
                    }

                    edefterFile = fileGroup.FirstOrDefault(x => x.FileType.Equals(FILE_TYPE.EDEFTER));
                    onayliBeratFile = fileGroup.FirstOrDefault(x => x.FileType.Equals(FILE_TYPE.ONAYLI_BERAT));

                    pLogger.INFO($"Edefter Dosyası Klasör Yolu:{edefterFile.FilePath}");
                    pLogger.INFO($"Gib Onayli Berat Dosyası Klasör Yolu:{onayliBeratFile.FilePath}");

                    PopulateFileObj(edefterFile);
                    PopulateFileObj(onayliBeratFile);

                    // A file counts as queued only when a non-error FileProcess row has the same
                    // full path and the same last-write time. A file rewritten since it was queued
                    // is therefore processed again.
                    edefterFile.IsFileQueued = CheckIfFileQueued(db, edefterFile.FileInfo, out var edefterFileStepIsReady);
                    onayliBeratFile.IsFileQueued = CheckIfFileQueued(db, onayliBeratFile.FileInfo, out var onayliBeratFileStepIsReady);

                    // The group is skipped only when both files are already queued. The "already
                    // in queue" error is logged only when neither file has reached the File_Sent
                    // step. If just one file is queued, the group runs again.
                    if (edefterFile.IsFileQueued && onayliBeratFile.IsFileQueued)
                    {
                        if (!edefterFileStepIsReady && !onayliBeratFileStepIsReady)
                        {
                            pLogger.ERR("\n", "SendByGroup");
                            pLogger.ERR($"VKN ile olan Grup:{fileGroup?.Key} zaten kuyrukta!", "SendByGroup");
                        }

                        continue;
                    }

                    // InsertQueueLog returns the id of an existing active log for the same path,
                    // so a retried group keeps reusing its log rows instead of adding new ones.
                    edefterFile.QueueLogId = InsertQueueLog(db, Constants.QueueStep.ValidationsStarted, edefterFile.FilePath, FILE_STATUS.IN_PROGRESS);
                    onayliBeratFile.QueueLogId = InsertQueueLog(db, Constants.QueueStep.ValidationsStarted, onayliBeratFile.FilePath, FILE_STATUS.IN_PROGRESS);

                    bool isExtractionFailedAtPacketProcess = false;
                    // extractedFilePath is shared through ref by both extractions. It holds the
                    // ledger's path here and is overwritten by the berat extraction, so each
                    // result is copied into its own FileObj straight away.
                    edefterFile.IsExtractionSuccess = edefterFileOperation.ExtractFile(edefterFile.FileInfo, ref extractedFilePath, ref isExtractionFailedAtPacketProcess);
                    edefterFile.ExtractedFilePath = extractedFilePath;

                    if (!edefterFile.IsExtractionSuccess)
                    {
                        pLogger.ERR("\n", "SendByGroup");
                        pLogger.ERR("Extraction başarısız", "SendByGroup");

                        // The flag set by ExtractFile decides the recorded step: a failure during
                        // packet processing is stored as PacketCountError, any other failure as
                        // PacketOpenError.
                        if (isExtractionFailedAtPacketProcess)
                        {
                            UpdateQueueLog(db, edefterFile.QueueLogId, Constants.QueueStep.PacketCountError, FILE_STATUS.ADD_TO_QUEUE_ERROR);
                        }
                        else
                        {
                            UpdateQueueLog(db, edefterFile.QueueLogId, Constants.QueueStep.PacketOpenError, FILE_STATUS.ADD_TO_QUEUE_ERROR);
                        }

                        continue;
                    }

                    // The flag is reset so that a true value left by the ledger extraction cannot
                    // be read as a failure of the berat extraction.
                    isExtractionFailedAtPacketProcess = false;

                    onayliBeratFile.IsExtractionSuccess = edefterFileOperation.ExtractFile(onayliBeratFile.FileInfo, ref extractedFilePath, ref isExtractionFailedAtPacketProcess);
                    onayliBeratFile.ExtractedFilePath = extractedFilePath;

                    if (!onayliBeratFile.IsExtractionSuccess)
                    {
                        pLogger.ERR("\n", "SendByGroup");
                        pLogger.ERR("Extraction başarısız", "SendByGroup");

                        if (isExtractionFailedAtPacketProcess)
                        {
                            UpdateQueueLog(db, onayliBeratFile.QueueLogId, Constants.QueueStep.PacketCountError, FILE_STATUS.ADD_TO_QUEUE_ERROR);
                        }
                        else
                        {
                            UpdateQueueLog(db, onayliBeratFile.QueueLogId, Constants.QueueStep.PacketOpenError, FILE_STATUS.ADD_TO_QUEUE_ERROR);
                        }

                        continue;
                    }

                    // CheckFileSize rounds down to whole megabytes, and only a size strictly above
                    // the limit is an error.
                    var isEdefterFileSizeError = CheckFileSize(edefterFile.ExtractedFilePath, Constants.MaxEdefterFileSizeInMb);
                    if (isEdefterFileSizeError)
                    {
                        pLogger.ERR("\n", "SendByGroup");
                        pLogger.ERR("Dosyalardan biri çok büyük!", "SendByGroup");
                        UpdateQueueLog(db, edefterFile.QueueLogId, Constants.QueueStep.MaxSizeExceeded, FILE_STATUS.ADD_TO_QUEUE_ERROR);
                        // An oversized ledger stops the group only when CHECK_SIZE is 1, and the
                        // default is 0. Otherwise the error step is written and processing
                        // continues.
                        if (pUtil.GetConfigInt("CHECK_SIZE", 0) == 1)
                        {
                            continue;
                        }
                    }

                    // Unlike the ledger check, an oversized berat always ends the group, whatever
                    // the config says.
                    var isOnayliBeratFileSizeError = CheckFileSize(onayliBeratFile.ExtractedFilePath, Constants.MaxOnayliBeratFileSizeInMb);
                    if (isOnayliBeratFileSizeError)
                    {
                        pLogger.ERR("\n", "SendByGroup");
                        pLogger.ERR("Dosyalardan biri çok büyük!", "SendByGroup");
                        //merkeze bildirmeye gerek yok
                        UpdateQueueLog(db, onayliBeratFile.QueueLogId, Constants.QueueStep.MaxSizeExceeded, FILE_STATUS.ADD_TO_QUEUE_ERROR);

                        continue;
                    }

                    // XmlManagement.EdefterInfo fills the shared eDefterInfo through ref and also
                    // receives the queue log id and the context.
                    edefterFile.IsFileValid = XmlManagement.EdefterInfo(edefterFile.ExtractedFilePath, ref eDefterInfo, basePath, FILE_TYPE.EDEFTER, edefterFile.QueueLogId, db);
                    edefterFile.EdefterInfo = eDefterInfo;

                    // With CHECK_FORMAT left at its default of 0, an invalid file is logged and
                    // its queue log is set to the parser's error. If the group gets through, the
                    // success updates further down overwrite that error with the queued step.
                    if (!edefterFile.IsFileValid)
                    {
                        pLogger.ERR("\n", "SendByGroup");
                        pLogger.ERR($"Dosya Hatalı! :{edefterFile.FilePath}", "SendByGroup");
                        UpdateQueueLog(db, edefterFile.QueueLogId, eDefterInfo?.Error, FILE_STATUS.ADD_TO_QUEUE_ERROR);

                        if (pUtil.GetConfigInt("CHECK_FORMAT", 0) == 1)
                        {
                            continue;
                        }
                    }

                    // A new model is created before the berat parse. Reusing the ledger's model
                    // would let the berat parse write into the object that edefterFile.EdefterInfo
                    // still refers to.
                    eDefterInfo = new EDefterModel();
                    onayliBeratFile.IsFileValid = XmlManagement.EdefterInfo(onayliBeratFile.ExtractedFilePath, ref eDefterInfo, basePath, FILE_TYPE.ONAYLI_BERAT, onayliBeratFile.QueueLogId, db);
                    onayliBeratFile.EdefterInfo = eDefterInfo;

                    if (!onayliBeratFile.IsFileValid)
                    {
                        pLogger.ERR("\n", "SendByGroup");
                        pLogger.ERR($"Dosya Hatalı! :{onayliBeratFile.FilePath}", "SendByGroup");
                        UpdateQueueLog(db, onayliBeratFile.QueueLogId, eDefterInfo?.Error, FILE_STATUS.ADD_TO_QUEUE_ERROR);

                        if (pUtil.GetConfigInt("CHECK_FORMAT", 0) == 1)
                        {
                            continue;
                        }
                    }

                    // Compares the EdefterSignature values of the two parsed files. A mismatch
                    // marks both queue logs and stops the group only when CHECK_CROSS_VALIDATION
                    // is 1.
                    var isCrossValid = edefterFileOperation.CrossValidation(edefterFile.EdefterInfo.EdefterSignature, onayliBeratFile.EdefterInfo.EdefterSignature);
                    if (!isCrossValid)
                    {
                        pLogger.ERR("\n", "SendByGroup");
                        pLogger.ERR($"Cross Validation Failed! edefterSignature={edefterFile.EdefterInfo.EdefterSignature}  *********  onayliBeratSignature={onayliBeratFile.EdefterInfo.EdefterSignature}", "SendByGroup");
                        UpdateQueueLog(db, edefterFile.QueueLogId, Constants.QueueStep.CaprazValidationError, FILE_STATUS.ADD_TO_QUEUE_ERROR);
                        UpdateQueueLog(db, onayliBeratFile.QueueLogId, Constants.QueueStep.CaprazValidationError, FILE_STATUS.ADD_TO_QUEUE_ERROR);

                        if (pUtil.GetConfigInt("CHECK_CROSS_VALIDATION", 0) == 1)
                        {
                            continue;
                        }
                    }

                    // Sends the berat's file name and counter signature to the remote service. Any
                    // error code other than SUCCESS is recorded as either a duplicate at the
                    // centre or a signature failure.
                    var responseCounterSignature = ServiceManagement.CheckCounterSignature(onayliBeratFile.FileName, onayliBeratFile.EdefterInfo.CounterSignature);
                    if (responseCounterSignature.ErrorCode != (int)ERROR_CODE.SUCCESS)
                    {
                        if (responseCounterSignature.ErrorCode == (int)ERROR_CODE.FILE_DUPLICATE_IN_MERKEZ)
                        {
                            pLogger.ERR("\n", "SendByGroup");
                            pLogger.ERR("Dosya mükerrer ", "SendByGroup");
                            UpdateQueueLog(db, edefterFile.QueueLogId, Constants.QueueStep.FileDuplicate, FILE_STATUS.ADD_TO_QUEUE_ERROR);
                            UpdateQueueLog(db, onayliBeratFile.QueueLogId, Constants.QueueStep.FileDuplicate, FILE_STATUS.ADD_TO_QUEUE_ERROR);
                        }
                        else
                        {
                            pLogger.ERR("\n", "SendByGroup");
                            pLogger.ERR("Counter Signature doğrulaması başarısız! ", "SendByGroup");
                            UpdateQueueLog(db, edefterFile.QueueLogId, Constants.QueueStep.CounterSignatureError, FILE_STATUS.ADD_TO_QUEUE_ERROR);
                            UpdateQueueLog(db, onayliBeratFile.QueueLogId, Constants.QueueStep.CounterSignatureError, FILE_STATUS.ADD_TO_QUEUE_ERROR);
                        }

                        // Both counter-signature outcomes stop the group only when
                        // CHECK_COUNTER_SIGNATURE is 1. With the default of 0, a duplicate still
                        // goes on to be queued.
                        if (pUtil.GetConfigInt("CHECK_COUNTER_SIGNATURE", 0) == 1)
                        {
                            continue;
                        }
                    }

                    // Both files are stored at step File_Queued with status QUEUED under the same
                    // GroupId. The returned FileIds key the FileDataPrep rows inserted next.
                    var edefterFileId = InsertFileToDb(db, edefterFile.FilePath, edefterFile.CreationDate, edefterFile.ModificationDate, fileID);
                    var onayliBeratFileId = InsertFileToDb(db, onayliBeratFile.FilePath, onayliBeratFile.CreationDate, onayliBeratFile.ModificationDate, fileID);

                    InsertFileDataPrepToDb(db, edefterFile.EdefterInfo, edefterFileId);
                    InsertFileDataPrepToDb(db, onayliBeratFile.EdefterInfo, onayliBeratFileId);

                    // The two success updates replace any error step written by a check that did
                    // not stop the group.
                    UpdateQueueLog(db, edefterFile.QueueLogId, Constants.QueueStep.FileAddedToTheQueueSuccessfully, FILE_STATUS.QUEUED);
                    UpdateQueueLog(db, onayliBeratFile.QueueLogId, Constants.QueueStep.FileAddedToTheQueueSuccessfully, FILE_STATUS.QUEUED);

                    // Setting the logs to INACTIVE closes them. InsertQueueLog only reuses active
                    // logs, so a later scan of the same paths opens new ones, and GetQueueLogList
                    // no longer returns these.
                    UpdateQueueStatus(db, onayliBeratFile.QueueLogId, STATUS.INACTIVE);
                    UpdateQueueStatus(db, edefterFile.QueueLogId, STATUS.INACTIVE);

                    continue;
                }
                catch (Exception ex)
                {
                    // Any exception in the group, such as a failed lookup or a null model, is
                    // logged, and the loop continues with the next group.
                    pLogger.EXCEPTION(ex);
                    continue;
                }
                finally
                {
                    // Runs after every exit from the try, including each continue, so extracted
                    // copies are removed whether the group was queued or dropped.
                    DeleteFile(edefterFile.ExtractedFilePath);
                    DeleteFile(onayliBeratFile.ExtractedFilePath);
                }
            }
        }

        /// <summary>
        /// Removes the file only if it exists; a missing or null path is a no-op.
        /// </summary>
        private static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                FileInfo file = new FileInfo(path);
                file.Delete();
            }
        }

        /// <summary>
        /// Sorts the groups by the part number of each group's first file before filtering, so
        /// partial sets are handed on in ascending order of that part number.
        /// </summary>
        private static List<IGrouping<string, FileObj>> GetPartialFiles(List<string> filePaths)
        {
            return filePaths
                                    .Select(x => new FileObj
                                    {
                                        FilePath = x,
                                        FileName = Path.GetFileName(x),
                                        GroupKey = GetGroupKey(x),
                                        FileType = FILE_TYPE.UNDEFINED,
                                        PartNumber = GetPartNo(x)
                                    })
                                    .GroupBy(x => x.GroupKey)
                                    .OrderBy(x => x.First().PartNumber)
                                    .Where(x => x.Key.Split('-')[3] != "000000")
                                    .ToList();
        }

        private static string GetGroupKey(string filePath)
        {
            //GIB-MKL-Y-000000-1\
            //E-<VKN>-201911-Y-1.zip
            //E-<VKN>-201807-KB-UNCOMPRESSED.zip
            //E-<VKN>-201712-YB-UNCOMPRESS.zip
            //E-<VKN>-201910-Y-UNCOMPRESSED-1.zip
            int index = Path.GetFileName(filePath).StartsWith("GIB-") ? 1 : 0;

            string[] fileNames = Path.GetFileName(filePath).Split('-');

            string vkn = fileNames[index];
            string year = fileNames[index + 1];
            // Only the first character of this segment goes into the key. For a name split into A,
            // B, CD and X.zip the key is A-B-C-X.
            string endOfType = fileNames[index + 2].Substring(0, 1);
            string fileType = Path.GetFileNameWithoutExtension(fileNames[index + 3]);
            // A suffix is added only when the name has exactly index+5 segments. It is parsed as
            // an integer from the name without extension, so a suffix of 01 becomes -1 in the key,
            // and a non-numeric suffix throws FormatException.
            string appendix =  fileNames.Length == index + 5 ? $"-{Convert.ToInt32(Path.GetFileNameWithoutExtension(filePath).Split('-')[index + 4])}" : "";

            return vkn + "-" + year + "-" + endOfType + "-" + fileType + appendix;
        }

        private static int GetPartNo(string filePath)
        {
            // Uses the same "GIB-" offset as GetGroupKey so that both read the same segment.
            int index = Path.GetFileName(filePath).StartsWith("GIB-") ? 1 : 0;

            string[] fileNames = Path.GetFileName(filePath).Split('-');

            // Reads the sixth character of segment index+3 as a single digit. That segment must be
            // at least six characters long and have a digit there; otherwise Substring or Convert
            // throws.
            return Convert.ToInt32(fileNames[index + 3].Substring(5, 1));
        }

        private static List<IGrouping<string, FileObj>> GetNonPartialFiles(List<string> filePaths)
        {
            return filePaths
                                    .Select(x => new FileObj
                                    {
                                        FilePath = x,
                                        FileName = Path.GetFileName(x),
                                        GroupKey = GetGroupKey(x),
                                        FileType = FILE_TYPE.UNDEFINED,
                                        PartNumber = GetPartNo(x)
                                    })
                                    .GroupBy(x => x.GroupKey)
                                    .Where(x => x.Key.Split('-')[3] == "000000")
                                    .ToList();
        }

        public static List<QueueLog> GetQueueLogList(EDefterDbContext db)
        {
            // Returns only active logs, newest first by insertion date.
            return db.QueueLog.Where(x => x.StatusId == (int)STATUS.ACTIVE).OrderByDescending(x => x.InsertionDate).ToList();
        }

        /// <summary>
        /// Returns the id of the active log for this path when one exists. That existing log keeps
        /// its current step and status, so the queueStep and fileStatus arguments apply only to a
        /// new row.
        /// </summary>
        public static long InsertQueueLog(EDefterDbContext db, string queueStep, string filePath, FILE_STATUS fileStatus)
        {
            var existQueueLog = db.QueueLog.FirstOrDefault(x => x.StatusId == (int)STATUS.ACTIVE && x.FilePath == filePath);
            if (existQueueLog != null)
            {
                return existQueueLog.QueueLogId;
            }

            QueueLog queueLog = new QueueLog()
            {
                FilePath = filePath,
                QueueStep = queueStep,
                InsertionDate = DateTime.Now,
                ModificationDate = DateTime.Now,
                StatusId = (int)STATUS.ACTIVE,
                FileStatusId = (int)fileStatus
            };
            db.Add(queueLog);
            // The log is saved at once so that the database-generated QueueLogId is available for
            // the return value.
            db.SaveChanges();

            return queueLog.QueueLogId;
        }

        private static bool CheckFileSize(string path, int maxFileSize)
        {
            // Integer division gives whole megabytes rounded down: with a limit of 10, a 10.9 MB
            // file gives 10 and passes, while an 11.5 MB file gives 11 and fails. A missing file
            // makes the Length read throw.
            long fileSize = (new FileInfo(path).Length) / (1024 * 1024);

            pLogger.INFO($"file path: {path} ---- file size in mb:{fileSize}");
            if (fileSize > maxFileSize)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills the dates and FileInfo that CheckIfFileQueued and InsertFileToDb use later, so it
        /// must run before either of them.
        /// </summary>
        private static void PopulateFileObj(FileObj fileObj)
        {
            fileObj.CreationDate = File.GetCreationTime(fileObj.FilePath);
            fileObj.ModificationDate = File.GetLastWriteTime(fileObj.FilePath);
            fileObj.FileInfo = new FileInfo(fileObj.FilePath);
        }

        private static bool CheckZipExtension(EDefterDbContext db, string extension)
        {
            // True when an active, allowed ZipFormat row has this name, compared
            // case-insensitively.
            return db.ZipFormat.Any(x => x.ZipFormatName.Equals(extension, StringComparison.CurrentCultureIgnoreCase) && x.StatusId == (int)STATUS.ACTIVE && x.IsAllowed == (int)ISALLOWED.TRUE);
        }

        /// <summary>
        /// Returns only names that are both active and allowed, unlike GetZipFormatList, which also
        /// returns formats that are not allowed.
        /// </summary>
        public static List<string> GetSupportedZipExtensions(EDefterDbContext db)
        {
            return db.ZipFormat.Where(x => x.StatusId == (int)STATUS.ACTIVE && x.IsAllowed == (int)ISALLOWED.TRUE).Select(x => x.ZipFormatName).ToList();
        }

        /// <summary>
        /// Checks that a group is a complete set and labels its members. Any failure is thrown
        /// inside the try, logged and turned into false, so the caller just skips the group.
        /// </summary>
        public static bool CheckEdefterGroup(IGrouping<string, FileObj> fileGroup)
        {
            try
            {
                // A group must have exactly three files; more or fewer rejects it before any file
                // is classified.
                if (fileGroup.Count() != 3)
                {
                    throw new Exception($"File count is {fileGroup.Count()}. But it must be three");
                }

                // The ledger is the file that has no GIB prefix and whose third dash segment does
                // not end in B. The berat is any file whose third segment ends in B, and the GIB
                // file is the one with the prefix. A name with fewer than three segments throws
                // IndexOutOfRangeException, which the catch turns into false.
                var eDefter = fileGroup.FirstOrDefault(x => !x.FileName.StartsWith("GIB") && !x.FileName.Split('-')[2].EndsWith("B"));
                var berat = fileGroup.FirstOrDefault(x => x.FileName.Split('-')[2].EndsWith("B"));
                var onayLiBerat = fileGroup.FirstOrDefault(x => x.FileName.StartsWith("GIB"));

                if (eDefter != null)
                {
                    eDefter.FileType = FILE_TYPE.EDEFTER;
                }
                else
                {
                    throw new Exception($"eDefter  is missing in the group!");
                }

                if (berat != null)
                {
                    berat.FileType = FILE_TYPE.ONAYLI_BERAT;
                }
                else
                {
                    throw new Exception($"Berat  is missing in the group!");
                }

                if (onayLiBerat != null)
                {
                    // The GIB file gets its own type. SendByGroup only picks EDEFTER and
                    // ONAYLI_BERAT, so this file is checked for presence here and then left out of
                    // that flow.
                    onayLiBerat.FileType = FILE_TYPE.ONAYLI_BERAT_GIB;
                }
                else
                {
                    throw new Exception($"onayLi Berat  is missing in the group!");
                }

                return true;
            }
            catch (Exception ex)
            {
                pLogger.EXCEPTION(ex);
                return false;
            }
        }

        internal static string GetDeviceId()
        {
            using (EDefterDbContext db = new EDefterDbContext())
            {
                // Reads the first Device row regardless of its status and returns null when the
                // table is empty.
                return db.Device.FirstOrDefault()?.DeviceId;
            }
        }

        internal static string GetDeviceMacAddress()
        {
            using (EDefterDbContext db = new EDefterDbContext())
            {
                return db.Device.FirstOrDefault()?.MacAdress;
            }
        }

        internal static string GetMacAdress()
        {
            using (EDefterDbContext db = new EDefterDbContext())
            {
                return db.Device.FirstOrDefault()?.MacAdress;
            }
        }
        internal static bool CheckIfDeviceIsNotRegistered()
        {
            using (EDefterDbContext db = new EDefterDbContext())
            {
                // True only when the Device table has no rows at all, whatever their status.
                return db.Device.FirstOrDefault() == null;
            }
        }

        /// <summary>
        /// Finds the user by VKN and password hash, adds one to LoginCount and saves. No status
        /// filter is applied.
        /// </summary>
        internal static User UpdateLoginCount(string vkn, string userPasswordHash)
        {
            using (EDefterDbContext db = new EDefterDbContext())
            {
                var user = db.User.FirstOrDefault(x => x.VKN == vkn && x.UserPassword == userPasswordHash);


                user.LoginCount = user.LoginCount + 1;

                db.SaveChanges();

                return user;
            }
        }

        /// <summary>
        /// Merges host and client entries. A client entry whose FileName also appears in the host
        /// list is dropped, so the host version wins, and the merged list is sorted newest transfer
        /// date first.
        /// </summary>
        public static List<EdefterObj> UnionLists(List<EdefterObj> clientEdefterList, List<EdefterObj> readyHostEdefter)
        {
            // With an empty host list the client list is returned as it came in, not re-sorted.
            if (readyHostEdefter.Count == 0)
            {
                return clientEdefterList;
            }

            // The loop runs over a copy because entries are removed from clientEdefterList itself,
            // and removing from a List while enumerating it throws. The caller's list is changed
            // by these removals.
            var clientEdefterListCopy = clientEdefterList.ToList();
            foreach (var clientEdefter in clientEdefterListCopy)
            {
                var isExistInClient = readyHostEdefter.FirstOrDefault(x => x.FileName == clientEdefter.FileName) != null;
                if (isExistInClient)
                {
                    clientEdefterList.Remove(clientEdefter);
                }
            }

            return readyHostEdefter.Concat(clientEdefterList).OrderByDescending(x => x.FileTransferDate).ToList();
        }

        public static User GetUser(EDefterDbContext db)
        {
            // Returns the first active user, or null when there is none.
            return db.User.FirstOrDefault(x => x.StatusId == (int)STATUS.ACTIVE);
        }

        /// <summary>
        /// Replaces the whole Config table with the request's paths.
        /// </summary>
        public static void InsertEdefterPathList(RequestUpdateEdefterPath request)
        {
            using (EDefterDbContext db = new EDefterDbContext())
            {
                // The raw DELETE runs straight away, apart from the SaveChanges below, so the old
                // rows are gone before the new ones are written.
                db.Database.ExecuteSqlRaw("delete from Config");

                var configList = request.EdefterPathList.Select(a => new Config
                {
                    Path = a.EdefterPath.Path,
                    Description = a.EdefterPath.Description
                }).ToList();

                db.AddRange(configList);
                db.SaveChanges();
            }
        }
        /// <summary>
        /// Also reports through isEdefterFileReady whether the matched row is at step File_Sent.
        /// With no match, the lifted comparison of a null step with an int is false.
        /// </summary>
        static bool CheckIfFileQueued(EDefterDbContext db, FileInfo fileInfo, out bool isEdefterFileReady)
        {
            // A FileProcess row in FILE_ERROR status does not count, so a file that failed before
            // can be queued again.
            var file = db.FileProcess.FirstOrDefault(x => x.FilePath == fileInfo.FullName && x.ModificationDate == fileInfo.LastWriteTime && x.FileStatusId != (int)FILE_STATUS.FILE_ERROR);
            isEdefterFileReady = file?.FileStepId == (int)FILE_STEP.File_Sent;

            if (file != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The fileProcess passed in must be tracked by this db context; otherwise SaveChanges does
        /// not persist the new value.
        /// </summary>
        internal static void UpdateDelayedDays(EDefterDbContext db, FileProcess fileProcess, int delayedDays)
        {
            fileProcess.DelayedDays = delayedDays;
            db.SaveChanges();
        }

        /// <summary>
        /// Copies the parsed header fields into a FileDataPrep row tied to fileId. Any missing
        /// value becomes "NOT FOUND", and a missing document type becomes EDEFTER_TYPE.Other.
        /// </summary>
        private static void InsertFileDataPrepToDb(EDefterDbContext db, EDefterModel eDefter, int fileId)
        {
            var fileDataPrep = new FileDataPrep()
            {
                AccountantTitle = eDefter?.MuhasebeciBilgileri?.Unvan ?? "NOT FOUND",
                TaxPayerTaxNo = eDefter?.MukellefBilgileri?.VergiNo ?? "NOT FOUND",
                TaxPayerTitle = eDefter?.MukellefBilgileri?.Unvan ?? "NOT FOUND",
                DocumentId = eDefter?.DokumanBilgileri?.TekilNo ?? "NOT FOUND",
                FileId = fileId,
                CounterSignature = eDefter?.CounterSignature ?? "NOT FOUND",
                DokumanTipi = eDefter?.DokumanBilgileri?.EdefterType ?? EDEFTER_TYPE.Other,
                Donem = eDefter?.DokumanBilgileri?.Donemi ?? "NOT FOUND",
                TekilNo = eDefter?.DokumanBilgileri?.TekilNo ?? "NOT FOUND",
                OlusturmaTarihi = eDefter?.DokumanBilgileri?.OlusturmaTarihi ?? "NOT FOUND",
                SourceApplication = eDefter?.DokumanBilgileri?.KaynakUygulama ?? "NOT FOUND"
            };

            db.Add(fileDataPrep);
            db.SaveChanges();
        }

        /// <summary>
        /// Unlike GetDeviceId, this looks only at active devices and throws when there is none, so
        /// callers must handle the missing-registration case.
        /// </summary>
        internal static Device GetDevice()
        {
            using (EDefterDbContext db = new EDefterDbContext())
            {
                var device = db.Device.FirstOrDefault(x => x.StatusId == (int)STATUS.ACTIVE);

                if (device == null)
                {
                    throw new Exception("Device has not been registered");
                }

                return device;
            }
        }

        /// <summary>
        /// The inner joins mean a FileProcess row shows up only when it has both a FileDataPrep row
        /// and a matching FileStep.
        /// </summary>
        internal static List<EdefterObj> GetClientEdefterList(EDefterDbContext db)
        {
            var selectedList = from fileProcess in db.FileProcess
                               join fileDataPrep in db.FileDataPrep on fileProcess.FileId equals fileDataPrep.FileId
                               join fileStep in db.FileStep on fileProcess.FileStepId equals fileStep.FileStepId
                               select new EdefterObj
                               {
                                   // Period, type and branch number are all taken from the file
                                   // name without its extension, so they are only as reliable as
                                   // the naming layout.
                                   FileName = Path.GetFileNameWithoutExtension(fileProcess.FileName),
                                   TaxPayerTaxNo = fileDataPrep.TaxPayerTaxNo,
                                   TaxPayerTitle = fileDataPrep.TaxPayerTitle,
                                   FileStepDescription = fileStep.FileStepDescription,
                                   FileTransferDate = fileProcess.TransferDate,
                                   Donem = GetDonem(Path.GetFileNameWithoutExtension(fileProcess.FileName)),
                                   FileType = GetFileType(Path.GetFileNameWithoutExtension(fileProcess.FileName)),
                                   Status = fileProcess.FileStatusId == 0 ? "Pasif" : "Aktif",
                                   BranchNo = FileManagement.GetBranchNo(Path.GetFileNameWithoutExtension(fileProcess.FileName))
                               };

            return selectedList.ToList();
        }

        /// <summary>
        /// Returns the second dash segment of the name, or the third when the name starts with
        /// "GIB-". When the name has too few segments, "belirsiz" is returned instead of an
        /// exception.
        /// </summary>
        private static string GetDonem(string fileName)
        {
            try
            {
                int index = (fileName.StartsWith("GIB-")) ? 2 : 1;

                string[] fileNameParts = fileName.Split('-');
                return fileNameParts[index];
            }
            catch (Exception ex)
            {
                pLogger.ERR("failed at parsing donem ", "GetDonem");
                pLogger.EXCEPTION(ex);
                return "belirsiz";
            }

        }

        private static string GetFileType(string fileName)
        {
            try
            {
                // The type is the third dash segment, or the fourth after a "GIB-" prefix. This is
                // the same segment whose last character CheckEdefterGroup uses to spot a berat.
                int index = (fileName.StartsWith("GIB-")) ? 3 : 2;

                string[] fileNameParts = fileName.Split('-');

                string type = fileNameParts[index];

                // Each code is matched as the whole segment, ignoring case, so "KB" and "K" cannot
                // be confused. Any other code falls through to "belirsiz".
                if (type.Equals("KB", StringComparison.InvariantCultureIgnoreCase))
                {
                    return "Kebir beratı";
                }
                else
                if (type.Equals("K", StringComparison.InvariantCultureIgnoreCase))
                {
                    return "Kebir defteri";
                }
                else
                if (type.Equals("YB", StringComparison.InvariantCultureIgnoreCase))
                {
                    return "Yevmiye beratı";
                }
                else
                if (type.Equals("Y", StringComparison.InvariantCultureIgnoreCase))
                {
                    return "Yevmiye defteri";
                }
                else
                if (type.Equals("R", StringComparison.InvariantCultureIgnoreCase))
                {
                    return "Rapor defteri";
                }
                else
                if (type.Equals("RB", StringComparison.InvariantCultureIgnoreCase))
                {
                    return "Rapor beratı";
                }

                return "belirsiz";
            }
            catch (Exception ex)
            {
                pLogger.ERR("failed at getting file type", "GetFileType");
                pLogger.EXCEPTION(ex);
                return "belirsiz";
            }
        }

        internal static void UpdateZipFormatList(List<UpdateZipFormat> zipFormatList)
        {
            using (EDefterDbContext db = new EDefterDbContext())
            {
                // Sends one parameterised UPDATE per entry. Each statement runs at once on its
                // own, so entries before a failing one are already stored.
                foreach (var zipFormat in zipFormatList)
                {
                    string sql = "Update [ZipFormat] SET IsAllowed = {0} Where ZipFormatId = {1}";
                    db.Database.ExecuteSqlRaw(sql, zipFormat.IsAllowed, zipFormat.ZipFormatId);
                }
            }
        }

        /// <summary>
        /// Sets only VKN and the password hash; every other column is left at its default.
        /// </summary>
        internal static void InsertUser(string vkn, string userPasswordHash)
        {
            using (EDefterDbContext db = new EDefterDbContext())
            {
                var user = new User()
                {
                    VKN = vkn,
                    UserPassword = userPasswordHash
                };

                db.Add(user);
                db.SaveChanges();
            }
        }

        internal static List<ZipFormat> GetZipFormatList()
        {
            using (EDefterDbContext db = new EDefterDbContext())
            {
                // Filters on status only, so formats with IsAllowed false are included here.
                return db.ZipFormat.Where(x => x.StatusId == (int)STATUS.ACTIVE).ToList();
            }
        }

        internal static bool CheckClient(EDefterDbContext db)
        {
            return true;
        }

        /// <summary>
        /// Creates a FileProcess row at step File_Queued with all retry counters at zero. FileName
        /// is taken from the path, and the row's generated FileId is returned after the save.
        /// </summary>
        private static int InsertFileToDb(EDefterDbContext db, string filePath, DateTime creationDate, DateTime modifiedDate, Guid guid)
        {
            FileProcess fileProcess = new FileProcess()
            {
                FilePath = filePath,
                FileStepId = (int)FILE_STEP.File_Queued,
                ModificationDate = modifiedDate,
                CreationDate = creationDate,
                InsertionDate = DateTime.Now,
                TryCompressCount = 0,
                TryCRCCount = 0,
                TryEncryptCount = 0,
                TryLockedCount = 0,
                TryTransferCount = 0,
                GroupId = guid.ToString(),
                FileStatusId = (int)FILE_STATUS.QUEUED,
                TransferDate = DateTime.Now,
                StatusId = (int)STATUS.ACTIVE
            };

            fileProcess.FileName = Path.GetFileName(fileProcess.FilePath);

            db.Add(fileProcess);
            db.SaveChanges();

            pLogger.INFO("\n");
            pLogger.INFO($"File Id:{fileProcess.FileId}  //  File Path:{fileProcess.FilePath}  queued");
            return fileProcess.FileId;
        }

        internal static List<EdefterObj> GetReadyHostEdefter(EDefterDbContext db, List<ReadyHostEdefter> hostReadyEdefterList)
        {
            // Maps host-reported records to the same shape as GetClientEdefterList so that
            // UnionLists can merge them. Every host entry is shown with step text "Başarılı".
            return hostReadyEdefterList.Select(x => new EdefterObj
            {
                FileName = Path.GetFileNameWithoutExtension(x.FileName),
                FileStepDescription = "Başarılı",
                TaxPayerTaxNo = x.TaxPayerTaxNo,
                TaxPayerTitle = x.TaxPayerTitle,
                FileTransferDate = DateTime.Parse(x.InsertionDate),
                FilePath = x.FilePath,
                Donem = GetDonem(Path.GetFileNameWithoutExtension(x.FileName)),
                FileType = GetFileType(Path.GetFileNameWithoutExtension(x.FileName)),
                Status = x.Status,
                BranchNo = FileManagement.GetBranchNo(Path.GetFileNameWithoutExtension(x.FileName))
            }).ToList();
        }

        internal static ResponseBase CallUpdateUserPassInHost(string userName, string userPassword, string newUserPassword)
        {
            RequestUpdateUserPass request = new RequestUpdateUserPass()
            {
                UserName = userName,
                UserPassword = userPassword,
                NewUserPassword = newUserPassword
            };

            // The module URL comes from the UpdateUserPass config key and is empty when that key
            // is missing.
            string modulUrl = pUtil.GetConfigStr("UpdateUserPass", "");
            string methodUrl = "UpdateUserPass";

            // Only the user name is logged from the request, so both password fields stay out of
            // the log.
            pLogger.INFO("UpdateUserPass Request clear--> " + JsonConvert.SerializeObject(new { request.UserName }, Formatting.None));

            var merkezTransferResponse = pSender.HttpPostJson(modulUrl, methodUrl, JsonConvert.SerializeObject(request));
            var response = JsonConvert.DeserializeObject<ResponseBase>(merkezTransferResponse);

            pLogger.INFO("UpdateUserPass Response clear--> " + JsonConvert.SerializeObject(response, Formatting.None));

            return response;
        }

        /// <summary>
        /// Returns true when the file's CreationDate lies within both bounds, ends included. A null
        /// bound makes the lifted comparison false, so a missing start or end date always gives
        /// false.
        /// </summary>
        internal static bool IsEdefterBetweenIntervalDate(EDefterDbContext db, int fileId, DateTime? startDate, DateTime? endDate)
        {
            var result = db.FileProcess.FirstOrDefault(x => x.FileId == fileId);
            if (result.CreationDate >= startDate && result.CreationDate <= endDate)
            {
                return true;
            }

            return false;
        }

        internal static void UpdateLastEdefterRequestDate(EDefterDbContext db, DateTime requestDate)
        {
            // The statement has no WHERE clause, so it sets the date on every ConfigSettings row.
            var sql = "Update [ConfigSettings] SET LastEdefterRequestDate = {0}";
            db.Database.ExecuteSqlRaw(sql, requestDate);
        }

        internal static void InsertReadyHostEdefterListToDb(EDefterDbContext db, HostEdefterListServerResp hostEdefterList)
        {
            db.AddRange(hostEdefterList.HostReadyEdefterList);
            db.SaveChanges();
        }

        /// <summary>
        /// Changes the hash only for an active user whose VKN and current hash both match. When
        /// nothing matches, no row changes and no error is raised.
        /// </summary>
        internal static void UpdateUserPassInClient(string userName, string userPassword, string newPassword)
        {
            using (EDefterDbContext db = new EDefterDbContext())
            {
                string sql = "Update [User] SET UserPassword = {0} Where VKN = {1} and UserPassword = {2} and StatusId = 1";
                db.Database.ExecuteSqlRaw(sql, newPassword, userName, userPassword);
            }
        }

        /// <summary>
        /// True when at least one active user has this VKN and password hash.
        /// </summary>
        internal static bool CheckIfUserExist(string vkn, string userPasswordHash)
        {
            using (EDefterDbContext db = new EDefterDbContext())
            {
                var result = db.User.Where(x => x.StatusId == (int)STATUS.ACTIVE && x.VKN == vkn && x.UserPassword == userPasswordHash);
                if (result.Count() > 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Checks whether this row is the newest queued entry for its path. With one or no queued
        /// row it is true; otherwise it is true only when its ModificationDate equals the latest
        /// one. For example, with queued rows at 10:00 and 11:00, the 10:00 row gives false.
        /// </summary>
        public static bool CheckIfFileLastVersion(EDefterDbContext db, FileProcess file)
        {
            var fileProcessList = db.FileProcess.Where(x => x.FileStatusId == (int)FILE_STATUS.QUEUED & x.FilePath == file.FilePath);
            var lastFile = db.FileProcess.Where(x => x.FileStatusId == (int)FILE_STATUS.QUEUED & x.FilePath == file.FilePath)?.OrderByDescending(x => x.ModificationDate).FirstOrDefault()?.ModificationDate;

            if (fileProcessList.Count() <= 1)
            {
                return true;
            }
            else if (file.ModificationDate == lastFile)
            {
                return true;
            }

            return false;
        }

        public static List<Config> GetConfigList(EDefterDbContext db)
        {
            return db.Config.Where(x => x.StatusId == (int)STATUS.ACTIVE).ToList();
        }

        /// <summary>
        /// Returns a query that has not run yet; it executes when enumerated, so the db context
        /// must still be open then.
        /// </summary>
        public static IQueryable<FileProcess> GetQueuedFileList(EDefterDbContext db)
        {
            return db.FileProcess.Where(x => x.FileStatusId == (int)FILE_STATUS.QUEUED);
        }

        public static int GetQueueThreadWorkingIntervalTime()
        {
            using (EDefterDbContext db = new EDefterDbContext())
            {
                // With no active ConfigSettings row, FirstOrDefault yields null and reading the
                // property throws. The two getters below behave the same way.
                return db.ConfigSettings.FirstOrDefault(x => x.StatusId == (int)STATUS.ACTIVE).QueueThreadIntervalMinutes;
            }
        }

        public static int GetInvalidFileTransferIntervalMinutes()
        {
            using (EDefterDbContext db = new EDefterDbContext())
            {
                return db.ConfigSettings.FirstOrDefault(x => x.StatusId == (int)STATUS.ACTIVE).InvalidFileTransferIntervalMinutes;
            }
        }

        public static int GetTransferFileThreadWorkingIntervalTime()
        {
            using (EDefterDbContext db = new EDefterDbContext())
            {
                return db.ConfigSettings.FirstOrDefault(x => x.StatusId == (int)STATUS.ACTIVE).TransferFileThreadIntervalMinutes;
            }
        }

        public static FileDataPrep GetFileDataPrep(EDefterDbContext db, int fileId)
        {
            return db.FileDataPrep.FirstOrDefault(x => x.FileId == fileId);
        }

        public static ConfigSettings GetConfigSettings(EDefterDbContext db)
        {
            return db.ConfigSettings.FirstOrDefault(x => x.StatusId == (int)STATUS.ACTIVE);
        }

        /// <summary>
        /// Stamps LastCheckDate on the matching Config row. When no row matches, SaveChanges runs
        /// with nothing to write.
        /// </summary>
        private static void UpdateCheckLastDate(EDefterDbContext db, int configId)
        {
            var config = db.Config.FirstOrDefault(x => x.ConfigId == configId);
            if (config != null)
            {
                config.LastCheckDate = DateTime.Now;
            }
            db.SaveChanges();
        }

        /// <summary>
        /// tryCountField names an int property of FileProcess, such as "TryCRCCount" or
        /// "TryTransferCount". It is read and written through reflection, so a wrong name makes
        /// GetProperty return null and the call throw.
        /// </summary>
        public static void UpdateFileTryCount(EDefterDbContext db, int fileId, string tryCountField)
        {
            var file = db.FileProcess.FirstOrDefault(x => x.FileId == fileId);
            int tryCount = (int)file.GetType().GetProperty(tryCountField).GetValue(file);

            file.GetType().GetProperty(tryCountField).SetValue(file, tryCount + 1);

            db.SaveChanges();
        }

        public static void UpdateFileStatus(EDefterDbContext db, int fileId, FILE_STATUS fileStatus)
        {
            var file = db.FileProcess.FirstOrDefault(x => x.FileId == fileId);
            file.FileStatusId = (int)fileStatus;

            db.SaveChanges();
        }

        /// <summary>
        /// Changes only the step and leaves status and dates as they were; UpdateFile changes all
        /// three.
        /// </summary>
        public static void UpdateFileStep(EDefterDbContext db, int fileId, FILE_STEP fileStep)
        {
            var file = db.FileProcess.FirstOrDefault(x => x.FileId == fileId);
            file.FileStepId = (int)fileStep;

            db.SaveChanges();
        }

        /// <summary>
        /// Rewrites the step and file status of one log and stamps ModificationDate. SendByGroup
        /// calls this after each check on the same log, so the last call decides what is stored.
        /// </summary>
        public static void UpdateQueueLog(EDefterDbContext db, long queueLogId, string queueStep, FILE_STATUS fileStatus)
        {
            var queueLog = db.QueueLog.FirstOrDefault(x => x.QueueLogId == queueLogId);
            queueLog.QueueStep = queueStep;
            queueLog.FileStatusId = (int)fileStatus;
            queueLog.ModificationDate = DateTime.Now;
            db.SaveChanges();
        }

        public static void UpdateQueueStatus(EDefterDbContext db, long queueLogId, STATUS status)
        {
            var queueLog = db.QueueLog.FirstOrDefault(x => x.QueueLogId == queueLogId);
            queueLog.StatusId = (int)status;
            queueLog.ModificationDate = DateTime.Now;
            db.SaveChanges();
        }

        public static void UpdateQueueLogFileStatus(EDefterDbContext db, long queueLogId, FILE_STATUS fileStatus, MERKEZ_INFORMED merkezInformed)
        {
            var queueLog = db.QueueLog.FirstOrDefault(x => x.QueueLogId == queueLogId);
            queueLog.FileStatusId = (int)fileStatus;
            queueLog.ModificationDate = DateTime.Now;
            queueLog.IsMerkezInformed = (int)merkezInformed;
            db.SaveChanges();
        }

        /// <summary>
        /// Increments the named counter on the queue log and reports whether it now exceeds
        /// maxTryQueueCount. With a max of 3, a counter going from 3 to 4 returns true.
        /// </summary>
        public static bool UpdateQueueTryCount(EDefterDbContext db, long queueLogId, string tryCountField, int maxTryQueueCount)
        {
            var queueLog = db.QueueLog.FirstOrDefault(x => x.QueueLogId == queueLogId);
            int tryCount = (int)queueLog.GetType().GetProperty(tryCountField).GetValue(queueLog);
            tryCount++;
            queueLog.GetType().GetProperty(tryCountField)?.SetValue(queueLog, tryCount);

            db.SaveChanges();

            return tryCount > maxTryQueueCount;
        }

        /// <summary>
        /// Moves a file to the given step and stamps TransferDate with the current time.
        /// </summary>
        public static void UpdateFile(EDefterDbContext db, int fileId, FILE_STEP fileStep)
        {
            var file = db.FileProcess.FirstOrDefault(x => x.FileId == fileId);
            file.FileStepId = (int)fileStep;
            file.TransferDate = DateTime.Now;
            // FileStatusId receives the numeric value of STATUS.INACTIVE here, not a FILE_STATUS
            // member.
            file.FileStatusId = (int)STATUS.INACTIVE;

            db.SaveChanges();

        }

        public static List<PathDTO> GetPathList()
        {
            using (EDefterDbContext db = new EDefterDbContext())
            {
                return db.Config.Where(x => x.StatusId == (int)STATUS.ACTIVE).Select(x => new PathDTO
                {
                    Path = x.Path,
                    Description = x.Description
                }).ToList();
            }
        }

        /// <summary>
        /// Returns files that failed during processing and have not been reported to the centre
        /// yet.
        /// </summary>
        public static List<FileProcess> GetErrorProcessedFiles()
        {
            using (EDefterDbContext db = new EDefterDbContext())
            {
                return db.FileProcess.Where(x => x.FileStatusId == (int)FILE_STATUS.PROCESSING_ERROR && x.IsMerkezInformed == (int)MERKEZ_INFORMED.FALSE).ToList();
            }
        }

        /// <summary>
        /// Returns active queue logs that failed while being added to the queue and have not been
        /// reported to the centre yet. SendByGroup sets successful logs to INACTIVE, so they never
        /// appear here.
        /// </summary>
        public static List<QueueLog> GetErrorQueuedFiles()
        {
            using (EDefterDbContext db = new EDefterDbContext())
            {
                return db.QueueLog.Where(x => x.StatusId == (int)STATUS.ACTIVE && x.FileStatusId == (int)FILE_STATUS.ADD_TO_QUEUE_ERROR && x.IsMerkezInformed == (int)MERKEZ_INFORMED.FALSE).ToList();
            }
        }
    }
}
