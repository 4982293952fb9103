/*
 * Tests the transfer step that follows queueing. Each test writes a ledger pair into a fresh
 * watched folder and runs SendFilesToQueue so the pair gets FileProcess rows. It then calls
 * TransferQueuedFiles and reads the outcome from the database, from Store.Received and, in one
 * case, from the GetEdefterList endpoint. Between queueing and transfer, each test changes config
 * rows, devices, files on disk or a setting to steer its case.
 */
using EdefterApiSwitch;
using EDefter.Enums;
using EDefter.Model;
using EDefter.Operations;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using Xunit;

namespace EDefter.Tests
{
    /// <summary>
    /// FileManagement.TransferQueuedFiles, as the file-sending timer calls it, on pairs the queue
    /// scan queued, against the server stand-in.
    /// </summary>
    [Collection("EDefter")]
    public class TransferTests
    {
        private readonly string folder;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts from a reset database
        /// and its own watched folder.
        /// </summary>
        public TransferTests()
        {
            Harness.ResetDatabase();
            folder = Harness.WatchedFolder();
        }

        /// <summary>
        /// Opens a new context on each call, so values saved by the transfer are read fresh. Single
        /// throws if the path has no row or has several. The name hides System.IO.File inside this
        /// class, which is why the locked-file test spells that type out.
        /// </summary>
        private static FileProcess File(string path)
        {
            using var db = new EDefterDbContext();
            return db.FileProcess.Single(x => x.FilePath == path);
        }

        [Fact]
        public void GoodPairReachesTheServerAndIsListed()
        {
            var group = new LedgerGroup().WriteTo(folder);
            // Queueing runs first so the pair has FileProcess rows for the transfer to pick up.
            FileManagement.SendFilesToQueue();

            FileManagement.TransferQueuedFiles();

            var received = Store.Received.Single(x => x.DocumentId == group.UniqueId);
            Assert.Equal(group.LedgerXml, received.Xml);
            Assert.Equal(group.Name("Y") + ".xml", received.FileName);
            Assert.Equal(group.LedgerDigest, received.CounterSignature);
            // The second file of the pair arrives under the same unique id with a B prefix.
            Assert.Contains(Store.Received, x => x.DocumentId == "B" + group.UniqueId);
            foreach (var path in new[] { group.LedgerPath(folder), group.BeratPath(folder) })
            {
                Assert.Equal((int)FILE_STEP.File_Sent, File(path).FileStepId);
                Assert.Equal((int)FILE_STATUS.SENT, File(path).FileStatusId);
            }
            Assert.Empty(Directory.EnumerateFileSystemEntries("/tmp/EncryptedFiles"));

            // The list names the ledger without its .xml extension, and gives display texts for
            // its status and type.
            var list = (JArray)Harness.Post("GetEdefterList", new { })["Data"];
            var ledger = list.Single(x => (string)x["FileName"] == group.Name("Y"));
            Assert.Equal("Gönderildi", (string)ledger["Status"]);
            Assert.Equal("Yevmiye defteri", (string)ledger["FileType"]);
        }

        [Fact]
        public void SameDocumentAgainIsSentBefore()
        {
            var group = new LedgerGroup().WriteTo(folder);
            FileManagement.SendFilesToQueue();
            FileManagement.TransferQueuedFiles();

            // The same pair written to a new folder gets new rows for the same document, and the
            // assertions expect it to be marked as sent before rather than sent again.
            var again = Harness.WatchedFolder();
            group.WriteTo(again);
            FileManagement.SendFilesToQueue();
            FileManagement.TransferQueuedFiles();

            Assert.Equal((int)FILE_STEP.File_Sent_Before, File(group.LedgerPath(again)).FileStepId);
            Assert.Equal((int)FILE_STATUS.SENT, File(group.LedgerPath(again)).FileStatusId);

            var third = Harness.WatchedFolder();
            group.WriteTo(third);
            FileManagement.SendFilesToQueue();
            // With the eligibility check off for this one call, the repeat goes further and stops
            // at the session key step, still with status SENT.
            using (Harness.Setting("CheckEdefterEligibity", "0"))
                FileManagement.TransferQueuedFiles();

            Assert.Equal((int)FILE_STEP.File_SessionKey_Failed, File(group.LedgerPath(third)).FileStepId);
            Assert.Equal((int)FILE_STATUS.SENT, File(group.LedgerPath(third)).FileStatusId);
            // Two documents in total: the ledger and its B-prefixed pair from the first run.
            // Neither repeat added one.
            Assert.Equal(2, Store.Received.Count(x => x.DocumentId.EndsWith(group.UniqueId)));
        }

