/*
 * Represents a request to read one id, serialized as a kind byte followed by the two-byte id, with
 * no length byte or payload.
 */
namespace Messages2 {
	using System.Collections.Generic;
	using App.Logging;
	using App.Text;
	using Protocol;


	public class GetValueRequest
		: Command
	{
		private NmsId				_id;


		public NmsId Id() {
			return _id;
		}


		// DTYPE(1) ID
		public GetValueRequest(NmsId id) : base( FrameKinds.FrameKind.GETVAL ) {
			_id = id;
		}

		public GetValueRequest(List<byte> data) : base( FrameKinds.FrameKind.GETVAL ) {
			// Reads the id from bytes 1 and 2, skipping the kind byte at index 0.
			_id = (NmsId)ByteConverter.ToUInt16( data.GetRange( 1, 2 ).ToArray() );
		}


		public override void Serialize(List<byte> data) {
			data.Add( (byte)_dType );
			data.AddRange( ByteConverter.UInt16ToBytes( (ushort)_id ) );
		}

		public override string ToString() {
			return GetKindName() + StringTable.GetString8() + _id.FormatId();
		}

		/// <summary>
		/// There is no payload, so ToBytes returns null and AppendData adds nothing.
		/// </summary>
		public override List<byte> ToBytes() {
			return null;
		}

		public override void AppendData(List<byte> data) {}

		public override NmsId GetKey() {
			return _id;
		}
	}
}
