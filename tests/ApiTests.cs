using EdefterApiSwitch;
using EDefter.Operations;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace EDefter.Tests
{
    /// <summary>
    /// EDefter's API jobs, through FileTransferController and ExceptionMiddleware as Startup joins them.
    /// </summary>
    [Collection("EDefter")]
    public class ApiTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from a reset database.
        /// </summary>
        public ApiTests() => Harness.ResetDatabase();

        [Fact]
        public void PathsAreCheckedReplacedAndListed()
        {
            // A real temporary folder exists, so the first check should pass and the "/missing"
            // child beneath it should fail.
            var folder = Directory.CreateTempSubdirectory().FullName;
            Assert.True((bool)Harness.Post("CheckIfPathIsValid", new { Path = folder })["IsPathValid"]);
            Assert.False((bool)Harness.Post("CheckIfPathIsValid", new { Path = folder + "/missing" })["IsPathValid"]);

            Harness.Post("UpdateEdefterPath", new { EdefterPathList = new[] { new { EdefterPath = new { Path = "/old", Description = "old" } } } });
            // Only this second path is expected afterwards, so UpdateEdefterPath must replace the
            // stored list rather than append to it.
            var response = Harness.Post("UpdateEdefterPath", new { EdefterPathList = new[] { new { EdefterPath = new { Path = folder, Description = "Merkez" } } } });
            Assert.Equal(0, (int)response["ErrorCode"]);

            var list = (JArray)Harness.Post("GetEdefterPathList", new { })["EdefterPathList"];
            Assert.Equal(folder, (string)list.Single()["Path"]);
            Assert.Equal("Merkez", (string)list.Single()["Description"]);
        }

        [Fact]
        public void ZipFormatsAreListedAndUpdated()
        {
            // The JObject indexer is case-sensitive, so the reply key must be spelled
            // "zipFormatList" exactly as the action writes it.
            var formats = (JArray)Harness.Post("GetZipFormatList", new { })["zipFormatList"];
            var rar = formats.Single(x => (string)x["ZipFormatName"] == ".rar");
            Assert.Equal(1, (int)formats.Single(x => (string)x["ZipFormatName"] == ".zip")["IsAllowed"]);
            Assert.Equal(0, (int)rar["IsAllowed"]);

            Harness.Post("UpdateZipFormatList", new { ZipFormatList = new[] { new { ZipFormatId = (int)rar["ZipFormatId"], IsAllowed = 1 } } });
            try
            {
                formats = (JArray)Harness.Post("GetZipFormatList", new { })["zipFormatList"];
                Assert.Equal(1, (int)formats.Single(x => (string)x["ZipFormatName"] == ".rar")["IsAllowed"]);
                using var db = new EDefterDbContext();
                // Checks that the database layer's extension list sees the same change the API
                // reports.
                Assert.Contains(".rar", DbManagement.GetSupportedZipExtensions(db));
            }
            finally
            {
                // Sets .rar back to not allowed even if an assertion above fails, so later tests
                // see the default formats.
                Harness.Post("UpdateZipFormatList", new { ZipFormatList = new[] { new { ZipFormatId = (int)rar["ZipFormatId"], IsAllowed = 0 } } });
            }
        }

        [Fact]
        public void QueuedLogListShowsTheActiveQueueEntries()
        {
            var folder = Harness.WatchedFolder();
            // A group with two entries; after queueing, both of its queue rows count, and the
            // ledger's row carries the step text for a package holding more than one file.
            var group = new LedgerGroup { TwoEntries = true }.WriteTo(folder);
            FileManagement.SendFilesToQueue();

            var response = Harness.Post("GetQueuedLogList", new { });

            var list = (JArray)response["QueueLogList"];
            Assert.Equal(2, (int)response["TotalCount"]);
            Assert.Equal("Paket birden fazla dosya içermektedir", (string)list.Single(x => (string)x["FilePath"] == group.LedgerPath(folder))["QueueStep"]);
        }

        [Fact]
        public void AnExceptionInAnActionComesBackAsErrorCodeOne()
        {
            // An empty body has no ZipFormatList, so the action fails. The middleware is expected
            // to turn that into ErrorCode 1 with GENERAL_ERROR.
            var response = Harness.Post("UpdateZipFormatList", new { });

            Assert.Equal(1, (int)response["ErrorCode"]);
            Assert.Equal("GENERAL_ERROR", (string)response["ErrorDescriptionUI"]);
        }

        [Fact]
        public void RunProcessAnswersThatTheDesktopAppIsNotThere()
        {
            var response = Harness.Post("RunProcess", new { });

            Assert.Equal(1, (int)response["ErrorCode"]);
            Assert.Equal("File does not exist", (string)response["ErrorDescription"]);
        }

        [Fact]
        public void UserLoginCountsTheFirstLoginAndRefusesAWrongPassword()
        {
            // Resets without a registered device, so the first login must register one. The check
            // below expects exactly one key in Store.Devices equal to the client's device id.
            Harness.ResetDatabase(registerDevice: false);

            var first = Harness.Post("UserLogin", new { VKN = "1234567890", UserPassword = "Parola123" });
            var second = Harness.Post("UserLogin", new { VKN = "1234567890", UserPassword = "Parola123" });
            var wrong = Harness.Post("UserLogin", new { VKN = "1234567890", UserPassword = "yanlis" });

            Assert.Equal(0, (int)first["ErrorCode"]);
            // The first successful login reports 1 and the second reports 0.
            Assert.Equal(1, (int)first["IsUserFirstLogin"]);
            Assert.Equal(0, (int)second["IsUserFirstLogin"]);
            Assert.Single(Store.Devices.Keys, DbManagement.GetDeviceId());
            Assert.Equal(1, (int)wrong["ErrorCode"]);
            Assert.Equal("Invalid UserName or Password", (string)wrong["ErrorDescription"]);
        }

        [Fact]
        public void ChangedPasswordLogsInAndIsNotAFirstLogin()
        {
            // Store.Settings.Users is static and lives for the whole test run, so a random
            // two-digit suffix gives a VKN that other runs in the same process are unlikely to
            // reuse. The server compares passwords exactly, and a login with plain "Eski123" is
            // meant to match the stored hash. So the client must send the hash of the typed
            // password.
            var vkn = "98765432" + new Random().Next(10, 99);
            Store.Settings.Users.Add(new EdefterApiSwitch.User { UserName = vkn, UserPassword = FileManagement.CalculateStringHash("Eski123") });
            // This login makes the later login with the new password not a first login.
            Harness.Post("UserLogin", new { VKN = vkn, UserPassword = "Eski123" });

            var refused = Harness.Post("ChangeUserPass", new { UserName = vkn, UserPassword = "yanlis", NewUserPassword = "Yeni456" });
            var change = Harness.Post("ChangeUserPass", new { UserName = vkn, UserPassword = "Eski123", NewUserPassword = "Yeni456" });
            var login = Harness.Post("UserLogin", new { VKN = vkn, UserPassword = "Yeni456" });

            Assert.Equal(1, (int)refused["ErrorCode"]);
            Assert.Equal(0, (int)change["ErrorCode"]);
            Assert.Equal(0, (int)login["ErrorCode"]);
            Assert.Equal(0, (int)login["IsUserFirstLogin"]);
            // After the change, the old password must be refused.
            Assert.Equal(1, (int)Harness.Post("UserLogin", new { VKN = vkn, UserPassword = "Eski123" })["ErrorCode"]);
        }

        [Fact]
        public void EdefterListJoinsClientRowsWithTheirStepAndTheServersReadyList()
        {
            var folder = Harness.WatchedFolder();
            var group = new LedgerGroup().WriteTo(folder);
            FileManagement.SendFilesToQueue();
            // Seeds the server's received list with this device's MAC address. GetHostEdefterList
            // filters on that MAC address and on the insertion date, so this ledger comes back in
            // the client's list.
            Store.Received.Enqueue(new ReceivedLedger { FileName = "1111111111-202312-Y-000000.xml", DocumentId = "D1", TaxPayerTaxNo = "1111111111", TaxPayerTitle = "Merkez A.Ş.", MacAddress = DbManagement.GetDeviceMacAddress(), InsertionDate = DateTime.Now });

            var response = Harness.Post("GetEdefterList", new { });

            var data = (JArray)response["Data"];
            // TotalCount must equal the number of rows, so the whole joined list comes back in one
            // page.
            Assert.Equal(data.Count, (int)response["TotalCount"]);
            Assert.Contains(data, x => (string)x["FileName"] == group.Name("YB"));
            var ledger = data.Single(x => (string)x["FileName"] == group.Name("Y"));
            Assert.Equal("Kuyruğa eklendi", (string)ledger["FileStepDescription"]);
            Assert.Equal("Yevmiye defteri", (string)ledger["FileType"]);
            // The host row is expected without ".xml". The seeded ledger sets no Donem, so the
            // expected 202312 can only come from the second dash-separated part of its file name.
            var host = data.Single(x => (string)x["FileName"] == "1111111111-202312-Y-000000");
            Assert.Equal("Başarılı", (string)host["FileStepDescription"]);
            Assert.Equal("202312", (string)host["Donem"]);
        }
    }
}
