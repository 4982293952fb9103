/*
 * Holds process-wide settings as static fields: temp and queue folders, XPath expressions for
 * signature values, size limits in megabytes, schema file names, and status texts for each queue
 * step. None of the fields is readonly, so any code can reassign them at runtime.
 */
using System.IO;
using System.Runtime.InteropServices;

namespace Edefter.Core.FileOperation.Utils
{
    public static class Constants
    {
        /// <summary>
        /// GetTempPath ends in a separator and GetDirectoryName drops it, so on Windows C:\Temp\
        /// becomes C:\Temp. On Linux the folder is fixed to /tmp.
        /// </summary>
        public static string TempFolderPath = RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "/tmp" : Path.GetDirectoryName(Path.GetTempPath());
        /// <summary>
        /// The join uses a forward slash on every platform, giving /tmp/eDefterQueue on Linux. The
        /// value is computed once at type initialisation, so reassigning TempFolderPath later
        /// leaves it unchanged.
        /// </summary>
        public static string QueuedFolderPath = TempFolderPath + "/eDefterQueue";
        /// <summary>
        /// The edefter: and ds: prefixes need namespace bindings in whatever XPath evaluator uses
        /// these expressions.
        /// </summary>
        public static string EdefterSignatureXpathInEdefter = "/edefter:defter/ds:Signature/ds:SignatureValue ";
        public static string EdefterSignatureXpathInOnayliBerat = "/edefter:berat/ds:SignatureValue ";
        /// <summary>
        /// Limits are whole megabytes: 200 for e-defter files and 10 for OnayliBerat files.
        /// </summary>
        public static int MaxEdefterFileSizeInMb = 200;
        public static int MaxOnayliBeratFileSizeInMb = 10;

        public static string TryTransferCount = "TryTransferCount";

        public static string EdefterBeratSchFileName = "edefter_berat.sch";
        public static string EdefterKebirSchFileName = "edefter_kebir.sch";
        public static string EdefterRaporSchFileName = "edefter_rapor.sch";
        public static string EdefterYemviyeSchFileName = "edefter_yevmiye.sch";

        /// <summary>
        /// Turkish status texts, one for each step from the start of validation, through duplicate,
        /// open, count, size, format, cross-check and counter-signature failures, to successful
        /// queueing.
        /// </summary>
        public static class QueueStep
        {
            public static string ValidationsStarted = "Validasyon işlemleri başladı";
            public static string FileDuplicate = "Dosya mükerrer";
            public static string PacketOpenError = "Paket açma sırasında hata olmuştur";
            public static string PacketCountError = "Paket birden fazla dosya içermektedir";
            public static string MaxSizeExceeded = "Maksimum dosya boyutu aşılmaktadır";
            public static string FileFormatError = "Dosya formatı geçerli değildir";
            public static string CaprazValidationError = "Çapraz doğrulama kontrolü hatalıdır";
            public static string CounterSignatureError = "Counter Signature doğrulama kontrolü hatalıdır";
            public static string FileAddedToTheQueueSuccessfully = "Dosya başarıyla kuyruğa eklenmiştir";
        }

    }
}
