/*
 * Tests ServiceManagement.CallSendInvalidFile, which reports files whose transfer failed and queue
 * entries that failed their checks to the EdefterApiSwitch server's Store.InvalidFiles, then marks
 * them MERKEZ_INFORMED. Each test starts from an emptied database, a registered device and a new
 * watched folder, since xUnit builds a new instance for every test. When the server cannot be
 * reached, nothing is marked and the next run reports the entries.
 */
using EdefterApiSwitch;
using EDefter.Enums;
using EDefter.Operations;
using System.Linq;
using Xunit;

namespace EDefter.Tests
{
    /// <summary>
    /// ServiceManagement.CallSendInvalidFile, as the invalid-file timer calls it.
    /// </summary>
    [Collection("EDefter")]
    public class InvalidFileTests
    {
        private readonly string folder;

        public InvalidFileTests()
        {
            Harness.ResetDatabase();
            folder = Harness.WatchedFolder();
        }

        [Fact]
        public void FailedFilesAndFailedQueueEntriesAreReportedAndMarked()
        {
            var failed = new LedgerGroup().WriteTo(folder);
            // The second group has two entries in its package, so it fails while being queued and
            // appears only in QueueLog.
            var broken = new LedgerGroup { Vkn = "4444444444", TwoEntries = true }.WriteTo(folder);
            FileManagement.SendFilesToQueue();
            using (var db = new EDefterDbContext())
            {
                // Setting every file's try count to the configured maximum makes the failed
                // transfer below final and not a retry.
                foreach (var file in db.FileProcess)
                    file.TryTransferCount = DbManagement.GetConfigSettings(db).MaxTryTransferCount;
                db.SaveChanges();
            }
            // Once the server's device list is cleared, the transfer that follows is expected to
            // fail, which gives the File_Sent_Error checked below.
            Store.Devices.Clear();
            FileManagement.TransferQueuedFiles();

            ServiceManagement.CallSendInvalidFile();

            // Last is used because Store keeps reports from earlier tests in the collection.
            var fileReport = Store.InvalidFiles.Last(x => (string)x["FileName"] == failed.Name("Y") + ".zip");
            Assert.Equal((int)FILE_STEP.File_Sent_Error, (int)fileReport["FileStepId"]);
            Assert.Equal("Gönderim hatası", (string)fileReport["FileStepDescription"]);
            var queueReport = Store.InvalidFiles.Last(x => (string)x["FileName"] == broken.Name("Y") + ".zip");
            Assert.Equal((int)FILE_STATUS.MERKEZ_ERROR_HANDLING, (int)queueReport["FileStepId"]);
            Assert.Equal("Paket birden fazla dosya içermektedir", (string)queueReport["FileStepDescription"]);
            using (var db = new EDefterDbContext())
            {
                // The two rows are the failed group's ledger and berat; the broken group never
                // reached FileProcess.
                Assert.Equal(2, db.FileProcess.Count(x => x.FileStatusId == (int)FILE_STATUS.MERKEZ_INFORMED && x.IsMerkezInformed == 1));
                var log = db.QueueLog.Single(x => x.FilePath == broken.LedgerPath(folder));
                Assert.Equal((int)FILE_STATUS.MERKEZ_INFORMED, log.FileStatusId);
                Assert.Equal(1, log.IsMerkezInformed);
            }
            Assert.Empty(DbManagement.GetErrorProcessedFiles());
            Assert.Empty(DbManagement.GetErrorQueuedFiles());
        }

        [Fact]
        public void NothingIsMarkedWhileTheServerIsUnreachableAndTheNextRunSendsThem()
        {
            var broken = new LedgerGroup { TwoEntries = true }.WriteTo(folder);
            FileManagement.SendFilesToQueue();
            // Later runs are compared with this count, because the store is shared by every test.
            var before = Store.InvalidFiles.Count;

            // Nothing listens on port 7999, so the call fails; the using block puts the real
            // address back before the second run.
            using (Harness.Setting("EDEFTER_API_SWTICH_URL", "http://127.0.0.1:7999/EdefterApiSwitch"))
                ServiceManagement.CallSendInvalidFile();

            Assert.Equal(before, Store.InvalidFiles.Count);
            // The unreported queue entry is still pending after the failed call.
            Assert.Single(DbManagement.GetErrorQueuedFiles());

            ServiceManagement.CallSendInvalidFile();

            Assert.Contains(Store.InvalidFiles, x => (string)x["FileName"] == broken.Name("Y") + ".zip");
            Assert.Empty(DbManagement.GetErrorQueuedFiles());
        }
    }
}
