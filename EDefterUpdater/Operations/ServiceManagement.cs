/*
 * Talks to the remote update service through one JSON POST endpoint taken from config.
 * GetAppInfoFromHost fetches current versions, URLs, hashes and the allowed update hours, and lets
 * errors reach its caller. AddUpdateNotification reports each update result and logs errors
 * without rethrowing.
 */
using EDefterUpdater.Request;
using EDefterUpdater.Response;
using EdefterUpdaterShared.Helper;
using Newtonsoft.Json;
using RalraTec;
using System;

namespace EDefterUpdater.Operations
{
    public class ServiceManagement
    {
        /// <summary>
        /// Network or JSON errors propagate, and UpdateApp's catch ends that run.
        /// </summary>
        internal static ResponseGetAppInfo GetAppInfoFromHost()
        {
            RequestGetAppInfo request = new RequestGetAppInfo();
            // The config key is read as spelled; an empty default leaves the URL blank if the key
            // is absent.
            string edefterServiceUrl = pUtil.GetConfigStr("EDEFTER_API_SWTICH_URL", "");
            string methodName = "GetAppInfo";
            pLogger.INFO($"{methodName} Request clear--> {JsonConvert.SerializeObject(request, Formatting.None)}");

            string result = pSender.HttpPostJson(edefterServiceUrl, methodName, JsonConvert.SerializeObject(request));
            ResponseGetAppInfo response = JsonConvert.DeserializeObject<ResponseGetAppInfo>(result);
            pLogger.INFO($"{methodName} Response clear--> {JsonConvert.SerializeObject(response, Formatting.None)}");
            return response;
        }

        /// <summary>
        /// Called from finally blocks, so it catches everything itself; a failed report cannot turn
        /// a successful update into an exception.
        /// </summary>
        public static void AddUpdateNotification(int isUpdateSuccess, string app, string appVersion)
        {
            try
            {
                RequestAddUpdateNotification request = new RequestAddUpdateNotification
                {
                    MacAddress = AppHelper.GetMotherBoardId(),
                    UpdateStatusId = isUpdateSuccess,
                    Application = app,
                    AppVersion = appVersion
                };

                string edefterServiceUrl = pUtil.GetConfigStr("EDEFTER_API_SWTICH_URL", "");
                string methodName = "AddUpdateNotification";
                pLogger.INFO($"{methodName} Request clear--> {JsonConvert.SerializeObject(request, Formatting.None)}");

                string result = pSender.HttpPostJson(edefterServiceUrl, methodName, JsonConvert.SerializeObject(request));
                ResponseAddUpdateNotification response = JsonConvert.DeserializeObject<ResponseAddUpdateNotification>(result);
                pLogger.INFO($"{methodName} Response clear--> {JsonConvert.SerializeObject(response, Formatting.None)}");
            }
            catch (Exception ex)
            {
                pLogger.EXCEPTION(ex);
            }
        }
    }
}
