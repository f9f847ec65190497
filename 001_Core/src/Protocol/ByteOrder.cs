namespace App.Logging {
	// NMS frames carry their numbers in network order (high byte first)
	public static class ByteOrder
	{
		public static ushort BytesToUInt16(byte[] data) {
			return ByteConverter.B( data );
		}

		public static byte[] UInt16ToBytes(ushort value) {
			return ByteConverter.B( value );
		}

		public static ushort Convert(byte[] data) {
			return ByteConverter.B( data );
		}

		public static byte[] Convert(ushort value) {
			return ByteConverter.B( value );
		}

		public static ushort ToUInt16(byte[] data) {
			return ByteConverter.B( data );
		}

		public static byte[] ToBytes(ushort value) {
			return ByteConverter.B( value );
		}

		public static uint BytesToUInt32(byte[] data) {
			return ByteConverter.d( data );
		}

		public static byte[] UInt32ToBytes(uint value) {
			return ByteConverter.A( value );
		}
	}
}
