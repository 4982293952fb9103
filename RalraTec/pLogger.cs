/*
 * Buffers log lines per thread in memory and drains them on a single worker loop to the console,
 * to hourly log files and to a remote logging service. Producers such as INF, DBG, ERR and EXC
 * start a task that formats a line in ADD. ADD then appends it, under LogQueueLock, to console,
 * staging, database or flushed-file buffers keyed by thread id. FLUSH moves a thread's staged text
 * into the flushed-file buffer, which the worker writes to files along with the database buffer.
 * __Logger must be running for queued text to reach any output: each pass copies and clears the
 * buffers under the lock, then writes them outside it. Setting doCloseFlag makes the worker drain
 * once more and stop.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Collections.Generic;


namespace RalraTec {
    public class pLogger
    {
        /// <summary>
        /// Polled by the __Logger loop; once set, the worker sleeps about 100 ms, does one more
        /// drain pass and exits.
        /// </summary>
        public static bool doCloseFlag = false;
        /// <summary>
        /// Set by the first __Logger call; a later call sees it, queues an error and returns
        /// instead of starting another loop.
        /// </summary>
        public static bool gIsStarted = false;
        /// <summary>
        /// Gate for INF, INF2, MID and INFO; when false those calls return without queuing
        /// anything. ERR, ERR2, EXC, EXC2 and EXCEPTION ignore both gates.
        /// </summary>
        public static bool gActiveLogINF = false;
        /// <summary>
        /// Gate for DBG, DBG2 and DEBUG, working the same way as the INF gate.
        /// </summary>
        public static bool gActiveLogDBG = false;
        /// <summary>
        /// Guards every read-modify-write of the four buffers below; Monitor locks are reentrant,
        /// so ADD, FLUSH and Append can take it while already holding it.
        /// </summary>
        public static object LogQueueLock = new object();
        /// <summary>
        /// Text waiting to be printed, per thread id; the worker takes and clears the whole
        /// dictionary each pass.
        /// </summary>
        private static ConcurrentDictionary<int, string> DictionaryConsole = new ConcurrentDictionary<int, string>();
        /// <summary>
        /// Per-thread staging for file output; the worker never reads it, and its text reaches
        /// files only after FLUSH moves it into DictionaryLogFile.
        /// </summary>
        private static ConcurrentDictionary<int, string> DictionaryThread = new ConcurrentDictionary<int, string>();
        /// <summary>
        /// Text routed by the database log types; the worker writes it to file and/or sends it
        /// remotely with kind 2.
        /// </summary>
        private static ConcurrentDictionary<int, string> DictionaryDB = new ConcurrentDictionary<int, string>();
        /// <summary>
        /// Flushed file text per thread, drained by the worker to WriteLog and/or the remote
        /// service with kind 1.
        /// </summary>
        private static ConcurrentDictionary<int, string> DictionaryLogFile = new ConcurrentDictionary<int, string>();
        /// <summary>
        /// Rotation state for WriteLog: the hour in which the size limit was last hit, the HHmm
        /// suffix of the current file, and whether that suffix overrides the default HH00. These
        /// are shared statics not guarded by LogQueueLock.
        /// </summary>
        private static string gLogFilePathHour = "";
        private static string gLogFilePathHourMinute = "";
        private static bool gUseNewPath = false;

        /// <summary>
        ///   WriteLog.
        /// </summary>
        public static bool WriteLog(string sData)
        {
            // 로그 폴더 , 로그 파일명, 문자. 
            string sLogDateTimePath = "", sFileName = "";
            DateTime dtNow;
            try
            {
                dtNow = System.DateTime.Now;
                // Empty input counts as success without touching the disk.
                if (string.IsNullOrEmpty(sData)) { return true; }

                // Files go under LOG_FILE_PATH/yyyyMMdd, so each day gets a new folder; with an
                // empty setting the path becomes "/" followed by the date.
                sLogDateTimePath = pUtil.GetConfigStr("LOG_FILE_PATH", "");   // LogFilePath
                sLogDateTimePath = sLogDateTimePath + "/" + dtNow.ToString("yyyyMMdd");
                if (!Directory.Exists(sLogDateTimePath)) Directory.CreateDirectory(sLogDateTimePath);
                // Leaving the hour in which a size rollover happened drops the override, so the
                // first write of each hour returns to the HH00 file. gLogFilePathHour starts
                // empty, so the first call takes the default name.
                if (gLogFilePathHour != dtNow.Hour.ToString().PadLeft(2, '0')) gUseNewPath = false;
                if (!gUseNewPath)
                {
                    gLogFilePathHourMinute = dtNow.Hour.ToString().PadLeft(2, '0') + "00";
                }
                // The file name is machine name, date and HHmm suffix; at 14:37 with no rollover
                // the suffix is 1400.
                sFileName = sLogDateTimePath + "/" + Environment.MachineName + "_" + dtNow.ToString("yyyyMMdd_") + gLogFilePathHourMinute + ".log";
               
                FileInfo fileInfo = new FileInfo(sFileName);
                if (fileInfo.Exists)
                {
                    // 파일이 10MB를 넘어가면 로그 경로 변경.
                    if (fileInfo.Length >= SIZE.K01 * 1000 * 10) // 10MB
                    {
                        // Once the current file reaches SIZE.K01 * 1000 * 10 bytes, writes switch
                        // to a file named after the current minute. Hitting the limit in the 1400
                        // file at 14:37 moves writes to the 1437 file, and later writes in hour 14
                        // keep using 1437 until that file also reaches the limit.
                        gUseNewPath = true;
                        gLogFilePathHour = dtNow.Hour.ToString().PadLeft(2, '0');
                        gLogFilePathHourMinute = gLogFilePathHour + dtNow.Minute.ToString().PadLeft(2, '0');
                        sFileName = sLogDateTimePath + "/" + Environment.MachineName + "_" + dtNow.ToString("yyyyMMdd_") + gLogFilePathHourMinute + ".log";
                    }
                }

                using TextWriter tw = new StreamWriter(sFileName, true);
                // The file is opened in append mode and closed on every call. A failed open or
                // write, for example on a locked file, is printed and the method returns false.
                tw.Write(sData);
                tw.Flush();
                tw.Close();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("[FLUSH]Write2Log Exception: " + ex.Message);
            }
            // Reached only after an exception; the text is not retried.
            return false;
        }

        public static bool WriteToConsole(String sData)
        {
            try
            {
                // Non-interactive processes, such as services, skip printing but still report
                // success.
                if (!Environment.UserInteractive) return true;
                Console.Write(sData);

                return true;
            }
            catch (Exception exc)
            {
                Console.WriteLine("[FLUSH]Write2Log Exception: " + exc.Message);
            }
            return false;
        }
        /// <summary>
        /// Moves thread iThrId's staged file text to the end of its DictionaryLogFile entry and
        /// empties the staging entry. This happens under LogQueueLock, so the worker's snapshot
        /// sees either none or all of the move. A thread with no staging entry is left alone.
        /// </summary>
        public static void FLUSH(int iThrId) {
            try {
                lock (LogQueueLock) {
                    if (!DictionaryThread.ContainsKey(iThrId)) return;
                    if (DictionaryLogFile.ContainsKey(iThrId)) DictionaryLogFile[iThrId] += DictionaryThread[iThrId];
                    else DictionaryLogFile.TryAdd(iThrId, DictionaryThread[iThrId]);

                    DictionaryThread[iThrId] = "";
                }
            } catch(Exception e) { Console.WriteLine("[FLUSH] Exception: " + e.Message); }
        }
        /// <summary>
        /// Same move, using the calling thread's id. Calls that queue through a task may not have
        /// staged their text yet when this runs.
        /// </summary>
        public static void FLUSH() {
            int iThrId = Thread.CurrentThread.ManagedThreadId;
            try {
                lock (LogQueueLock) {
                    if (!DictionaryThread.ContainsKey(iThrId)) return;
                    if (DictionaryLogFile.ContainsKey(iThrId)) DictionaryLogFile[iThrId] += DictionaryThread[iThrId];
                    else DictionaryLogFile.TryAdd(iThrId, DictionaryThread[iThrId]);

                    DictionaryThread[iThrId] = "";
                }
            }
            catch (Exception e) { Console.WriteLine("[FLUSH] Exception: " + e.Message); }
        }
        /// <summary>
        /// Takes the current thread's pending text out of the buffers and returns it in a map keyed
        /// by that one thread id. CONSOLE returns and blanks the console entry. FILE returns the
        /// staged text followed by the flushed text and deletes both entries. Any other type
        /// returns an empty string.
        /// </summary>
        public static Dictionary<int, string /* console, logfile first */> REMOVE(Log.LogType tLogType) {
            string removed = "";
            int iThrId = Thread.CurrentThread.ManagedThreadId;
            Dictionary<int, string> removedText = new Dictionary<int, string>();
            try {
                lock (LogQueueLock) {
                    if (!removedText.ContainsKey(iThrId)) removedText.Add(iThrId, "");
                    if (tLogType == Log.LogType.CONSOLE) {
                        // The indexers throw KeyNotFoundException when the thread has no entry;
                        // the catch prints it, and the map comes back with whatever was gathered
                        // so far, possibly empty.
                        removedText[iThrId] = DictionaryConsole[iThrId];
                        DictionaryConsole[iThrId] = "";  // Clear thread logs
                    } else if (tLogType == Log.LogType.FILE) {
                        removedText[iThrId] = DictionaryThread[iThrId];
                        // removed only receives the discarded value; the text was already copied
                        // above.
                        DictionaryThread.TryRemove (iThrId, out removed);
                        removedText[iThrId] += DictionaryLogFile[iThrId];
                        DictionaryLogFile.TryRemove(iThrId, out removed);
                    } else {
                    }
                }
            } catch(Exception e) { Console.WriteLine("[REMOVE] Exception: " + e.Message); }
            return removedText;
        }

        /// <summary>
        /// Appends log to the entry for iThrId, creating an empty entry if there is none. The ref
        /// is never reassigned, so any of the four static dictionaries can be passed.
        /// </summary>
        private static void Append(int iThrId, ref ConcurrentDictionary<int, string> Dictionary, string log) {
            try {
                // The read-modify-write below runs under LogQueueLock, like the worker's drain, so
                // appends from pool tasks and other threads are neither lost nor repeated.
                lock (LogQueueLock) {
                    if (!Dictionary.ContainsKey(iThrId)) Dictionary.TryAdd(iThrId, "");
                    // Bounds memory per thread: once an entry reaches SIZE.K64 * 10 characters,
                    // its oldest SIZE.K64 * 2 characters are dropped before appending. That leaves
                    // about 8 * SIZE.K64 of the newest text; dropped text is never written and may
                    // end mid-line.
                    if (Dictionary[iThrId].Length >= SIZE.K64 * 10) { // clear ..
                        Dictionary[iThrId] = Dictionary[iThrId].Substring(SIZE.K64 * 2);
                    }
                    Dictionary[iThrId] += log;
                }
            } catch (Exception e) { Console.WriteLine("[FLUSH] Exception: " + e.Message); }
        }
        /// <summary>
        /// Queues an info line when gActiveLogINF is set. The compiler fills fnc with the caller's
        /// member name, and the default type CONSOLE_FILE_FLUSH stages and flushes at once.
        /// </summary>
        public static void INF (string dsc,
            [System.Runtime.CompilerServices.CallerMemberName]  string fnc = "",
            Log.LogType lT = Log.LogType.CONSOLE_FILE_FLUSH) {
            try {
                if (!gActiveLogINF) return;

                // The id is read here, on the caller's thread, because the task runs on a pool
                // thread with a different ManagedThreadId; capturing it keeps the line in the
                // caller's bucket.
                int iThrId = Thread.CurrentThread.ManagedThreadId;
                // Fire-and-forget: lines from one thread can reach the buffers out of order, and
                // exceptions inside the task never reach this catch.
                Task.Factory.StartNew(() => ADD(iThrId, "INF0001", dsc, "INF", fnc, lT));
            } catch(Exception e) { Console.WriteLine("[FLUSH] Exception: " + e.Message); }
        }
        public static void INF2 (string format, object[] args = null,
            [System.Runtime.CompilerServices.CallerMemberName]  string fnc = "",
            Log.LogType lT = Log.LogType.CONSOLE_FILE_FLUSH) {
            try {
                if (!gActiveLogINF) return;

                int iThrId = Thread.CurrentThread.ManagedThreadId;
                // string.Format runs inside the task, so a format error faults the task and drops
                // the line instead of reaching this catch.
                Task.Factory.StartNew(() => ADD(iThrId, "INF0001", string.Format(format, args), "INF", fnc, lT));
            } catch (Exception e) { Console.WriteLine("[FLUSH] Exception: " + e.Message); }
        }
        public static void DBG (string dsc,
            [System.Runtime.CompilerServices.CallerMemberName]  string fnc = "",
            Log.LogType lT = Log.LogType.CONSOLE_FILE_FLUSH) {
            try { 
                // Same as INF, but gated by gActiveLogDBG and tagged DBG.
                if (!gActiveLogDBG) return;

                int iThrId = Thread.CurrentThread.ManagedThreadId;
                Task.Factory.StartNew(() => ADD(iThrId, "DBG0001", dsc, "DBG", fnc, lT));
            } catch(Exception e) { Console.WriteLine("[FLUSH] Exception: " + e.Message); }
        }
        /// string.Format (string format, object arg0, object arg1, object arg2);
        public static void DBG2 (string format, object[] args = null,
            [System.Runtime.CompilerServices.CallerMemberName]  string fnc = "",
            Log.LogType lT = Log.LogType.CONSOLE_FILE_FLUSH) {
            try {
                if (!gActiveLogDBG) return;

                int iThrId = Thread.CurrentThread.ManagedThreadId;
                Task.Factory.StartNew(() => ADD(iThrId, "DBG0001", string.Format(format, args), "DBG", fnc, lT));
            } catch (Exception e) { Console.WriteLine("[FLUSH] Exception: " + e.Message); }
        }
        /// <summary>
        /// Always queued, whatever the gates say, with type CONSOLE_FILE_DB. The line goes to the
        /// console, to the thread's staging buffer and to the database buffer, which the worker
        /// also writes to file. Nothing is flushed here, so the staged copy waits for a later FLUSH
        /// or the SIZE.K04 threshold in ADD.
        /// </summary>
        public static void ERR (string dsc,
            [System.Runtime.CompilerServices.CallerMemberName]  string fnc = "") {
            try {
                int iThrId = Thread.CurrentThread.ManagedThreadId;
                Task.Factory.StartNew(() => ADD(iThrId, "ERR0001", dsc, "ERR", fnc, Log.LogType.CONSOLE_FILE_DB));
            } catch (Exception e) { Console.WriteLine("[FLUSH] Exception: " + e.Message); }
        }
        public static void ERR2 (string format, object[] args = null,
            [System.Runtime.CompilerServices.CallerMemberName]  string fnc = "") {
            try {
                int iThrId = Thread.CurrentThread.ManagedThreadId;
                Task.Factory.StartNew(() => ADD(iThrId, "ERR0001", string.Format(format, args), "ERR", fnc, Log.LogType.CONSOLE_FILE_DB));
            } catch (Exception e) { Console.WriteLine("[FLUSH] Exception: " + e.Message); }
        }
        /// <summary>
        /// A null exception logs nothing. Otherwise the exception's message and stack trace follow
        /// the description on their own lines, routed like ERR.
        /// </summary>
        public static void EXC (string dsc, Exception exc,
            [System.Runtime.CompilerServices.CallerMemberName]  string fnc = "") {
            try {
                if (exc == null) return;
                int iThrId = Thread.CurrentThread.ManagedThreadId;
                Task.Factory.StartNew(() => ADD(iThrId, "EXC0001", dsc +
                "\n{exp.msg: " + exc.Message + "}" +
                "\n{exp.stack: " + exc.StackTrace + "}", "EXC", fnc, Log.LogType.CONSOLE_FILE_DB));
            } catch (Exception e) { Console.WriteLine("[FLUSH] Exception: " + e.Message); }
        }
        /// <summary>
        /// Same as EXC, with a formatted description; the format is applied inside the task.
        /// </summary>
        public static void EXC2 (Exception exc, string format, object[] args = null,
            [System.Runtime.CompilerServices.CallerMemberName]  string fnc = "") {
            try {
                if (exc == null) return;
                int iThrId = Thread.CurrentThread.ManagedThreadId;
                Task.Factory.StartNew(() => ADD(iThrId, "EXC0001", string.Format(format, args) +
                "\n{exp.msg: " + exc.Message + "}" +
                "\n{exp.stack: " + exc.StackTrace + "}", "EXC", fnc, Log.LogType.CONSOLE_FILE_DB));
            } catch (Exception e) { Console.WriteLine("[FLUSH] Exception: " + e.Message); }
        }
        public static void ADD(int iThrId, string sec, String dsc, string severity, string _FNC_, Log.LogType tLogType) {
            string sQueueLog = "";
            try {
                sQueueLog += DateTime.Now.ToString("HHmmss:fff");
                // Line layout: thread 7 logging "ready" from Run at 14:03:05.042 gives "140305:042
                // | [0007]<INF>[Run] ready" plus a newline.
                sQueueLog += " | [" + iThrId.ToString().PadLeft(4, '0') + "]<" + severity + ">[" + _FNC_ + "] ";
                sQueueLog += dsc;
                sQueueLog += "\n";

                // CONSOLE only prints, FILE only stages for file, and DB only queues for the
                // database. The combined types add to several buffers, and the FLUSH variant moves
                // the staged text to the file queue right away.
                if (tLogType == Log.LogType.CONSOLE) {
                    lock (LogQueueLock) { Append(iThrId, ref DictionaryConsole, sQueueLog); }
                }
                else if(tLogType == Log.LogType.FILE) {
                    Append(iThrId, ref DictionaryThread, sQueueLog);
                }
                else if (tLogType == Log.LogType.DB) {
                    Append(iThrId, ref DictionaryDB, sQueueLog);
                }
                else if (tLogType == Log.LogType.CONSOLE_FILE) {
                    Append(iThrId, ref DictionaryConsole, sQueueLog);
                    Append(iThrId, ref DictionaryThread, sQueueLog);
                }
                else if (tLogType == Log.LogType.CONSOLE_FILE_FLUSH) {
                    Append(iThrId, ref DictionaryConsole, sQueueLog);
                    Append(iThrId, ref DictionaryThread, sQueueLog);
                    FLUSH (iThrId);
                }
                else if (tLogType == Log.LogType.CONSOLE_FILE_DB) {
                    Append(iThrId, ref DictionaryConsole, sQueueLog);
                    Append(iThrId, ref DictionaryThread, sQueueLog);
                    Append(iThrId, ref DictionaryDB, sQueueLog);
                }
                else if (tLogType == Log.LogType.ONLY_DESC) {
                    lock (LogQueueLock) {
                        Append(iThrId, ref DictionaryConsole, dsc);
                        Append(iThrId, ref DictionaryThread, dsc);
                    }
                } else {
                    // _CONSOLE (default)
                    lock (LogQueueLock) {
                        Append(iThrId, ref DictionaryConsole, dsc);
                        Append(iThrId, ref DictionaryThread, dsc);
                    }
                }
                lock (LogQueueLock) { 
                    // Staged text longer than SIZE.K04 characters is flushed even for types that
                    // do not flush, so FILE and CONSOLE_FILE lines reach disk in batches.
                    if (DictionaryThread.ContainsKey(iThrId) && DictionaryThread[iThrId].Length > SIZE.K04) FLUSH(iThrId);
                }
            }
            catch (Exception e) {
                Console.WriteLine("[ADD] Exception: " + e.Message);
                // Formatting or routing errors are printed and the line is discarded.
                return; //Finally will still run
            } finally {
                
            }
        }
        /// <summary>
        /// Synchronous variant that uses the current thread's id instead of a captured one; routing
        /// and the SIZE.K04 flush rule match the overload above.
        /// </summary>
        public static void ADD(string sec, String dsc, string severity, string _FNC_, Log.LogType tLogType) {
            string sQueueLog = "";
            int iThrId = 0;
            try {
                iThrId = Thread.CurrentThread.ManagedThreadId;
                sQueueLog += DateTime.Now.ToString("HHmmss:fff");
                sQueueLog += " | [" + iThrId.ToString().PadLeft(4, '0') + "]<" + severity + ">[" + _FNC_ + "] ";
                sQueueLog += dsc;
                sQueueLog += "\n";

                if (tLogType == Log.LogType.CONSOLE) {
                    lock (LogQueueLock) { Append(iThrId, ref DictionaryConsole, sQueueLog); }
                }
                else if(tLogType == Log.LogType.FILE) {
                    Append(iThrId, ref DictionaryThread, sQueueLog);
                }
                else if (tLogType == Log.LogType.DB) {
                    Append(iThrId, ref DictionaryDB, sQueueLog);
                }
                else if (tLogType == Log.LogType.CONSOLE_FILE) {
                    Append(iThrId, ref DictionaryConsole, sQueueLog);
                    Append(iThrId, ref DictionaryThread, sQueueLog);
                }
                else if (tLogType == Log.LogType.CONSOLE_FILE_FLUSH) {
                    Append(iThrId, ref DictionaryConsole, sQueueLog);
                    Append(iThrId, ref DictionaryThread, sQueueLog);
                    FLUSH (iThrId);
                }
                else if (tLogType == Log.LogType.CONSOLE_FILE_DB) {
                    Append(iThrId, ref DictionaryConsole, sQueueLog);
                    Append(iThrId, ref DictionaryThread, sQueueLog);
                    Append(iThrId, ref DictionaryDB, sQueueLog);
                }
                else if (tLogType == Log.LogType.ONLY_DESC) {
                    lock (LogQueueLock) {
                        Append(iThrId, ref DictionaryConsole, dsc);
                        Append(iThrId, ref DictionaryThread, dsc);
                    }
                } else {
                    // _CONSOLE (default)
                    lock (LogQueueLock) {
                        Append(iThrId, ref DictionaryConsole, dsc);
                        Append(iThrId, ref DictionaryThread, dsc);
                    }
                }
                lock (LogQueueLock) { 
                    if (DictionaryThread.ContainsKey(iThrId) && DictionaryThread[iThrId].Length > SIZE.K04) FLUSH(iThrId);
                }
            }
            catch (Exception e) {
                Console.WriteLine("[ADD] Exception: " + e.Message);
                return; //Finally will still run
            } finally {
                
            }
        }

        /// <summary>
        /// Runs synchronously on the caller's thread and always uses bucket 1, not the caller's
        /// thread id. Lines from all threads therefore share one entry, which the worker's start-up
        /// banner also uses. The bracket holds pUtil.method_name_only_num(3) and
        /// pUtil.method_name_only_num(2) joined by "-&gt;".
        /// </summary>
        public static void DEBUG(string description) {
            // Important Log
            if (!gActiveLogDBG) return;

            string sQueueLog = "";
            sQueueLog += DateTime.Now.ToString("HHmmss:fff");
            sQueueLog += " <DBG>[" + pUtil.method_name_only_num(3) + "->" + pUtil.method_name_only_num(2) + "]  ";
            sQueueLog += description;
            sQueueLog += "\n";

            Append(1, ref DictionaryConsole, sQueueLog);
            Append(1, ref DictionaryThread, sQueueLog);

            // Flushed at once, so the line is handed to the worker's next pass.
            FLUSH(1);
        }
        /// <summary>
        /// Like INFO, but with no caller names in the line; gated by gActiveLogINF.
        /// </summary>
        public static void MID(string description) {
            // Important Log
            if (!gActiveLogINF) return;

            string sQueueLog = "";
            sQueueLog += DateTime.Now.ToString("HHmmss:fff");
            sQueueLog += " <INF>";
            sQueueLog += description;
            sQueueLog += "\n";

            Append(1, ref DictionaryThread, sQueueLog);
            Append(1, ref DictionaryConsole, sQueueLog);

            FLUSH(1);
        }
        /// <summary>
        /// Bucket-1 info line with caller names, written to staging and console and flushed at
        /// once.
        /// </summary>
        public static void INFO(string description) {
            // Important Log
            if (!gActiveLogINF) return;

            string sQueueLog = "";
            sQueueLog += DateTime.Now.ToString("HHmmss:fff");
            sQueueLog += " <INF>[" + pUtil.method_name_only_num(3) + "->" + pUtil.method_name_only_num(2) + "]  ";
            sQueueLog += description;
            sQueueLog += "\n";

            Append(1, ref DictionaryThread, sQueueLog);
            Append(1, ref DictionaryConsole, sQueueLog);

            FLUSH(1);
        }
        /// <summary>
        /// Callers must pass a non-null exception; unlike EXC, this method has no null check and no
        /// catch.
        /// </summary>
        public static void EXCEPTION(Exception exc) {
            string sQueueLog = "";
            sQueueLog += DateTime.Now.ToString("HHmmss:fff");
            sQueueLog += " <EXC>[" + pUtil.method_name_only_num(3) + "->" + pUtil.method_name_only_num(2) + "]  ";
            sQueueLog += "\n{exp.msg: " + exc.Message + "}" +
                "\n{exp.stack: " + exc.StackTrace + "}";
            sQueueLog += "\n";

            Append(1, ref DictionaryConsole, sQueueLog);
            Append(1, ref DictionaryThread, sQueueLog);

            FLUSH(1);
        }
        /// <summary>
        /// Worker loop, meant to run on its own thread. Config is read once at start, so changes to
        /// LOG_MODE or the remote settings take effect only when a new loop starts.
        /// </summary>
        public void __Logger() {
            bool bClose = false;
            
            Thread.CurrentThread.Name = pUtil.method_name_only();

            Dictionary<int, string> ToLog = null;
            Dictionary<int, string> ToConsole = null;
            Dictionary<int, string> ToLogDatabase = null;
            try {
                string   log_svc_url = pUtil.GetConfigStr("LOG_SVC_URL", "");
                // LOG_MODE selects file and remote output: "1" is remote only, "2" (the default)
                // is file only, and "3" is both. Any other value writes to neither, though console
                // output still happens.
                string   log_mode = pUtil.GetConfigStr("LOG_MODE", "2");
                string   log_environment = pUtil.GetConfigStr("LOG_ENVIRONMENT", "");
                string   log_group = pUtil.GetConfigStr("LOG_GROUP", "");
                string   server_name = Environment.MachineName;
                string   app_name = "";
                // With IS_LOG_APPNAME_DYNAMIC at its default of 1, the process name identifies the
                // app to the remote service; otherwise LOG_APPNAME is used.
                if (pUtil.GetConfigInt("IS_LOG_APPNAME_DYNAMIC", 1) == 1)
                    app_name = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                else
                    app_name = pUtil.GetConfigStr("LOG_APPNAME", "NoNameApp");
                
                // A second call queues an error and returns, leaving the first loop running.
                if (gIsStarted) { ERR("Logger thread already started.."); FLUSH(); return; }
                gIsStarted = true;

                // The start-up banner goes into bucket 1 and is flushed, so it is written on the
                // first pass.
                ADD(1, "D100001", "#################################################", "INF", pUtil.method_name(), Log.LogType.CONSOLE_FILE_FLUSH);
                ADD(1, "D100001", "#################################################", "INF", pUtil.method_name(), Log.LogType.CONSOLE_FILE_FLUSH);
                ADD(1, "D200001", Thread.CurrentThread.Name + " Thread Started.. ", "INF", "", Log.LogType.CONSOLE_FILE);
                FLUSH(1);
                while (true) {
                    try {
                        /* 로그 Queue가 쌓였는지 확인하고 로그를 쓰고 Queue sweep */
                        lock (LogQueueLock) {
                            // Copying and clearing under the lock blocks producers only for the
                            // copy; all console, file and remote output then happens outside the
                            // lock. DictionaryThread is not touched, so unflushed text stays
                            // staged.
                            ToConsole = new Dictionary<int, string>(DictionaryConsole);
                            DictionaryConsole.Clear();
                            ToLog = new Dictionary<int, string>(DictionaryLogFile);
                            DictionaryLogFile.Clear();
                            ToLogDatabase = new Dictionary<int, string>(DictionaryDB);
                            DictionaryDB.Clear();
                        }

                        // Console text is printed per thread bucket in dictionary order, not in
                        // global time order.
                        foreach (var vLog in ToConsole) WriteToConsole(vLog.Value);

                        foreach (var vLog in ToLog) {
                            if (string.IsNullOrEmpty(vLog.Value)) continue;
                            if (log_mode == "2" || log_mode == "3") {
                                WriteLog(vLog.Value);
                            }
                            if (log_mode == "1" || log_mode == "3") {
                                // Remote sends run in their own tasks with kind 1 for file text,
                                // and the loop does not wait for them. Each task captures its own
                                // vLog, since foreach variables are scoped per iteration.
                                Task.Factory.StartNew(() => RemoteLogger.Send(
                                log_svc_url, log_environment, log_group, app_name, server_name,
                                1, vLog.Value));
                            }
                        }

                        foreach (var vLog in ToLogDatabase) {
                            if (string.IsNullOrEmpty(vLog.Value)) continue;
                            if (log_mode == "2" || log_mode == "3") {
                                WriteLog(vLog.Value);
                            }
                            if (log_mode == "1" || log_mode == "3") {
                                // Database text is sent with kind 2 and, in file modes, written to
                                // the same log file as regular text.
                                Task.Factory.StartNew(() => RemoteLogger.Send(
                                log_svc_url, log_environment, log_group, app_name, server_name,
                                2, vLog.Value));
                            }
                        }

                        // Shutdown takes two passes. The pass that sees doCloseFlag only sets
                        // bClose and sleeps 100 ms. The next pass drains text queued in the
                        // meantime, then this branch writes its closing line and exits.
                        if (bClose) {
                            string fnc = pUtil.method_name();
                            int iThrId = Thread.CurrentThread.ManagedThreadId;
                            string sQueueLog = DateTime.Now.ToString("HHmmss:fff");
                            sQueueLog += " | [" + iThrId.ToString().PadLeft(4, '0') + "]<INF>[" + fnc + "] ";
                            sQueueLog += "Logger thread closing..";
                            sQueueLog += "\n";
                            // The closing line is written directly rather than queued, because no
                            // further pass will drain the buffers; its remote send uses kind 3 and
                            // runs synchronously.
                            WriteToConsole(sQueueLog);
                            if (log_mode == "2" || log_mode == "3") WriteLog (sQueueLog);
                            if (log_mode == "1" || log_mode == "3") RemoteLogger.Send(log_svc_url, log_environment, log_group, app_name, server_name,
                                3, sQueueLog);
                            break;
                        }
                        else if (doCloseFlag) {
                            bClose = true;
                            Thread.Sleep(100);
                        } else {
                            // Idle interval of about 3 ms between passes.
                            Thread.Sleep(3);
                        }
                    }
                    catch (System.Exception e3) {
                        // A failure in one pass is logged and the loop continues; the EXC line is
                        // queued, so it surfaces on a later pass.
                        EXC("", e3);
                        Log._Write("__Logger", "D000000", "__Logger thread Exception. msg:" + e3.Message, "EXC",
                            pUtil.method_name(), Log.LogType.CONSOLE_FILE_FLUSH);
                    }
                } // while (true) {
            } catch (System.Exception e) { Console.WriteLine("__Logger Exception: " + e.Message); }
        }
    }
}