        [Fact]
        public void DelayedTaxpayerIsNotSentBeforeItsDay()
        {
            var group = new LedgerGroup { Vkn = "5555555555" }.WriteTo(folder);
            FileManagement.SendFilesToQueue();

            // A second run shows that the restriction still holds after the first run.
            FileManagement.TransferQueuedFiles();
            FileManagement.TransferQueuedFiles();

            var ledger = File(group.LedgerPath(folder));
            Assert.Equal((int)FILE_STEP.File_Restricted, ledger.FileStepId);
            Assert.Equal(3, ledger.DelayedDays);
            Assert.Equal((int)FILE_STATUS.QUEUED, ledger.FileStatusId);
            Assert.DoesNotContain(Store.Received, x => x.DocumentId == group.UniqueId);
        }

        [Fact]
        public void RefusedFileCountsATryOrEndsInProcessingError()
        {
            var first = new LedgerGroup().WriteTo(folder);
            var last = new LedgerGroup { Vkn = "2222222222" }.WriteTo(folder);
            FileManagement.SendFilesToQueue();
            using (var db = new EDefterDbContext())
            {
                // The Vkn appears in the written paths, so this picks out both files of the second
                // pair and puts them at the retry limit.
                foreach (var file in db.FileProcess.Where(x => x.FilePath.Contains("2222222222")))
                    file.TryTransferCount = DbManagement.GetConfigSettings(db).MaxTryTransferCount;
                db.SaveChanges();
            }
            // With no devices in Store, the assertions expect every transfer in this run to be
            // refused.
            Store.Devices.Clear();

            FileManagement.TransferQueuedFiles();

            foreach (var path in new[] { first.LedgerPath(folder), first.BeratPath(folder) })
            {
                Assert.Equal((int)FILE_STEP.File_Sent_Error, File(path).FileStepId);
                // The first pair started at zero tries, so one refusal brings its count to 1.
                Assert.Equal(1, File(path).TryTransferCount);
            }
            foreach (var path in new[] { last.LedgerPath(folder), last.BeratPath(folder) })
                Assert.Equal((int)FILE_STATUS.PROCESSING_ERROR, File(path).FileStatusId);
            Assert.DoesNotContain(Store.Received, x => x.DocumentId == first.UniqueId);
        }

        [Fact]
        public void GoneFileIsDeletedAndLockedFileWaits()
        {
            var gone = new LedgerGroup().WriteTo(folder);
            var locked = new LedgerGroup { Vkn = "3333333333" }.WriteTo(folder);
            FileManagement.SendFilesToQueue();
            // The ledger disappears after its row exists, so the transfer meets a queued file that
            // is no longer on disk.
            System.IO.File.Delete(gone.LedgerPath(folder));

            // FileShare.None keeps the transfer from opening this ledger until the stream is
            // disposed right after the call.
            using (new FileStream(locked.LedgerPath(folder), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                FileManagement.TransferQueuedFiles();

            Assert.Equal((int)FILE_STATUS.DELETED, File(gone.LedgerPath(folder)).FileStatusId);
            var ledger = File(locked.LedgerPath(folder));
            Assert.Equal((int)FILE_STEP.File_Locked, ledger.FileStepId);
            Assert.Equal(1, ledger.TryLockedCount);
            Assert.Equal((int)FILE_STATUS.QUEUED, ledger.FileStatusId);
        }
    }
}
