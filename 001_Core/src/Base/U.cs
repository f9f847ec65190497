namespace Protocol
{
    /// <summary>
    /// Checksum of a received NMS frame's payload (the one CRC of the project, Crc16).
    /// </summary>
    public static class U
    {
        public static ushort A(byte[] data)
        {
            return Crc16.Compute(data);
        }
    }
}
