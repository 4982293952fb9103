/*
 * Each remote call the program makes is wrapped as a static method. The method builds a request
 * object, reads a base URL from configuration, posts the request as JSON to that URL plus a method
 * name, deserializes the reply into a typed response and logs both sides. Every call but
 * CallValidateSch goes through pSender.HttpPostJson. CallValidateSch uses a local helper with a
 * twenty-minute timeout and its own URL setting. CallSendInvalidFile is the one batch job: it
 * reports failed files and failed queue logs found in the database, and marks each one informed
 * when the server answers with error code zero.
 */
using EDefter.Request;
using EDefter.Response;
using Newtonsoft.Json;
using RalraTec;
using RalraTec.BaseEntities;
using EDefter.Enums;
using EDefter.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EDefter.Model;
using System.Net;

namespace EDefter.Operations
{
    public class ServiceManagement
    {

        /// <summary>
        /// Sends vkn as UserName together with the password hash exactly as the caller passed it,
        /// plus the device id.
        /// </summary>
        internal static ResponseCheckUser CheckUser(string vkn, string userPasswordHash, string deviceId)
        {
            var request = new RequestCheckUser()
            {
                UserName = vkn,
                UserPassword = userPasswordHash,
                DeviceId = deviceId
            };

            // There is no fallback URL here, unlike CallSendInvalidFile, so a missing setting
            // reaches pSender as an empty base.
            string urlController = pUtil.GetConfigStr("EDEFTER_API_SWTICH_URL", "");
            string method = "CheckIfUserExist";

            // The request log line carries only the name and device id, not the password hash.
            pLogger.INFO("CheckUser Request clear--> " + "UserName: " + request.UserName + ", DeviceId: " + request.DeviceId);

            var jsonResp = pSender.HttpPostJson(urlController, method, JsonConvert.SerializeObject(request));
            // Nothing here catches errors from the post or the deserialization; they reach the
            // caller unchanged.
            var resp = JsonConvert.DeserializeObject<ResponseCheckUser>(jsonResp);

            pLogger.INFO("CheckUser Response clear--> " + JsonConvert.SerializeObject(resp, Formatting.None));

            return resp;
        }


