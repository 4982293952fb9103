/*
 * Schedules UpdateApp on a timer, first at once and then at the configured interval in minutes,
 * default 30.
 */
using RalraTec;
using System;
using System.Threading;

namespace EDefterUpdater.Operations
{
    public class ThreadManagement
    {
        /// <summary>
        /// Kept in a static property so the timer stays referenced and keeps firing.
        /// </summary>
        private static Timer CheckUpdateTimer { get; set; }
        public static void ExecuteUpdateAppThread()
        {
            var interval = TimeSpan.FromMinutes(pUtil.GetConfigInt("CheckUpdatehreadIntervalMinutes", 30));
            pLogger.INFO($"CheckUpdate Thread Working Interval Time: {interval}");
            CheckUpdateTimer = new Timer(e =>
            {
                AppManagement.UpdateApp();
            }, null, TimeSpan.Zero, interval);
        }
    }
}
