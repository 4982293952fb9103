/*
 * Starts up to three recurring background jobs, each on a System.Threading.Timer: queueing files,
 * sending queued files and reporting invalid files. Each job runs unless its config flag is set to
 * a value other than 1. Each interval in minutes is read from the database once, when the timer is
 * created. The timers are held in static properties so they stay referenced and are not
 * garbage-collected.
 */
using EDefter.Model;
using Newtonsoft.Json;
using System;
using System.Threading;

namespace EDefter.Operations
{
    public class ThreadManagement
    {
        static Timer SendFilesToQueueTimer { get; set; }
        static Timer TransferFileTimer { get; set; }
        static Timer InvalidFileTransferTimer { get; set; }

        #region Public Functions
        /// <summary>
        /// Every flag defaults to 1, so a missing setting enables its job.
        /// </summary>
        public static void ExecuteThreads()
        {
            if (RalraTec.pUtil.GetConfigInt("isExecuteQueueThreadActive", 1) == 1)
            {
                ExecuteQueueThread();
            }

            if (RalraTec.pUtil.GetConfigInt("isExecuteFileSendingThreadActive", 1) == 1)
            {
                ExecuteFileSendingThread();
            }

            if (RalraTec.pUtil.GetConfigInt("isExecuteInvalidFileTransferThreadActive", 1) == 1)
            {
                ExecuteInvalidFileTransferThread();
            }
        }

        public static void ExecuteQueueThread()
        {
            var workingIntervalMinutes = TimeSpan.FromMinutes(DbManagement.GetQueueThreadWorkingIntervalTime());
            RalraTec.pLogger.INFO($"Queue Thread Working Interval Time: {workingIntervalMinutes}");

            // A zero dueTime fires the first run at once on a thread-pool thread, and later runs
            // follow every interval. The timer does not wait for a run to finish, so a run longer
            // than the interval can overlap the next.
            SendFilesToQueueTimer = new Timer(
                (e) =>
                {
                    FileManagement.SendFilesToQueue();
                },
                null,
                dueTime: TimeSpan.Zero,
                period: workingIntervalMinutes
                );
        }

        public static void ExecuteFileSendingThread()
        {
            var workingIntervalMinutes = TimeSpan.FromMinutes(DbManagement.GetTransferFileThreadWorkingIntervalTime());
            RalraTec.pLogger.INFO($"File Sending Thread Working Interval Time: {workingIntervalMinutes}");

            TransferFileTimer = new Timer(
                (e) =>
                {
                    FileManagement.TransferQueuedFiles();
                },
                null,
                dueTime: TimeSpan.Zero,
                period: workingIntervalMinutes
            );
        }

        public static void ExecuteInvalidFileTransferThread()
        {
            var workingIntervalMinutes = TimeSpan.FromMinutes(DbManagement.GetInvalidFileTransferIntervalMinutes());
            RalraTec.pLogger.INFO($"Invalid Files Transfer Thread Working Interval Time: {workingIntervalMinutes}");

            // CallSendInvalidFile catches and logs its own exceptions.
            InvalidFileTransferTimer = new Timer(
                (e) =>
                {
                    ServiceManagement.CallSendInvalidFile();
                },
                null,
                dueTime: TimeSpan.Zero,
                period: workingIntervalMinutes
            );
        }



        #endregion
    }
}
