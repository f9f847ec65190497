/*
 * Inflates zlib-format data, either from a stream into a new MemoryStream rewound to its start, or
 * from a byte array into a new byte array. Malformed input makes CopyTo throw, and Protector turns
 * that into its own DataException.
 */
using System.IO;
using System.IO.Compression;

namespace Norvinia.Conversions
{
    public static class Compressor
    {
        /// <summary>
        /// Decompress input stream
        /// </summary>
        /// <param name="s">Input stream</param>
        /// <returns>Decompressed stream</returns>
        public static MemoryStream Decompress(Stream s)
        {
            // A seekable stream is always inflated from its first byte, whatever the caller had
            // already read from it; a non-seekable one is read from where it stands.
            if (s.CanSeek)
            {
                s.Position = 0;
            }
            // leaveOpen is true, so disposing the zlib reader leaves the caller's stream open, and
            // closing it stays the caller's job.
            using (ZLibStream newStream = new ZLibStream(s, CompressionMode.Decompress, true))
            {
                MemoryStream ms = new MemoryStream();
                newStream.CopyTo(ms);
                ms.Position = 0;
                return ms;
            }
        }

        /// <summary>
        /// Decompress data in byte array
        /// </summary>
        /// <param name="inputBuffer">Input buffer</param>
        /// <returns>Decompressed stream in byte array</returns>
        public static byte[] Decompress(byte[] inputBuffer)
        {
            using (MemoryStream inputStream = (new MemoryStream(inputBuffer, false)))
            {
                using (ZLibStream newStream = new ZLibStream(inputStream, CompressionMode.Decompress, true))
                {
                    using (MemoryStream outputStream = new MemoryStream())
                    {
                        newStream.CopyTo(outputStream);
                        return outputStream.ToArray();
                    }
                }
            }
        }
    }
}
