/*
 * Compresses a 500-times repeated XML line with LzmaSdkCompress and checks that the output is
 * smaller than the input and uses the LZMA SDK layout: 5 property bytes, then the uncompressed
 * length as an 8-byte Int64, then the raw stream. SharpCompress's LzmaStream then decodes it back
 * to the same UTF-8 text.
 */
using Elrotix.Core.Compress;
using SharpCompress.Compressors.LZMA;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace EDefter.Tests
{
    public class CompressionTests
    {
        [Fact]
        public void LzmaCompressionOfTheTransferReadsBackInTheSdkLayout()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var source = new FileInfo(Path.Combine(folder, "ledger.xml"));
            var text = string.Concat(Enumerable.Repeat("<gl-cor:entryDetail>Örnek</gl-cor:entryDetail>\n", 500));
            File.WriteAllText(source.FullName, text);
            var destination = new FileInfo(Path.Combine(folder, "ledger.comp"));

            new LzmaSdkCompress().Compress(source, destination);

            var compressed = File.ReadAllBytes(destination.FullName);
            Assert.True(compressed.Length < source.Length);
            // The length is read at offset 5, right after the five property bytes; BitConverter
            // uses the machine's byte order, little-endian on the usual platforms.
            Assert.Equal(source.Length, BitConverter.ToInt64(compressed, 5));
            // The raw data starts at offset 13 (5 property bytes plus 8 length bytes), so both the
            // slice and the compressed size leave out that header.
            using var lzma = new LzmaStream(compressed.Take(5).ToArray(), new MemoryStream(compressed, 13, compressed.Length - 13), compressed.Length - 13, source.Length);
            Assert.Equal(text, new StreamReader(lzma, Encoding.UTF8).ReadToEnd());
        }
    }
}
