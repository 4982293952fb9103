/*
 * Reads and writes the local JSON file that records installed versions and update flags.
 * CreateAppInfo seeds it from config when it is missing or empty; WriteToFile overwrites it whole;
 * GetPackageUrl reads a single URL back out of it.
 */
using EDefterUpdaterShared.DTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalraTec;
using System.Globalization;
using System.IO;

namespace EDefterUpdater.Operations
{
    public static class FileManagement
    {
        internal static void WriteToFile(string filePath, string input)
        {
            File.WriteAllText(filePath, input);
        }

        /// <summary>
        /// Seeding happens only on a missing or zero-length file, so an existing record, even a
        /// stale one, is never replaced here.
        /// </summary>
        internal static void CreateAppInfo(string path)
        {
            var isFileExist = File.Exists(path);
            var isFileEmpty = isFileExist && new FileInfo(path).Length == 0;
            
            if (!isFileExist || isFileEmpty)
            {
                // Invariant culture makes "1.0" parse as one point zero even where the system
                // locale uses a comma as the decimal separator.
                var edefterVersion = decimal.Parse(pUtil.GetConfigStr("EdefterVersion", "1.0"), CultureInfo.InvariantCulture);
                var edefterUpdaterVersion = decimal.Parse(pUtil.GetConfigStr("EdefterUpdaterVersion", "1.0"), CultureInfo.InvariantCulture);
                var edefterAppVersion = decimal.Parse(pUtil.GetConfigStr("EdefterAppVersion", "1.0"), CultureInfo.InvariantCulture);

                AppInfoDTO appInfoObj = new AppInfoDTO()
                {
                    EdefterUrl = "",
                    EdefterAppUrl = "",
                    EdefterUpdaterUrl = "",
                    EdefterUpdaterVersion = edefterUpdaterVersion,
                    EdefterVersion = edefterVersion,
                    EdefterAppVersion = edefterAppVersion,
                    EdefterHash = "",
                    EdefterUpdaterHash = "",
                    IsEdefterUpdated = true,
                    IsEdefterUpdaterUpdated = true,
                    IsEdefterAppUpdated = true,
                    EdefterFormAppUrl = "",
                    EdefterFormAppVersion = "",
                    IsEdefterFormUpdated = true,
                };

                File.WriteAllText(path, JsonConvert.SerializeObject(appInfoObj, Formatting.Indented));
            }
        }

        internal static string GetPackageUrl(string textFilePath)
        {
            string jsonText = File.ReadAllText(textFilePath);
            // Parsed dynamically, so only the EdefterUpdaterUrl property of the stored record is
            // read.
            dynamic result = JObject.Parse(jsonText);
            return result.EdefterUpdaterUrl;
        }

    }
}
