namespace App.Logging {
	// NMS frames carry their numbers in network order (high byte first)
	public static class ByteOrder
	{
		public static ushort BytesToUInt16(byte[] data) {
			return ByteConverter.ToUInt16( data );
		}

		public static byte[] UInt16ToBytes(ushort value) {
			return ByteConverter.UInt16ToBytes( value );
		}

		public static ushort Convert(byte[] data) {
			return ByteConverter.ToUInt16( data );
		}

		public static byte[] Convert(ushort value) {
			return ByteConverter.UInt16ToBytes( value );
		}

		public static ushort ToUInt16(byte[] data) {
			return ByteConverter.ToUInt16( data );
		}

		public static byte[] ToBytes(ushort value) {
			return ByteConverter.UInt16ToBytes( value );
		}

		public static uint BytesToUInt32(byte[] data) {
			return ByteConverter.ToUInt32( data );
		}

		public static byte[] UInt32ToBytes(uint value) {
			return ByteConverter.ToFourBytes( value );
		}
	}
}
