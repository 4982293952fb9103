/*
 * Shared test plumbing for the collection. Servers starts the EdefterApiSwitch server and the API
 * host once and stops them when the collection ends. Harness posts JSON to FileTransfer actions,
 * empties the job tables and registers the device again, overrides app settings for the length of
 * a using block, and creates a watched folder through the API. LedgerGroup fills the TestData
 * templates with random identifiers and writes the zipped ledger, berat and GIB berat that the
 * queue job picks up.
 */
using EDefter.Operations;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using Xunit;

namespace EDefter.Tests
{
    /// <summary>
    /// Every test class marked [Collection("EDefter")] shares one Servers instance, and xUnit runs
    /// the tests of one collection one after another, so they never meet on the shared database or
    /// settings.
    /// </summary>
    [CollectionDefinition("EDefter")]
    public class EDefterCollection : ICollectionFixture<Servers> { }

    /// <summary>
    /// The server stand-in on its own port, and EDefter's API host built as Program.Main builds it,
    /// on a test port (the program's own port is left to the start test).
    /// </summary>
    public class Servers : IDisposable
    {
        /// <summary>
        /// The API listens on 7893 and the EdefterApiSwitch server on 7889, so the two hosts never
        /// compete for a port.
        /// </summary>
        public const string ApiUrl = "http://127.0.0.1:7893";
        private readonly WebApplication server;
        private readonly IWebHost api;

        public Servers()
        {
            // The EdefterApiSwitch server is started and waited on before the API host is built,
            // so anything the host does at start-up can already reach it.
            server = EdefterApiSwitch.Server.Build("http://127.0.0.1:7889");
            server.StartAsync().Wait();
            api = new WebHostBuilder().UseKestrel().UseStartup<Startup>().UseUrls(ApiUrl).Build();
            api.Start();
        }

        public void Dispose()
        {
            // Hosts stop in the reverse of their start order.
            api.StopAsync().Wait();
            server.StopAsync().Wait();
        }
    }

    public static class Harness
    {
        /// <summary>
        /// One client is reused for every post, so repeated calls do not each open a new connection
        /// pool.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        public static JObject Post(string action, object request)
        {
            var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
            // Blocking on Result keeps the tests synchronous; the body is parsed whatever the
            // status code, so a body that is not a JSON object throws in JObject.Parse.
            var response = Client.PostAsync(Servers.ApiUrl + "/api/FileTransfer/" + action, content).Result;
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Empties the tables a job fills, and registers this device again.
        /// </summary>
        public static void ResetDatabase(bool registerDevice = true)
        {
            using (var db = new EDefterDbContext())
            {
                // Each table name is wrapped in double quotes so that it is read as a quoted
                // identifier, including "User". The Device table is emptied here and only filled
                // again below.
                foreach (var table in new[] { "FileDataPrep", "FileProcess", "QueueLog", "Config", "User", "Device", "ReadyHostEdefter" })
                    db.Database.ExecuteSqlRaw("delete from \"" + table + "\"");
            }
            // With registerDevice false the Device table stays empty.
            if (registerDevice)
                FileManagement.RegisterDeviceForLinux();
        }

        /// <summary>
        /// Sets one of the program's settings until the result is disposed.
        /// </summary>
        public static IDisposable Setting(string key, string value)
        {
            // The old value is read before it is overwritten; it is null when the key is absent,
            // and restoring null removes the key again.
            var old = ConfigurationManager.AppSettings[key];
            Write(key, value);
            return new Restore(() => Write(key, old));
        }

        private static void Write(string key, string value)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Removing the key first leaves a single entry for it, and a null value simply ends
            // with no entry.
            config.AppSettings.Settings.Remove(key);
            if (value != null)
                config.AppSettings.Settings.Add(key, value);
            config.Save();
            // Without the refresh, the next AppSettings read would come from the cached section
            // and not from the file just saved.
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// Runs the stored action once, when disposed; through using, the setting is rolled back
        /// even if the body throws.
        /// </summary>
        private class Restore : IDisposable
        {
            private readonly Action action;
            public Restore(Action action) => this.action = action;
            public void Dispose() => action();
        }

        /// <summary>
        /// A new watched folder, set through UpdateEdefterPath.
        /// </summary>
        public static string WatchedFolder()
        {
            // Each call makes a new temporary folder, so files from earlier tests are never in the
            // watched path.
            var folder = Directory.CreateTempSubdirectory("edefter-").FullName;
            Post("UpdateEdefterPath", new { EdefterPathList = new[] { new { EdefterPath = new { Path = folder, Description = "test" } } } });
            return folder;
        }
    }