        /// <summary>
        /// Works in two passes, first error-processed files and then error queue logs. Each item
        /// gets its own DbContext, so each item's change is saved on its own by that context's
        /// SaveChanges.
        /// </summary>
        public static void CallSendInvalidFile()
        {
            try
            {

                List<FileProcess> listOfFiles = DbManagement.GetErrorProcessedFiles();

                foreach (FileProcess item in listOfFiles)
                {
                    using (EDefterDbContext _db = new EDefterDbContext())
                    {
                        // The null-conditional keeps a missing step row from throwing; the
                        // description is then sent as null.
                        string fileStepDescription = _db.FileStep.FirstOrDefault(x => x.FileStepId == item.FileStepId)?.FileStepDescription;

                        RequestInvalidFileTransfer requestData = new RequestInvalidFileTransfer
                        {
                            FileName = item.FileName,
                            FileStepId = item.FileStepId,
                            FileStepDescription = fileStepDescription,
                            InsertionDate = item.InsertionDate
                        };


                        // Unlike the other calls, this one has a non-empty built-in fallback URL,
                        // used when the setting is absent.
                        string urlController = pUtil.GetConfigStr("EDEFTER_API_SWTICH_URL", "http://localhost:7889/EdefterApiSwitch");
                        string method = "SendInvalidFile";

                        var jsonResp = pSender.HttpPostJson(urlController, method, JsonConvert.SerializeObject(requestData));
                        SendInvalidFileResponse response = JsonConvert.DeserializeObject<SendInvalidFileResponse>(jsonResp);

                        // An empty reply deserializes to null, and reading ErrorCode then throws.
                        // That ends both passes through the outer catch.
                        if (response.ErrorCode == 0)
                        {
                            // The row is fetched again through this context so the status change
                            // is tracked and saved by the SaveChanges below. If the row no longer
                            // exists, fileProcess is null and the assignment throws.
                            FileProcess fileProcess = _db.FileProcess.FirstOrDefault(x => x.FileId == item.FileId);
                            fileProcess.FileStatusId = (int)FILE_STATUS.MERKEZ_INFORMED;
                            fileProcess.IsMerkezInformed = (int)MERKEZ_INFORMED.TRUE;
                            _db.SaveChanges();

                        }
                        else
                        {
                            // A non-zero error code leaves the row unchanged; only this log line
                            // records the failure.
                            pLogger.INFO($"the file: {item.FileId} was not been informed successfully in the server.");
                        }
                    }

                }

                #region Queue Transfer

                #region Log Queue Transfer

                List<QueueLog> queueLogsToBeTransferred = DbManagement.GetErrorQueuedFiles();

                foreach (QueueLog queueLog in queueLogsToBeTransferred)
                {
                    using (EDefterDbContext _db = new EDefterDbContext())
                    {
                        // Queue logs carry no step id, so MERKEZ_ERROR_HANDLING is sent as the
                        // step id and the queue step text as the description. Only the file-name
                        // part of FilePath is sent.
                        RequestInvalidFileTransfer requestData = new RequestInvalidFileTransfer
                        {
                            FileName = new FileInfo(queueLog.FilePath).Name,
                            FileStepId = (int)FILE_STATUS.MERKEZ_ERROR_HANDLING,
                            FileStepDescription = queueLog.QueueStep,
                            InsertionDate = queueLog.InsertionDate,
                        };


                        string urlController = pUtil.GetConfigStr("EDEFTER_API_SWTICH_URL", "http://localhost:7889/EdefterApiSwitch");
                        string method = "SendInvalidFile";

                        var jsonResp = pSender.HttpPostJson(urlController, method, JsonConvert.SerializeObject(requestData));
                        SendInvalidFileResponse response = JsonConvert.DeserializeObject<SendInvalidFileResponse>(jsonResp);

                        if (response.ErrorCode == 0)
                        {
                            // The update goes through DbManagement using this context, with the
                            // same informed values as the file pass.
                            DbManagement.UpdateQueueLogFileStatus(_db, queueLog.QueueLogId, FILE_STATUS.MERKEZ_INFORMED, MERKEZ_INFORMED.TRUE);

                        }
                        else
                        {
                            pLogger.INFO("the file in queue : " + queueLog.FilePath + "  was not been informed successfully in the server.");
                        }
                    }

                }

                #endregion

                #endregion
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, so this timer callback never lets one escape, which
                // would bring the process down. Any items not yet reached are skipped for this
                // call.
                pLogger.EXCEPTION(ex);

            }
        }
        
        /// <summary>
        /// Sends the current and the new password hash; the log line carries only the user name.
        /// </summary>
        internal static ResponseBase CallUpdateUserPassInHost(string userName, string userPasswordHash, string newUserPasswordHash)
        {
            var request = new RequestUpdateUserPass()
            {
                UserName = userName,
                UserPassword = userPasswordHash,
                NewUserPassword = newUserPasswordHash
            };

            string urlController = pUtil.GetConfigStr("EDEFTER_API_SWTICH_URL", "");
            string method = "UpdateUserPass";

            pLogger.INFO(method + " Request clear--> " + "UserName: " + request.UserName);

            var jsonResp = pSender.HttpPostJson(urlController, method, JsonConvert.SerializeObject(request));
            var resp = JsonConvert.DeserializeObject<ResponseBase>(jsonResp);

            pLogger.INFO(method + " Response clear--> " + JsonConvert.SerializeObject(resp, Formatting.None));

            return resp;
        }

        /// <summary>
        /// Asks for entries since the last request date stored on the active ConfigSettings row.
        /// When none is stored, DateTime.MinValue is sent instead. The ref requestDate returns the
        /// local time taken right after the server replied, for the caller to use.
        /// </summary>
        internal static HostEdefterListServerResp CallGetHostEdefterList(EDefterDbContext _db,string macAddress, ref DateTime requestDate)
        {
            var lastRequestDate = _db.ConfigSettings.Where(x => x.StatusId == (int)STATUS.ACTIVE).Select(x => x.LastEdefterRequestDate).FirstOrDefault();

            var request = new RequestGetEdefterList()
            {
                MacAddress = macAddress,
                LastEdefterRequestDate = lastRequestDate ?? DateTime.MinValue
            };

            string urlController = pUtil.GetConfigStr("EDEFTER_API_SWTICH_URL", "");
            string method = "GetHostEdefterList";

            pLogger.INFO(method + " Request clear--> " + "MacAddress: " + request.MacAddress);

            var jsonResp = pSender.HttpPostJson(urlController, method, JsonConvert.SerializeObject(request));

            // This is assigned before deserializing, so the caller's requestDate changes even when
            // the line below throws.
            requestDate = DateTime.Now;

            var resp = JsonConvert.DeserializeObject<HostEdefterListServerResp>(jsonResp);

            // Only ErrorDescription is logged, not the returned list. A null resp throws here.
            pLogger.INFO(method + " Response clear--> " + resp.ErrorDescription);

            return resp;
        }

