/*
 * Checks rules of the helper libraries directly, with no database or server: RSA signing with
 * SHA-256, AES file encryption and its padding, RSA decryption of out-of-range input, log entries
 * added from many tasks, GET timeouts, multi-byte TLV tags, PVV, CVV and retail MAC values, and
 * string and amount conversions.
 */
using EDefter.Operations;
using Elrotix.Core.Encryption.AES;
using Elrotix.Core.Encryption.RSA;
using RalraTec;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace EDefter.Tests
{
    /// <summary>
    /// Rules of the helper libraries under the jobs: signing and encryption, logging, HTTP,
    /// TLV, card values and conversions.
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void SignaturesAreSha256()
        {
            using var rsa = System.Security.Cryptography.RSA.Create(2048);
            var data = new byte[] { 1, 2, 3 };

            // The private parameters sign; the test then checks the result both with .NET's
            // SHA-256 PKCS#1 verification and with the library's own verifier using only the
            // public part.
            var signature = KeyManagement.RSASignData(data, rsa.ExportParameters(true));

            Assert.True(rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            Assert.True(KeyManagement.RSAVerifyData(data, signature, rsa.ExportParameters(false)));
        }

        [Fact]
        public void AesFileEncryptionWithPaddingReadsBackTheWholeFile()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            // 3 MiB plus 7 bytes, 3145735 in all, so the length is not a multiple of the 16-byte
            // AES block.
            var bytes = new byte[3 * 1048576 + 7];
            new Random(1).NextBytes(bytes);
            File.WriteAllBytes(Path.Combine(folder, "plain"), bytes);
            var key = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            var iv = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));

            Assert.True(new AESFileEncryption(new FileInfo(Path.Combine(folder, "plain")), new FileInfo(Path.Combine(folder, "enc")), key, iv, PaddingMode.PKCS7).Encrypt());
            Assert.True(new AESFileEncryption(new FileInfo(Path.Combine(folder, "enc")), new FileInfo(Path.Combine(folder, "dec")), key, iv, PaddingMode.PKCS7).Decrypt());

            // 3145735 plus 9 is 3145744, the next multiple of 16. PKCS7 then adds one whole block
            // of 16 because that length is already aligned, giving 3145760 bytes.
            Assert.Equal(bytes.Length + 9 + 16, new FileInfo(Path.Combine(folder, "enc")).Length);
            var decrypted = File.ReadAllBytes(Path.Combine(folder, "dec"));
            // Decryption removes only the PKCS7 block, so the 9 added bytes stay at the end, each
            // with the value 32.
            Assert.Equal(bytes.Length + 9, decrypted.Length);
            Assert.Equal(bytes, decrypted.Take(bytes.Length));
            Assert.All(decrypted.Skip(bytes.Length), x => Assert.Equal(32, x));
        }

        [Fact]
        public void RsaThatTheNativeLibraryRefusesIsAFailure()
        {
            // The modulus is 0x0B, that is 11.
            var key = new RSAResult { sbModulus = new System.Text.StringBuilder("0B") };

            // 0xFF is 255, larger than the modulus of 11, so DeSign is expected to return false;
            // 0x02 is below the modulus and succeeds.
            Assert.False(new RSAStringEncryption("FF", key).DeSign());
            Assert.True(new RSAStringEncryption("02", key).DeSign());
        }

        [Fact]
        public void LogEntriesAddedFromManyTasksAreAllKept()
        {
            var thread = Environment.CurrentManagedThreadId;
            // Draining the FILE log first removes entries left by earlier code, so the count below
            // is exact.
            pLogger.REMOVE(Log.LogType.FILE);

            // Every call passes the thread id captured above, although the calls run on pool
            // threads, so all 20000 entries belong to one key.
            Parallel.For(0, 20000, i => pLogger.ADD(thread, "T000001", "library-test-entry", "INF", "test", Log.LogType.FILE));

            // REMOVE returns the drained text keyed by thread id.
            Assert.Equal(20000, Regex.Matches(pLogger.REMOVE(Log.LogType.FILE)[thread], "library-test-entry").Count);
        }

        [Fact]
        public void TimeoutIsKeptForGetRequests()
        {
            // Port 0 asks the system for a free port. The listener accepts the connection but
            // never answers, so the request can only end by its 1000 ms timeout.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var status = HttpStatusCode.OK;
                var watch = Stopwatch.StartNew();

                pUtil.ExecuteHttpRequestWithTimout($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/", 1000, "GET", null, null, ref status);

                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30));
                Assert.Equal(HttpStatusCode.RequestTimeout, status);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void TlvTagOfThreeBytesIsReadWhole()
        {
            // In BER-TLV, 9F has all five low bits set, so the tag goes on; 81 has its high bit
            // set, so it goes on again; 01 ends it. That gives tag 9F8101, length 02 and value
            // ABCD.
            string tlv = "9F810102ABCD", tag = "", length = "", value = "";
            int index = 0;

            Assert.True(Tlv.TlvParse(ref tlv, ref tag, ref length, ref value, ref index));

            Assert.Equal("9F8101", tag);
            Assert.Equal("ABCD", value);
        }

        [Fact]
        public void CardValuesAreDecimalAndTheRetailMacIsSingleDesPerBlock()
        {
            var des = new scDes();
            string keyA = "0123456789ABCDEF", keyB = "FEDCBA9876543210";

            // Their last encryption holds only two decimal digits, so letters are decimalised.
            Assert.Equal("0053", des.GeneratePVV("0000000000000271", keyA, keyB));
            Assert.Equal("360", des.GenerateCVV("0000000000000035268", keyA, keyB));

            var data = "00112233445566778899AABBCCDDEEFF";
            // ISO 9797-1 method 2 appends 80 and then zeros up to a block boundary. The 16 data
            // bytes are already two full blocks, so it adds a whole block of 8000000000000000, the
            // same as method 1 over the data with that block appended. keyA+keyB is a 16-byte
            // double-length key.
            Assert.Equal(des.GenerateMacISO9797_1_M2_ALG3(data, keyA + keyB, ""), des.GenerateMacISO9797_1_M1_ALG3(data + "8000000000000000", keyA + keyB, ""));
        }

        [Fact]
        public void ConversionsKeepEveryCharacterAndDigit()
        {
            // Each Turkish letter becomes one byte: İ becomes DD and Ş becomes DE.
            Assert.Equal("DDDE", pConvertor.StrToHex("İŞ"));
            // Only the doubled slash in the path is merged; the two slashes after "http:" are
            // kept.
            Assert.Equal("http://host/dir/file", pUtil.FixPathSlashes("http://host/dir//file"));
            Assert.Equal("1234", pUtil.DecimalToKurus(12.34m));
            // Amounts always keep two decimal places: 12.3 becomes "1230" and 12 becomes "1200".
            Assert.Equal("1230", pUtil.DecimalToKurusString(12.3m));
            Assert.Equal("1200", pUtil.DecimalToKurusString(12m));
        }
    }
}
