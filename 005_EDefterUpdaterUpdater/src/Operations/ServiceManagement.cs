using EdefterUpdaterShared.Helper;
using EDefterUpdaterUpdater.Request;
using EDefterUpdaterUpdater.Response;
using Newtonsoft.Json;
using RalraTec;
using pL = RalraTec.pLogger;

namespace EDefterUpdaterUpdater.Operations
{
    public class ServiceManagement
    {
        public static ResponseAddUpdateNotification AddUpdateNotification(int isUpdateSuccess,string app,string appVersion)
        {
            RequestAddUpdateNotification request = new RequestAddUpdateNotification()
            {
                MacAddress = AppHelper.GetMotherBoardId(),
                UpdateStatusId = isUpdateSuccess,
                Application = app,
                AppVersion = appVersion
            };
            string URL = pUtil.GetConfigStr("EDEFTER_API_SWTICH_URL", "");
            string API = "AddUpdateNotification";
            pL.INFO(API + " Request clear--> " + JsonConvert.SerializeObject(request, Formatting.None));
            //Response from api
            ResponseAddUpdateNotification response = JsonConvert.DeserializeObject<ResponseAddUpdateNotification>(pSender.HttpPostJson(URL, API, JsonConvert.SerializeObject(request)));
            pL.INFO(API + " Response clear--> " + JsonConvert.SerializeObject(response, Formatting.None));
            return response;
        }
    }
}
