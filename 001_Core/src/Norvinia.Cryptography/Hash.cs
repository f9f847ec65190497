using System.IO;

namespace Norvinia.Cryptography
{
    /// <summary>
    /// The checksums of protected files, firmware files and NMS frames: CRC-16 through Protocol.Crc16, CRC-32 through
    /// App.Logging.Crc32.
    /// </summary>
    public static class Hash
    {
        /// <summary>
        /// True when the last two bytes of <paramref name="data"/> hold, high byte first, the CRC-16 of the bytes before them.
        /// </summary>
        public static bool CheckCRC(byte[] data)
        {
            if (data.Length < 2)
                return false;
            ushort stored = (ushort)(data[data.Length - 2] << 8 | data[data.Length - 1]);
            return stored == global::Protocol.Crc16.Compute(data, 0, data.Length - 2);
        }

        public static ushort CountProtectorCRC(Stream data, long start, long count)
        {
            return global::Protocol.Crc16.Compute(data, start, count);
        }

        public static ushort CountCRCWithTable(ref MemoryStream data, long start, long count)
        {
            return global::Protocol.Crc16.Compute(ref data, start, count);
        }

        public static ushort CountNMSCRC(byte[] data)
        {
            return global::Protocol.Crc16.Compute(data);
        }

        public static uint ComputeCRC32(uint polynomial, uint seed, byte[] data)
        {
            return global::App.Logging.Crc32.Crc32Process(polynomial, seed, data);
        }
    }
}
