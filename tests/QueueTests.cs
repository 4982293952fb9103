/*
 * Tests FileManagement.SendFilesToQueue against an emptied database and a new watched folder for
 * each test. Each test writes one or more LedgerGroups, sometimes altered, runs the queue job, and
 * then reads back FileProcess, FileDataPrep and QueueLog. The CHECK_FORMAT, CHECK_CROSS_VALIDATION
 * and CHECK_COUNTER_SIGNATURE settings are switched on only inside a using block, and the rule
 * check goes to the EdefterApiSwitch server. One test calls DbManagement.CheckEdefterGroup
 * directly with a hand-made group.
 */
using EdefterApiSwitch;
using EDefter.Entities;
using EDefter.Enums;
using EDefter.Model;
using EDefter.Operations;
using Edefter.Core.FileOperation;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace EDefter.Tests
{
    /// <summary>
    /// FileManagement.SendFilesToQueue, as the queue timer calls it, on a folder set through
    /// UpdateEdefterPath, with the rule checker of the server stand-in.
    /// </summary>
    [Collection("EDefter")]
    public class QueueTests
    {
        private readonly string folder;

        public QueueTests()
        {
            Harness.ResetDatabase();
            folder = Harness.WatchedFolder();
        }

        /// <summary>
        /// Each read opens a new context and builds the list before the context is disposed, so the
        /// rows reflect what the job has committed.
        /// </summary>
        private static List<FileProcess> Files()
        {
            using var db = new EDefterDbContext();
            return db.FileProcess.ToList();
        }

        private static List<QueueLog> Logs()
        {
            using var db = new EDefterDbContext();
            return db.QueueLog.ToList();
        }

        [Fact]
        public void GoodGroupIsQueuedOnceWithWhatTheXmlSays()
        {
            var group = new LedgerGroup().WriteTo(folder);

            FileManagement.SendFilesToQueue();
            // The second run must not add the group again.
            FileManagement.SendFilesToQueue();

            var files = Files();
            // The ledger and the berat give two rows; the GIB berat does not get a row of its own.
            Assert.Equal(2, files.Count);
            Assert.Single(files.Select(x => x.GroupId).Distinct());
            Assert.All(files, x => Assert.Equal((int)FILE_STEP.File_Queued, x.FileStepId));
            Assert.All(files, x => Assert.Equal((int)FILE_STATUS.QUEUED, x.FileStatusId));
            using (var db = new EDefterDbContext())
            {
                var ledgerId = files.Single(f => f.FilePath == group.LedgerPath(folder)).FileId;
                var ledger = db.FileDataPrep.Single(x => x.FileId == ledgerId);
                Assert.Equal(group.Vkn, ledger.TaxPayerTaxNo);
                Assert.Equal("Örnek Ticaret A.Ş.", ledger.TaxPayerTitle);
                Assert.Equal("Ayşe Yılmaz SMMM", ledger.AccountantTitle);
                Assert.Equal(group.UniqueId, ledger.DocumentId);
                Assert.Equal(group.LedgerDigest, ledger.CounterSignature);
                // Built from the template's period start and end, which Fill sets from Period
                // "202401".
                Assert.Equal("2024-01-01 - 2024-01-28", ledger.Donem);
                Assert.Equal(EDEFTER_TYPE.Yemviye, ledger.DokumanTipi);
            }
            var logs = Logs();
            Assert.Equal(2, logs.Count);
            Assert.All(logs, x => Assert.Equal("Dosya başarıyla kuyruğa eklenmiştir", x.QueueStep));
            Assert.All(logs, x => Assert.Equal((int)STATUS.INACTIVE, x.StatusId));
            // No extracted XML is left in the watched folder after queueing.
            Assert.Empty(Directory.GetFiles(folder, "*.xml"));
        }

        [Fact]
        public void TheGibBeratListedFirstIsNotTakenForTheLedger()
        {
            var names = new[] { "GIB-1234567890-202401-YB-000000.zip", "1234567890-202401-Y-000000.zip", "1234567890-202401-YB-000000.zip" };
            // All three names fall in one group with FILE_TYPE.UNDEFINED, and CheckEdefterGroup
            // sets each type on the same objects, in place.
            var group = names.Select(x => new FileObj { FileName = x, FilePath = x, FileType = FILE_TYPE.UNDEFINED }).GroupBy(x => "group").Single();

            Assert.True(DbManagement.CheckEdefterGroup(group));

            Assert.Equal(FILE_TYPE.ONAYLI_BERAT_GIB, group.First().FileType);
            Assert.Equal(FILE_TYPE.EDEFTER, group.ElementAt(1).FileType);
            Assert.Equal(FILE_TYPE.ONAYLI_BERAT, group.Last().FileType);
        }

        [Fact]
        public void SplitLedgerIsQueuedPartByPartAndAMissingPartIsLogged()
        {
            // Parts 1, 2 and 4 are written and part 3 is left out.
            new LedgerGroup { Part = "000001" }.WriteTo(folder);
            new LedgerGroup { Part = "000002" }.WriteTo(folder);
            new LedgerGroup { Part = "000004" }.WriteTo(folder);

            FileManagement.SendFilesToQueue();

            var files = Files();
            // Parts 1 and 2 each give a ledger and a berat, which makes 4 rows in 2 groups; part 4
            // is held back because part 3 is missing.
            Assert.Equal(4, files.Count);
            Assert.Equal(2, files.Select(x => x.GroupId).Distinct().Count());
            Assert.DoesNotContain(files, x => x.FileName.Contains("000004"));
            Assert.Contains(Logs(), x => x.QueueStep == "Parça No 3 eksiktir" && x.FileStatusId == (int)FILE_STATUS.ADD_TO_QUEUE_ERROR);
        }

        [Fact]
        public void XsdFailureIsLoggedAndCheckFormatDecidesWhetherItIsQueued()
        {
            // With the signature block moved ahead of the XBRL content, the ledger fails the XSD
            // check.
            var group = new LedgerGroup { SignatureFirst = true }.WriteTo(folder);

            using (Harness.Setting("CHECK_FORMAT", "1"))
                FileManagement.SendFilesToQueue();

            Assert.Empty(Files());
            var log = Logs().Single(x => x.FilePath == group.LedgerPath(folder));
            // The message names the extracted XML, which is the zip path with .zip changed to
            // .xml.
            Assert.Equal(group.LedgerPath(folder).Replace(".zip", ".xml") + " xsd kontrolü hatalıdır!", log.QueueStep);
            Assert.Equal((int)FILE_STATUS.ADD_TO_QUEUE_ERROR, log.FileStatusId);

            // With the setting restored, the same group is queued despite the XSD failure.
            FileManagement.SendFilesToQueue();

            Assert.Equal(2, Files().Count);
        }

        [Fact]
        public void LedgerWithoutItsDocumentInfoIsQueuedAsOtherWhileFormatIsNotChecked()
        {
            var group = new LedgerGroup().WriteTo(folder);
            // The zip is deleted first because Create mode cannot open an existing file.
            File.Delete(group.LedgerPath(folder));
            using (var zip = ZipFile.Open(group.LedgerPath(folder), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry(group.Name("Y") + ".xml").Open()))
                writer.Write(group.LedgerXml.Replace("gl-cor:entriesType", "gl-cor:entriesComment"));

            FileManagement.SendFilesToQueue();

            var ledger = Files().Single(x => x.FilePath == group.LedgerPath(folder));
            using var db = new EDefterDbContext();
            Assert.Equal(EDEFTER_TYPE.Other, db.FileDataPrep.Single(x => x.FileId == ledger.FileId).DokumanTipi);
            Assert.All(Logs(), x => Assert.Equal((int)FILE_STATUS.QUEUED, x.FileStatusId));
        }

        [Fact]
        public void RuleCheckFailureIsNotCheckedAgainPastTheMaximumTries()
        {
            // A credit of 900.00 instead of the default 1000.00 makes the server's rule check
            // fail.
            var group = new LedgerGroup { Credit = "900.00" }.WriteTo(folder);

            // Seven runs, two more than the five tries recorded below.
            using (Harness.Setting("CHECK_FORMAT", "1"))
                for (var i = 0; i < 7; i++)
                    FileManagement.SendFilesToQueue();

            Assert.Empty(Files());
            var log = Logs().Single(x => x.FilePath == group.LedgerPath(folder));
            // The stored message begins with a space.
            Assert.Equal(" Sch Kontrolü Hatalıdır", log.QueueStep);
            Assert.Equal((int)FILE_STATUS.ADD_TO_QUEUE_ERROR, log.FileStatusId);
            Assert.Equal((int)IS_VALID_SCH.FALSE, log.IsSchValid);
            Assert.Equal((int)IS_VALIDATION_SCH_DONE.TRUE, log.IsSchValidationDone);
            // Tries stop at 5, even though the job ran 7 times.
            Assert.Equal(5, log.SchTryCount);
        }

        [Fact]
        public void PackageWithTwoEntriesOrAGroupMissingAFileIsNotQueued()
        {
            var twoEntries = new LedgerGroup { TwoEntries = true }.WriteTo(folder);
            // This group has no GIB berat, and it produces no log row at all.
            new LedgerGroup { Vkn = "1111111111", WithGib = false }.WriteTo(folder);

            FileManagement.SendFilesToQueue();

            Assert.Empty(Files());
            var log = Logs().Single(x => x.FilePath == twoEntries.LedgerPath(folder));
            Assert.Equal("Paket birden fazla dosya içermektedir", log.QueueStep);
            Assert.DoesNotContain(Logs(), x => x.FilePath.Contains("1111111111"));
        }

        [Fact]
        public void DifferentSignaturesFailCrossValidation()
        {
            // The berat gets a signature that differs from the ledger's.
            var group = new LedgerGroup { BeratSignature = "BASKA-IMZA" }.WriteTo(folder);

            using (Harness.Setting("CHECK_CROSS_VALIDATION", "1"))
                FileManagement.SendFilesToQueue();

            Assert.Empty(Files());
            // Both the ledger and the berat are logged with the failure.
            Assert.Equal(2, Logs().Count(x => x.QueueStep == "Çapraz doğrulama kontrolü hatalıdır"));
        }

        [Fact]
        public void CounterSignatureTheServerReceivedIsADuplicate()
        {
            var group = new LedgerGroup().WriteTo(folder);
            // The server is told it has already received a berat with this file name and counter
            // signature, so the group is seen as a duplicate.
            Store.Received.Enqueue(new ReceivedLedger { FileName = group.Name("YB") + ".xml", CounterSignature = group.BeratDigest });

            using (Harness.Setting("CHECK_COUNTER_SIGNATURE", "1"))
                FileManagement.SendFilesToQueue();

            Assert.Empty(Files());
            Assert.Equal(2, Logs().Count(x => x.QueueStep == "Dosya mükerrer"));
        }
    }
}
