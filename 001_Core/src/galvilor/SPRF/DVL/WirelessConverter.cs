namespace App.Logging
{
    using System;

    /// <summary>
    /// Числа в байты и обратно: сетевой порядок (старший байт первым), кроме GetBytes(short)
    /// </summary>
    public static class WirelessConverter
    {
        public static uint fourBytesBigEdian(byte[] buf) { return ByteConverter.ToUInt32(buf); }

        public static uint GetInt(byte[] buf) { return ByteConverter.ToUInt32(buf); }

        public static int GetInteger(byte[] buf) { return ByteConverter.ToInt32(buf); }

        public static short GetShort(byte[] buf) { return ByteConverter.ToInt16(buf); }

        public static int GetSignedInt(byte[] buf)
        {
            int shift = 32 - 8 * buf.Length;
            return (ByteConverter.ToInt32(buf) << shift) >> shift;
        }

        public static byte[] GetBytes(ushort value) { return ByteConverter.UInt16ToBytes(value); }

        public static byte[] GetBytes(uint value) { return ByteConverter.ToFourBytes(value); }

        public static byte[] GetBytes(int value) { return ByteConverter.ToFourBytes(value); }

        public static byte[] GetShortBytes(short value) { return ByteConverter.Int16ToBytes(value); }

        /// <summary>Младший байт первым (порядок машины)</summary>
        public static byte[] GetBytes(short value) { return BitConverter.GetBytes(value); }

        public static byte[] GetShortBString(byte[] buf) { return Swap(buf, 2); }

        public static byte[] GetIntBString(byte[] buf) { return Swap(buf, 4); }

        private static byte[] Swap(byte[] buf, int size)
        {
            byte[] res = (byte[])buf.Clone();
            Array.Reverse(res, 0, Math.Min(size, res.Length));
            return res;
        }
    }
}
