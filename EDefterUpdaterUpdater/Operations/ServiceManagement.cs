/*
 * Reports the result of an update to a remote API. It builds a request from the motherboard id,
 * status, application name and version, posts it as JSON to a URL read from configuration, and
 * logs both the request and the response.
 */
using EdefterUpdaterShared.Helper;
using EDefterUpdaterUpdater.Request;
using EDefterUpdaterUpdater.Response;
using Newtonsoft.Json;
using RalraTec;

namespace EDefterUpdaterUpdater.Operations
{
    public class ServiceManagement
    {
        /// <summary>
        /// isUpdateSuccess is sent as the status id; Program passes 1 after a full update and 0
        /// otherwise.
        /// </summary>
        public static ResponseAddUpdateNotification AddUpdateNotification(int isUpdateSuccess,string app,string appVersion)
        {
            RequestAddUpdateNotification request = new RequestAddUpdateNotification()
            {
                MacAddress = AppHelper.GetMotherBoardId(),
                UpdateStatusId = isUpdateSuccess,
                Application = app,
                AppVersion = appVersion
            };
            string url = pUtil.GetConfigStr("EDEFTER_API_SWTICH_URL", "");
            string methodName = "AddUpdateNotification";
            // The request is logged before the post, so its payload is in the log even if the post
            // throws.
            pLogger.INFO(methodName + " Request clear--> " + JsonConvert.SerializeObject(request, Formatting.None));
            //Response from api
            ResponseAddUpdateNotification response = JsonConvert.DeserializeObject<ResponseAddUpdateNotification>(pSender.HttpPostJson(url, methodName, JsonConvert.SerializeObject(request)));
            pLogger.INFO(methodName + " Response clear--> " + JsonConvert.SerializeObject(response, Formatting.None));
            return response;
        }
    }
}