    /// <summary>
    /// One ledger group as the accounting program leaves it: ledger, berat and GIB-approved berat,
    /// each zipped, made from the XML files of TestData with values of its own.
    /// </summary>
    public class LedgerGroup
    {
        /// <summary>
        /// Always 10 digits: "1" followed by a number from 100000000 to 999999998, because the
        /// upper bound of Next is exclusive.
        /// </summary>
        public string Vkn = "1" + new Random().Next(100000000, 999999999);
        public string Period = "202401";
        public string Part = "000000";
        /// <summary>
        /// "Y" followed by the first 12 hex digits of a new GUID in upper case, for example
        /// Y3F2A9C0B17DE.
        /// </summary>
        public string UniqueId = "Y" + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpper();
        public string LedgerDigest = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
        public string BeratDigest = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
        /// <summary>
        /// Two 16-byte GUIDs give two 24-character Base64 strings, 48 characters in total.
        /// </summary>
        public string Signature = Convert.ToBase64String(Guid.NewGuid().ToByteArray()) + Convert.ToBase64String(Guid.NewGuid().ToByteArray());
        /// <summary>
        /// When left null, the berat gets the ledger's Signature (see WriteTo), so the signatures
        /// match unless a test sets this.
        /// </summary>
        public string BeratSignature;
        public string Credit = "1000.00";
        public bool SignatureFirst;
        public bool WithGib = true;
        public bool TwoEntries;

        /// <summary>
        /// For example, with the defaults and a Vkn of 1234567890, Name("Y") is
        /// 1234567890-202401-Y-000000.
        /// </summary>
        public string Name(string type) => $"{Vkn}-{Period}-{type}-{Part}";
        public string LedgerPath(string folder) => Path.Combine(folder, Name("Y") + ".zip");
        public string BeratPath(string folder) => Path.Combine(folder, Name("YB") + ".zip");

        public string LedgerXml => Fill("ledger.xml", Signature);

        /// <summary>
        /// Writes two zips, or three with WithGib, and returns the same object so a test can
        /// create, write and keep the group in one expression. The zips are made in Create mode, so
        /// writing the same group to the same folder twice throws.
        /// </summary>
        public LedgerGroup WriteTo(string folder)
        {
            var ledger = LedgerXml;
            if (SignatureFirst)
            {
                // Takes the text from the "  <ds:Signature" line up to, but not including,
                // "</edefter:defter>".
                var signature = ledger.Substring(ledger.IndexOf("  <ds:Signature"), ledger.IndexOf("</edefter:defter>") - ledger.IndexOf("  <ds:Signature"));
                // The block is cut out and put back in front of "  <xbrli:xbrl>", so the signature
                // comes before the XBRL content.
                ledger = ledger.Replace(signature, "").Replace("  <xbrli:xbrl>", signature + "  <xbrli:xbrl>");
            }
            var berat = Fill("berat.xml", BeratSignature ?? Signature);
            Zip(LedgerPath(folder), Name("Y") + ".xml", ledger);
            Zip(BeratPath(folder), Name("YB") + ".xml", berat);
            // The GIB file has the same berat text; only its zip and entry names carry the "GIB-"
            // prefix.
            if (WithGib)
                Zip(Path.Combine(folder, "GIB-" + Name("YB") + ".zip"), "GIB-" + Name("YB") + ".xml", berat);
            return this;
        }

        private string Fill(string template, string signature)
        {
            // Period "202401" gives year 2024 and month 01. The end day is always 28, so the
            // period runs from 2024-01-01 to 2024-01-28.
            var year = Period.Substring(0, 4);
            var month = Period.Substring(4, 2);
            // Templates are read from the TestData folder under the test output directory.
            return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "TestData", template))
                .Replace("$VKN", Vkn).Replace("$UNIQUE_ID", UniqueId).Replace("$LEDGER_DIGEST", LedgerDigest)
                .Replace("$BERAT_DIGEST", BeratDigest).Replace("$SIGNATURE", signature).Replace("$CREDIT", Credit)
                .Replace("$PERIOD_START", $"{year}-{month}-01").Replace("$PERIOD_END", $"{year}-{month}-28");
        }

        private void Zip(string path, string entryName, string text)
        {
            // ZipArchiveMode.Create throws if the file already exists.
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // Each writer is disposed before the next entry is created, because an archive in
                // Create mode allows only one open entry at a time.
                using (var writer = new StreamWriter(zip.CreateEntry(entryName).Open()))
                    writer.Write(text);
                // With TwoEntries the package gets a second entry, "extra.xml", with the same
                // text.
                if (TwoEntries)
                    using (var writer = new StreamWriter(zip.CreateEntry("extra.xml").Open()))
                        writer.Write(text);
            }
        }
    }
}