        /// <summary>
        /// Sends file paths rather than file contents, so the validation service must be able to
        /// read both paths itself. It uses the twenty-minute helper instead of pSender.
        /// </summary>
        internal static ResponseValidateXmlWithSch CallValidateSch(string schFilePath, string xmlPath)
        {
            using (EDefterDbContext _db = new EDefterDbContext())
            {
                var request = new RequestValidateXmlWithSch()
                {
                    SchFilePath = schFilePath,
                    XmlFilePath = xmlPath,
                    XmlFileName = Path.GetFileNameWithoutExtension(xmlPath)
                };

                string urlController = pUtil.GetConfigStr("SAXON_API_URL", "");
                string method = "ValidateXmlWithSch";

                pLogger.INFO("\n");
                pLogger.INFO(method + " Request clear--> " + JsonConvert.SerializeObject(request, Formatting.None));

                var jsonResp = HttpPostJsonExtendedTimeout(urlController, method, JsonConvert.SerializeObject(request));
                var resp = JsonConvert.DeserializeObject<ResponseValidateXmlWithSch>(jsonResp);

                pLogger.INFO(method + " Response clear--> " + JsonConvert.SerializeObject(resp, Formatting.None));

                return resp;
            }

        }

        private static string HttpPostJsonExtendedTimeout(string url, string method, string json)
        {
            // The target is base URL, a slash, then the method name.
            var request = WebRequest.Create(url + "/" + method) as HttpWebRequest;

            // Request Header
            request.ContentType = "application/json";
            // The timeout below is 20 × 60,000 = 1,200,000 ms. It applies to GetRequestStream and
            // GetResponse, not to reading the body.
            request.Method = "POST";

            // Timeout 20 dk
            request.Timeout = Convert.ToInt32(TimeSpan.FromMinutes(20).TotalMilliseconds);

            // Request Streaming
            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                // Disposing the writer before GetResponse closes the request stream, which
                // completes the body.
                streamWriter.Write(json);
            }

