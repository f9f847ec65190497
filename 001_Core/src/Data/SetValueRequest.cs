/*
 * Represents a request to write bytes to an id, serialized as a kind byte, a length byte, the
 * two-byte id and the payload. The length byte counts the id plus the payload.
 */
namespace Messages2 {
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using App.Logging;
	using App.Text;
	using Conversions;
	using Protocol;


	public class SetValueRequest
		: Command
	{
		private NmsId				_id;
		private List<byte> 		_data	= new List<byte>();


		public NmsId Id() {
			return _id;
		}

		public ReadOnlyCollection<byte> Data() {
			return new ReadOnlyCollection<byte>( _data );
		}


		// DTYPE(1) DLEN(1) ID DATA
		public SetValueRequest(NmsId id, byte[] data) : base( FrameKinds.FrameKind.SETVAL ) {
			_id = id;
			_data.AddRange( data );
		}

		public SetValueRequest(List<byte> data) : base( FrameKinds.FrameKind.SETVAL ) {
			// The payload length is the length byte minus the two id bytes, clamped to what data
			// holds. A length of 5 in a 9-byte buffer gives 3 bytes from index 4, while a length
			// below 2 gives none.
			int len = data[1];
			_id = (NmsId)ByteConverter.ToUInt16( data.GetRange( 2, 2 ).ToArray() );
			int count = System.Math.Max( 0, System.Math.Min( len - 2, data.Count - 4 ) );
			_data.AddRange( data.GetRange( 4, count ) );
		}

		public SetValueRequest(NmsId id, ProtocolHelper.ArrayCommand command, byte[] data) : base( FrameKinds.FrameKind.SETVAL ) {
			_id = id;
			// Prefixes the payload with the array command byte unless command is None.
			if( command != ProtocolHelper.ArrayCommand.None ) _data.Add( (byte)command );
			_data.AddRange( data );
		}


		public override string ToString() {
			return base.GetKindName() + StringTable.GetString8() + _id.FormatId() + StringTable.Tq() + StringTable.GetString8() + BinaryText.FormatBytesCompact( _data.ToArray() );
		}

		public override void Serialize(List<byte> data) {
			data.Add( (byte)_dType );
			data.Add( (byte)(_data.Count + 2) );
			data.AddRange( ByteConverter.UInt16ToBytes( (ushort)_id ) );
			data.AddRange( _data );
		}

		/// <summary>
		/// Returns a copy, so changing it leaves _data untouched; Data() instead wraps the live
		/// list.
		/// </summary>
		public override List<byte> ToBytes() {
			List<byte> arr = new List<byte>();
			foreach( byte b in _data ) arr.Add( b );
			return arr;
		}

		public override void AppendData(List<byte> data) {
			foreach( byte b in _data ) data.Add( b );
		}

		public override NmsId GetKey() {
			return _id;
		}
	}
}
