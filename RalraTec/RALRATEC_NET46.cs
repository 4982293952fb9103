/*
 * Defines string and size constants, a holder for a network connection and its message fields, and
 * logging helpers. Log._Write builds a timestamped line and sends it to the console, to an hourly
 * log file through Write2LogFile, or to both, depending on the LogType. ProLogger.StartLogger
 * starts the pLogger worker thread, pauses briefly, and then turns on its INF and DBG flags from
 * app settings.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Configuration;

namespace RalraTec
{
    public class HSM_MODE
    {
        public static string SIMULATOR = "SIMULATOR";
        public static string THALES = "THALES";
        public static string SAFENET = "SAFENET";
    }

    public class MK_TYPE
    {
        public static string AC = "109";
        public static string SMI = "209";
        public static string SMC = "309";
        public static string DN = "509";
        public static string CVC3 = "709";
        public static string KMC = "207";
    }

    public class NTW_MESSAGE
    {
        public NetworkStream stream = null;
        public TcpClient client = null;

        public string mqAddr;
        public string mqThr;
        public string recv;
        public string send;

        public MSG_PROTOCOL prot;
    }

    public class SIZE
    {
        /// <summary>
        /// Each value is its name's number times 1024; for example, K20 is 20 * 1024 = 20480.
        /// </summary>
        public static int K01 = 1024;
        public static int K02 = 2048;
        public static int K03 = 3072;
        public static int K04 = 4096;
        public static int K05 = 5120;
        public static int K06 = 6144;
        public static int K07 = 7168;
        public static int K08 = 8192;
        public static int K09 = 9216;
        public static int K10 = 10240;
        public static int K16 = 16384;
        public static int K20 = 20480;
        public static int K32 = 32768;
        public static int K40 = 40960;
        public static int K50 = 51200;
        public static int K64 = 65536;
    }

    #region LOG

    public class Log
    {
        public enum LogType
        {
            CONSOLE = 0,
            FILE = 1,
            CONSOLE_FILE = 2,
            CONSOLE_FILE_FLUSH = 3,
            CONSOLE_FILE_EVENT = 4,
            CONSOLE_FILE_DB = 5,
            EVENT = 10,
            TRACE = 20,
            DB = 30,
            ONLY_DESC = 99,
            NORMAL = 100
        };

        /// <summary>
        /// Passed to pUtil.GetConfigStr as the fallback for the LOG_FILE_PATH setting.
        /// </summary>
        public static string DEFAULT_LOG_FILE_PATH = "C:/Brivatra/Logs/";

        /// <summary>
        /// The path takes the form base/yyyyMMdd/folder/MachineName_yyyyMMdd_HH00.log, so each day
        /// gets its own directory and each hour its own file. A call at 14:37 writes to a name
        /// ending in "_1400.log".
        /// </summary>
        public static void Write2LogFile(string folder, string pLogData)
        {
            string pLogFile = "";

            try
            {
                /* default folder */
                if (string.IsNullOrEmpty(folder))
                    folder = "__StartUp";

                /* log file path */
                pLogFile = pUtil.GetConfigStr("LOG_FILE_PATH", DEFAULT_LOG_FILE_PATH);
                pLogFile += "/" + DateTime.Now.ToString("yyyyMMdd");
                pLogFile += "/" + folder;

                /* set log file directory */
                if (!Directory.Exists(pLogFile))
                    Directory.CreateDirectory(pLogFile);

                /* set log file */
                pLogFile += "/" + Environment.MachineName + "_" + DateTime.Now.ToString("yyyyMMdd_HH00") + ".log";

                /* write */
                TextWriter tw = new StreamWriter(pLogFile, true);
                // The writer was opened with append set to true, so lines already in this hour's
                // file are kept. Closing it releases the file for the next call.
                tw.WriteLine(pLogData);
                tw.Flush();
                tw.Close();
            }
            catch (Exception ex)
            {
                // Failures are only printed, so logging never throws to the caller.
                Console.WriteLine("Write2LogFile Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// The thread argument becomes the log subfolder, and an empty value falls back to
        /// "__StartUp". Each line reads time, then [sec][thread id], then &lt;severity&gt;, then
        /// [_FNC_], then the description.
        /// </summary>
        public static void _Write(string thread, string sec, string dsc, string severity, string _FNC_, LogType tLogType)
        {
            String pLogData = "";
            // The managed thread id is padded to four digits, so id 7 is written as "0007".
            try
            {
                /* time set */
                pLogData += DateTime.Now.ToString("HHmmss:fff");

                /* msg */
                pLogData += " | [" + sec + "][" + Thread.CurrentThread.ManagedThreadId.ToString().PadLeft(4, '0') + "]<" + severity + ">[" + _FNC_ + "] ";

                /* desc */
                pLogData += dsc;

                /* write */
                if (tLogType == LogType.CONSOLE)
                {
                    Console.WriteLine(pLogData);
                }
                else if (tLogType == LogType.FILE)
                {
                    Write2LogFile(thread, pLogData);
                }
                else if (tLogType == LogType.CONSOLE_FILE)
                {
                    Console.WriteLine(pLogData);
                    Write2LogFile(thread, pLogData);
                }
                else if (tLogType == LogType.ONLY_DESC)
                {
                    // ONLY_DESC writes the bare description without the time and tag prefix.
                    Console.WriteLine(dsc);
                    Write2LogFile(thread, dsc);
                }
                else
                {
                    // Every other LogType, including FLUSH, EVENT, TRACE, DB and NORMAL, is
                    // handled the same way as CONSOLE_FILE.
                    Console.WriteLine(pLogData);
                    Write2LogFile(thread, pLogData);
                }
            }
            catch { }
        }
    }

    #endregion

    #region ProLogger

    public class ProLogger
    {
        /// <summary>
        /// Returns P_OKK once the logger thread has started, or P_NOK if starting it or reading the
        /// settings throws.
        /// </summary>
        public static RESP StartLogger()
        {
            try
            {
                /* Thread Create */
                pLogger iLogger = new pLogger();
                // __Logger runs on its own thread and is given 50 ms to start before the flags are
                // read. The flags are set only when the setting is exactly "1"; any other value
                // leaves them as they were.
                Thread tLogger = new Thread(new ThreadStart(iLogger.__Logger));
                tLogger.Start();
                /* wait for log thread */
                Thread.Sleep(50);

                /* Log Trace */
                if (ConfigurationManager.AppSettings["ACTIVE_LOG_INF"] == "1")
                    pLogger.gActiveLogINF = true;

                /* Log Debug */
                if (ConfigurationManager.AppSettings["ACTIVE_LOG_DBG"] == "1")
                    pLogger.gActiveLogDBG = true;

                return RESP.P_OKK;
            }
            catch (Exception ex)
            {
                // The failure is reported through pLogger.ADD to both the console and the file.
                pLogger.ADD("D400098", "Exception.Message: " + ex.Message + "Exception.StackTrace: " + ex.StackTrace, "ERR", pUtil.method_name(), Log.LogType.CONSOLE_FILE);
                return RESP.P_NOK;
            }
        }
    }

    #endregion
}
