namespace Norvinia.Cryptography
{
    /// <summary>
    /// The checksums of protected files and NMS frames: CRC-16 through Protocol.Crc16.
    /// </summary>
    public static class Hash
    {
        /// <summary>
        /// True when the last two bytes of <paramref name="data"/> hold, high byte first, the CRC-16 of the bytes before them.
        /// </summary>
        public static bool CheckCRC(byte[] data)
        {
            ushort stored = (ushort)(data[data.Length - 2] << 8 | data[data.Length - 1]);
            return stored == global::Protocol.Crc16.Compute(data, 0, data.Length - 2);
        }

        public static ushort CountNMSCRC(byte[] data)
        {
            return global::Protocol.Crc16.Compute(data);
        }
    }
}
