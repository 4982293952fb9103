/*
 * Starts the application in a fixed order. It starts the logger, calls the TCP configuration
 * helper, builds a Kestrel host on the URL from the CoreServiceURL app setting, registers the
 * device for the current OS, starts the background threads and then runs the host. On Linux, or on
 * Windows with a debugger attached or a visible console, the host runs in the foreground;
 * otherwise it runs as a Windows service. A registration failure is logged, rethrown and logged
 * again by the outer handler, so neither the threads nor the host start.
 */
using EDefter.Operations;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.WindowsServices;
using RalraTec;
using static RalraTec.Log;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace EDefter
{
    public class Program
    {
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        public static void Main(string[] args)
        {
            ProLogger.StartLogger();
            pUtil.FastTCPConfig();
            var apiUrl = ConfigurationManager.AppSettings["CoreServiceURL"];
            bool isDebuggerAttached = Debugger.IsAttached;

            // Computed once before the host is built, and used only on the Windows path to choose
            // between console and service mode.
            bool consoleState = HaveVisibleConsole();
            var builder = new WebHostBuilder().UseKestrel().UseStartup<Startup>().UseUrls(apiUrl);
            var host = builder.Build();

            try
            {
                try
                {
                    // The two platform checks are independent, so on any OS other than Windows or
                    // Linux no device registration happens at all.
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        FileManagement.RegisterDevice();
                    }

                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    {
                        FileManagement.RegisterDeviceForLinux();
                    }
                }
                catch (Exception exception)
                {
                    pLogger.ERR("something wrong happened while registering the device!");
                    pLogger.EXCEPTION(exception);
                    throw;
                }


                // Background threads start before the host runs, because Run and RunAsService
                // block until the host shuts down.
                ThreadManagement.ExecuteThreads();
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    host.Run();
                }
                else if (isDebuggerAttached || consoleState)
                {
                    pLogger.DBG("console mode", "Main", LogType.NORMAL);
                    host.Run();
                }
                else
                {
                    pLogger.DBG("service mode", "Main", LogType.NORMAL);
                    host.RunAsService();
                }
            }
            catch (Exception ex)
            {
                pLogger.ERR("Error occured on some thread!");
                pLogger.EXCEPTION(ex);
            }

            // Reached after the host stops or after a logged failure, and keeps the process alive
            // until a line is entered on the console.
            Console.ReadLine();
        }
        public static bool HaveVisibleConsole()
        {
            // On Windows this asks whether the console window is visible. Elsewhere a console
            // height above zero counts as a visible console.
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ?
                            IsWindowVisible(GetConsoleWindow()) : Console.WindowHeight > 0;

        }
    }
}
