using System;

namespace Norvinia.Conversions
{
    public static class ByteConverter
    {
        /// <summary>
        /// Swap hight bidtes with low bytes in byte array (For example: FF00 -> 00FF)
        /// </summary>
        /// <param name="data">2 byte length array to swap</param>
        /// <returns>Swapped byte array</returns>
        public static byte[] Swap(byte[] data)
        {
            return new byte[2] { data[1], data[0] };
        }

        /// <summary>
        /// Reverse byte (For example: 1010 1011 -> 1101 0101)
        /// </summary>
        /// <param name="data">Byte to reverse</param>
        /// <returns>Reversed byte</returns>
        public static byte Reverse(byte data)
        {
            int res = ((data >> 4) | (data & 0x0F) << 4);
            res = ((res & 0xCC) >> 2) | ((res & 0x33) << 2);
            res = ((res & 0xAA) >> 1) | ((res & 0x55) << 1);
            return (byte)(res);
        }

        /// <summary>
        /// Reverse unsigned short (For example: 00FF -> FF00)
        /// </summary>
        /// <param name="data">Unsigned short to reverse</param>
        /// <returns>Reversed unsigned short</returns>
        public static ushort Reverse(ushort data)
        {
            byte[] val = BitConverter.GetBytes(data);
            return BitConverter.ToUInt16(new byte[] { Reverse(val[1]), Reverse(val[0]) }, 0);
        }

        /// <summary>
        /// Convert 2 bytes from net order (highbyte/lowbyte transponowany) to unsigned short value  
        /// </summary>
        /// <param name="netdata">Byte array containint 2 elements in net order</param>
        public static ushort FromNetData(byte[] netdata)
        {
            return BitConverter.ToUInt16(ByteConverter.Swap(netdata), 0);
        }

        /// <summary>
        /// Convert unsigned short to net order byte array
        /// </summary>
        /// <param name="value">Unsigned short value</param>
        public static byte[] ToNetData(ushort value)
        {
            byte[] data = BitConverter.GetBytes(value);
            return ByteConverter.Swap(data);
        }
    }
}
