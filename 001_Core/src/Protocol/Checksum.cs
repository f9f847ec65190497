namespace App.Logging
{
    /// <summary>
    /// Checksum of an NMS frame's payload (the one CRC of the project, Protocol.Crc16).
    /// </summary>
    public static class Checksum
    {
        public static ushort Compute(byte[] data)
        {
            return Protocol.Crc16.Compute(data);
        }
    }
}
