using System.IO;

namespace Protocol
{
    /// <summary>
    /// CRC-16/CCITT (polynomial 0x1021, seed 0xFFFF, no reflection, no final XOR): the one checksum of firmware files,
    /// protected files and NMS frames.
    /// </summary>
    public static class Crc16
    {
        private const ushort Polynomial = 0x1021;
        private const ushort Seed = 0xFFFF;

        public static ushort Update(ushort crc, byte value)
        {
            crc ^= (ushort)(value << 8);
            for (int bit = 0; bit < 8; bit++)
                crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ Polynomial) : (ushort)(crc << 1);
            return crc;
        }

        public static ushort Compute(byte[] data)
        {
            return Compute(data, 0, data.Length);
        }

        public static ushort Compute(byte[] data, int offset, int count)
        {
            ushort crc = Seed;
            for (int i = offset; i < offset + count; i++)
                crc = Update(crc, data[i]);
            return crc;
        }

        /// <summary>CRC of <paramref name="count"/> bytes of a stream from <paramref name="start"/>.</summary>
        public static ushort Compute(Stream stream, long start, long count)
        {
            ushort crc = Seed;
            stream.Position = start;
            for (long i = 0; i < count; i++)
            {
                int value = stream.ReadByte();
                if (value < 0)
                    throw new EndOfStreamException();
                crc = Update(crc, (byte)value);
            }
            return crc;
        }

        public static ushort Compute(ref MemoryStream stream, long start, long count)
        {
            return Compute((Stream)stream, start, count);
        }
    }
}