            // Response Streaming
            var webResponse = request.GetResponse() as HttpWebResponse;
            using (var sr = new StreamReader(webResponse.GetResponseStream()))
            {
                // GetResponse has already thrown WebException for non-success HTTP status codes or
                // a timeout, so only successful bodies are read here, as one string.
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// macAddress is sent in the UserName field of the request.
        /// </summary>
        internal static ResponseGetEdefterIntervalDate GetEdefterIntervalDate(string macAddress)
        {
            var request = new RequestGetEdefterIntervalDate()
            {
                UserName = macAddress
            };

            string urlController = pUtil.GetConfigStr("EDEFTER_API_SWTICH_URL", "");
            string method = "GetEdefterIntervalDate";

            pLogger.INFO(method + " Request clear--> " + JsonConvert.SerializeObject(request, Formatting.None));

            var jsonResp = pSender.HttpPostJson(urlController, method, JsonConvert.SerializeObject(request));
            var resp = JsonConvert.DeserializeObject<ResponseGetEdefterIntervalDate>(jsonResp);

            pLogger.INFO(method + " Response clear--> " + JsonConvert.SerializeObject(resp, Formatting.None));

            return resp;
        }

        /// <summary>
        /// The whole Device object is serialized into the request and is also written to the log in
        /// full.
        /// </summary>
        internal static ResponseRegisterDevice RegisterDeviceInHost(Device device)
        {
            var request = new RequestRegisterDevice()
            {
                Device = device
            };

            string urlController = pUtil.GetConfigStr("EDEFTER_API_SWTICH_URL", "");
            string method = "RegisterDevice";

            pLogger.INFO(method + " Request clear--> " + JsonConvert.SerializeObject(request, Formatting.None));

            var jsonResp = pSender.HttpPostJson(urlController, method, JsonConvert.SerializeObject(request));
            var resp = JsonConvert.DeserializeObject<ResponseRegisterDevice>(jsonResp);

            pLogger.INFO(method + " Response clear--> " + JsonConvert.SerializeObject(resp, Formatting.None));

            return resp;
        }


        /// <summary>
        /// Copies the prepared file's identifying fields into the request. DocumentId becomes
        /// FileUniqueId and TaxPayerTaxNo becomes Vkn.
        /// </summary>
        internal static ResponseCheckEdefterEligibity CheckEdefterEligibity(FileDataPrep fileDataprep)
        {
            var request = new RequestCheckEdefterEligibity()
            {
                DokumanTipi = fileDataprep.DokumanTipi.ToString(),
                Donemi = fileDataprep.Donem,
                FileUniqueId = fileDataprep.DocumentId,
                OlusturmaTarihi = fileDataprep.OlusturmaTarihi,
                TekilNo = fileDataprep.TekilNo,
                Vkn = fileDataprep.TaxPayerTaxNo
            };

            string urlController = pUtil.GetConfigStr("EDEFTER_API_SWTICH_URL", "");
            string method = "CheckEdefterEligibity";

            pLogger.INFO("\n");
            pLogger.INFO(method + " Request clear--> " + JsonConvert.SerializeObject(request, Formatting.None));

            var jsonResp = pSender.HttpPostJson(urlController, method, JsonConvert.SerializeObject(request));
            var resp = JsonConvert.DeserializeObject<ResponseCheckEdefterEligibity>(jsonResp);

            pLogger.INFO(method + " Response clear--> " + JsonConvert.SerializeObject(resp, Formatting.None));

            return resp;
        }


        /// <summary>
        /// Forwards the file name and counter signature unchanged and returns the server's verdict.
        /// </summary>
        internal static ResponseCheckCounterSignature CheckCounterSignature(string fileName,string counterSignature)
        {
            RequestCheckCounterSignature request = new RequestCheckCounterSignature()
            {
                CounterSignature = counterSignature,
                FileName = fileName

            };

            string urlController = pUtil.GetConfigStr("EDEFTER_API_SWTICH_URL", "");
            string method = "CheckCounterSignature";

            pLogger.INFO("\n");
            pLogger.INFO(method + " Request clear--> " + JsonConvert.SerializeObject(request, Formatting.None));

            var jsonResp = pSender.HttpPostJson(urlController, method, JsonConvert.SerializeObject(request));
            var resp = JsonConvert.DeserializeObject<ResponseCheckCounterSignature>(jsonResp);

            pLogger.INFO(method + " Response clear--> " + JsonConvert.SerializeObject(resp, Formatting.None));

            return resp;
        }

        /// <summary>
        /// Loads the entire file into memory and base64-encodes it, which grows it by about a
        /// third. For example, a 3,000,000-byte file becomes a 4,000,000-character string, before
        /// JSON overhead.
        /// </summary>
        internal static ResponseSendFile SendFile(FileInfo fileInfo)
        {
            var fileBytes = File.ReadAllBytes(fileInfo.FullName);
            var file64Based = Convert.ToBase64String(fileBytes);

            var request = new RequestSendFile
            {
                FileName = fileInfo.Name,
                Data = file64Based
            };

            string urlController = pUtil.GetConfigStr("EDEFTER_API_SWTICH_URL", "");
            string method = "SendFile";

            // Only the name is logged, which keeps the base64 data out of the log.
            pLogger.INFO(method + " Request clear--> 'FileName':  " + request.FileName);

            var jsonResp = pSender.HttpPostJson(urlController, method, JsonConvert.SerializeObject(request));
            var resp = JsonConvert.DeserializeObject<ResponseSendFile>(jsonResp);

            pLogger.INFO(method + " Response clear--> " + JsonConvert.SerializeObject(resp, Formatting.None));

            return resp;
        }

    }
}
