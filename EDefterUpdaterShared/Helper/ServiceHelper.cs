/*
 * Controls Windows services and processes by name through ServiceController and Process. Start and
 * stop each issue the command, then block until the service reports Running or Stopped or the
 * timeout in milliseconds elapses, and they log only on success. Killing looks up every process
 * with the given name, kills each one, then sleeps a second. When no process is found, it logs and
 * returns at once.
 */
using System;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Diagnostics;
using System.Threading;
using RalraTec;

namespace EdefterUpdaterShared.Helper
{
    public static class ServiceHelper
    {
        public static void StartService(string serviceName, int timeoutMilliseconds)
        {
            
            using ServiceController service = new ServiceController(serviceName);
            TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

            service.Start();
            // WaitForStatus throws a System.ServiceProcess TimeoutException if Running is not
            // reached in time, e.g. 30000 ms gives 30 seconds.
            service.WaitForStatus(ServiceControllerStatus.Running, timeout);

            pLogger.DEBUG("Service Started successfully");
        }

        public static void KillProcess(string processName)
        {
            if (Process.GetProcessesByName(processName).Length == 0)
            {
                pLogger.DEBUG($"Process {processName}  Has not been found!");
                return;
            }

            // The processes are looked up again, so the set killed can differ from the one counted
            // above.
            foreach (var process in Process.GetProcessesByName(processName))
            {
                process.Kill();
            }

            pLogger.DEBUG($"Process {processName}  has been Killed successfully");
            // Kill does not wait for exit, so the one-second pause gives killed processes time to
            // end before the caller goes on.
            Thread.Sleep(1000);
        }

        public static void StopService(string serviceName, int timeoutMilliseconds)
        {
            using ServiceController service = new ServiceController(serviceName);
            TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

            // Stop throws InvalidOperationException if the service cannot be stopped, for example
            // when it is not running.
            service.Stop();
            service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

            pLogger.DEBUG("Service Stopped successfully");
        }


    }
}
