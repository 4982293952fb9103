using EDefterUpdater.Operations;
using RalraTec;
using System;
using System.Threading;

namespace EDefter.Operations
{
    public class ThreadManagement
    {
        private static Timer CheckUpdateTimer { get; set; }
        public static void ExecuteUpdateAppThread()
        {
            var time = TimeSpan.FromMinutes(pUtil.GetConfigInt("CheckUpdatehreadIntervalMinutes", 30));
            pLogger.INFO($"CheckUpdate Thread Working Interval Time: {time}");
            CheckUpdateTimer = new Timer(e =>
            {
                AppManagement.UpdateApp();
            }, null, TimeSpan.Zero, time);
        }
    }
}
