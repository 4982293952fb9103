using SharpCompress.Compressors.LZMA;
using System;
using System.IO;

namespace Elrotix.Core.Compress
{
    public class LzmaSdkCompress
    {
        /// <summary>
        /// Writes the source in the LZMA SDK's .lzma layout: 5 property bytes, the uncompressed
        /// length as 8 little-endian bytes, then the compressed stream.
        /// </summary>
        public void Compress(FileInfo source, FileInfo destination)
        {
            using (var input = source.OpenRead())
            using (var output = new FileStream(destination.FullName, FileMode.Create, FileAccess.Write))
            {
                using (var lzma = new LzmaStream(new LzmaEncoderProperties(), false, output))
                {
                    output.Write(lzma.Properties, 0, lzma.Properties.Length);
                    output.Write(BitConverter.GetBytes(input.Length), 0, 8);
                    input.CopyTo(lzma);
                }
            }
        }
    }
}
