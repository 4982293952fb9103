/*
 * Reads a JSON text file from disk and deserializes it into an AppInfoDTO, which gives Program the
 * package URL, hash and version.
 */
using EDefterUpdaterShared.DTO;
using EdefterUpdaterShared.Helper;
using Newtonsoft.Json;
using System.IO;

namespace EDefterUpdaterUpdater.Operations
{
    public static class FileManagement
    {
        internal static AppInfoDTO GetAppInfo(string textFilePath)
        {
            string json = File.ReadAllText(textFilePath);
            return JsonConvert.DeserializeObject<AppInfoDTO>(json);
        }
    }
}
