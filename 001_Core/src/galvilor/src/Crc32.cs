namespace App.Logging
{
    /// <summary>
    /// Reflected CRC-32 with the polynomial and seed its callers give, and a final XOR with 0xFFFFFFFF
    /// (with 0xEDB88320 / 0xFFFFFFFF this is the common CRC-32 of zlib and ZIP).
    /// </summary>
    public static class Crc32
    {
        public static uint Crc32Process(uint polynomial, uint seed, byte[] data)
        {
            uint crc = seed;
            foreach (byte value in data)
            {
                crc ^= value;
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ polynomial : crc >> 1;
            }
            return ~crc;
        }
    }
}
