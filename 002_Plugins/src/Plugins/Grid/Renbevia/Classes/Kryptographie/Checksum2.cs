using System.IO;

namespace App.Logging
{
    /// <summary>
    /// The CRC-16 of protected files (KeyFile), through Protocol.Crc16; stored after the data, high byte first.
    /// </summary>
    public static class Checksum2
    {
        public static ushort CalculateCrc(byte[] data)
        {
            return global::Protocol.Crc16.Compute(data);
        }

        public static ushort CalculateCrc(Stream data, long start, long count)
        {
            return global::Protocol.Crc16.Compute(data, start, count);
        }

        public static bool VerifyCrc(byte[] data)
        {
            return Norvinia.Cryptography.Hash.CheckCRC(data);
        }
    }
}
