using Newtonsoft.Json;
using System;

namespace RalraTec
{
    /// <summary>
    /// Sends log text to the remote log service (LOG_SVC_URL). The type tells the queue the text
    /// came from: 1 file text, 2 error text, 3 the logger's closing line.
    /// </summary>
    public class RemoteLogger
    {
        public static void Send(string url, string environment, string group, string appName, string serverName, int type, string text)
        {
            try
            {
                var entry = new
                {
                    Environment = environment,
                    Group = group,
                    AppName = appName,
                    ServerName = serverName,
                    Type = type,
                    Text = text
                };

                pSender.HttpPostJson(url, "Log", JsonConvert.SerializeObject(entry));
            }
            catch (Exception e) { Console.WriteLine("[RemoteLogger] Exception: " + e.Message); }
        }
    }
}
