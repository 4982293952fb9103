/*
 * Runs the built EDefter program as a separate process, from a copy of its build output with a
 * database newly created from EDefter.sql. The test then checks that it serves Swagger on port
 * 7890, registers its device with the EdefterApiSwitch server, and that its timers queue and send
 * a good ledger group and report a broken one. It polls with Until because each of these happens
 * in the background at its own pace.
 */
using EdefterApiSwitch;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Xunit;

namespace EDefter.Tests
{
    /// <summary>
    /// EDefter as its start command runs it: the built program, started in a copy of its folder
    /// with a new database, against the server stand-in.
    /// </summary>
    [Collection("EDefter")]
    public class StartTests
    {
        /// <summary>
        /// Four levels up from the test output folder is the repository root.
        /// </summary>
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

        [Fact]
        public void ProgramRegistersTheDeviceServesTheApiAndItsTimersQueueSendAndReport()
        {
            var install = Directory.CreateTempSubdirectory("edefter-start-").FullName;
            var program = Path.Combine(install, "EDefter");
            CopyFolder(Path.Combine(Root, "EDefter/bin/Debug/net10.0"), program);
            // The Validation folder goes next to the program folder, the same layout as in the
            // build output.
            CopyFolder(Path.Combine(Root, "EDefter/bin/Debug/Validation"), Path.Combine(install, "Validation"));
            File.Delete(Path.Combine(program, "EDefter.db"));
            // The copied database is deleted and rebuilt from EDefter.sql with the sqlite3
            // command-line tool, which has to be on PATH.
            Run("sqlite3", $"\"{Path.Combine(program, "EDefter.db")}\" \".read {Path.Combine(Root, "EDefter/EDefter.sql")}\"");

            var process = Process.Start(new ProcessStartInfo("dotnet", "EDefter.dll") { WorkingDirectory = program, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true });
            // Both outputs are read and discarded so the redirected pipes never fill up and block
            // the program.
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            try
            {
                var client = new HttpClient();
                // Polls for up to 60 seconds, because the page only answers once the program has
                // started.
                var swagger = Until(() => client.GetStringAsync("http://127.0.0.1:7890/").Result, TimeSpan.FromSeconds(60));
                Assert.Contains("swagger-ui", swagger);

                using (var db = new SqliteConnection("Data Source=" + Path.Combine(program, "EDefter.db")))
                {
                    db.Open();
                    var deviceId = (string)new SqliteCommand("select DeviceId from Device", db).ExecuteScalar();
                    // The device id written to the program's own database must already be known to
                    // the server, which shows that registration happened at start-up.
                    Assert.True(Store.Devices.ContainsKey(deviceId));
                }

                var folder = Directory.CreateTempSubdirectory("edefter-watched-").FullName;
                var group = new LedgerGroup().WriteTo(folder);
                var broken = new LedgerGroup { Vkn = "6666666666", TwoEntries = true }.WriteTo(folder);
                var request = new { EdefterPathList = new[] { new { EdefterPath = new { Path = folder, Description = "start" } } } };
                var answer = client.PostAsync("http://127.0.0.1:7890/api/FileTransfer/UpdateEdefterPath", new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json")).Result;
                Assert.Contains("\"ErrorCode\":0", answer.Content.ReadAsStringAsync().Result);

                // Single throws until exactly one matching ledger has arrived, so Until keeps
                // polling it for up to four minutes while the timers run.
                var received = Until(() => Store.Received.Single(x => x.DocumentId == group.UniqueId), TimeSpan.FromMinutes(4));
                Assert.Equal(group.LedgerXml, received.Xml);
                Until(() => Store.InvalidFiles.Single(x => (string)x["FileName"] == broken.Name("Y") + ".zip"), TimeSpan.FromMinutes(2));
            }
            finally
            {
                // Kill(true) ends the whole process tree, and the finally block makes sure this
                // happens even when an assertion fails.
                process.Kill(true);
                process.WaitForExit();
            }
        }

        /// <summary>
        /// Calls probe once a second until it returns. After the deadline the exception filter no
        /// longer matches, so the last failure reaches the test.
        /// </summary>
        private static T Until<T>(Func<T> probe, TimeSpan timeout)
        {
            var end = DateTime.Now + timeout;
            while (true)
            {
                try
                {
                    return probe();
                }
                catch (Exception) when (DateTime.Now < end)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        private static void Run(string command, string arguments)
        {
            using var process = Process.Start(command, arguments);
            process.WaitForExit();
            // A non-zero exit code fails the test before the program is started.
            Assert.Equal(0, process.ExitCode);
        }

        /// <summary>
        /// Keeps each file's relative path under the destination. File.Copy does not overwrite, so
        /// the destination has to be new.
        /// </summary>
        private static void CopyFolder(string source, string destination)
        {
            foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(destination, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }
    }
}
