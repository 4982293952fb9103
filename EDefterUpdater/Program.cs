/*
 * Starts logging and config, builds a Kestrel web host at the configured URL, and starts the
 * update timer before running the host. Linux always runs the host directly. On Windows it runs in
 * the foreground when a debugger is attached or a console is visible, and as a Windows service
 * otherwise.
 */
using EDefterUpdater.Operations;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.WindowsServices;
using RalraTec;
using static RalraTec.Log;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace EDefterUpdater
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
            string coreServiceURL = ConfigurationManager.AppSettings["CoreServiceURL"];

            bool isDebugging = Debugger.IsAttached;
            // Evaluated on every platform, though only the Windows branch uses the result.
            bool isConsoleMode = HaveVisibleConsole();

            var host = new WebHostBuilder()
               .UseKestrel()
               .UseStartup<Startup>()
               .UseUrls(coreServiceURL)
               .Build();

            try
            {
                // The timer runs on pool threads, so updates begin while the host below blocks
                // this thread.
                ThreadManagement.ExecuteUpdateAppThread();

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    host.Run();
                }
                else if (isDebugging || isConsoleMode)
                {
                    pLogger.DBG("console mode", "Main", LogType.CONSOLE);
                    host.Run();
                }
                else
                {
                    pLogger.DBG("service mode", "Main", LogType.CONSOLE);
                    host.RunAsService();
                }
            }
            catch (Exception ex)
            {

                pLogger.EXCEPTION(ex);
                throw ex;
            }

            Console.ReadLine();
        }

        /// <summary>
        /// On Windows, a process with no console window gets a null handle, and IsWindowVisible
        /// returns false for it. Other platforms treat a positive console height as a visible
        /// console.
        /// </summary>
        public static bool HaveVisibleConsole()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var handle = GetConsoleWindow();
                return IsWindowVisible(handle);
            }
            else
            {
                return Console.WindowHeight > 0;
            }
        }
    }
}
