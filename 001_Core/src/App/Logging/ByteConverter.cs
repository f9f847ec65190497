namespace App.Logging {
    // Numbers to and from their bytes in network order (high byte first), as BinaryText reads and writes typed values.
    public static class ByteConverter {
        private static long Join(byte[] data) {
            long value = 0;
            foreach (byte part in data) {
                value = (value << 8) | part;
            }
            return value;
        }
        private static byte[] Split(long value, int size) {
            byte[] data = new byte[size];
            for (int i = size - 1; i >= 0; i--) {
                data[i] = (byte)value;
                value >>= 8;
            }
            return data;
        }
        public static ushort ToUInt16(byte[] data) {
            return (ushort)Join(data);
        }
        public static short ToInt16(byte[] data) {
            return (short)Join(data);
        }
        public static int ToByteValue(byte[] data) {
            return (byte)Join(data);
        }
        public static uint ToUInt32(byte[] data) {
            return (uint)Join(data);
        }
        public static int ToInt32(byte[] data) {
            return (int)Join(data);
        }
        public static byte[] UInt16ToBytes(ushort value) {
            return Split(value, 2);
        }
        public static byte[] Int16ToBytes(short value) {
            return Split(value, 2);
        }
        public static byte[] ToFourBytes(uint value) {
            return Split(value, 4);
        }
        public static byte[] ToFourBytes(int value) {
            return Split(value, 4);
        }
    }
}
