namespace Protocol {
	using System;
	using System.Collections.Generic;
	using App.Logging;
	using Messages2;


	// NMS1v2 command codes (the DTYPE byte of a command) and acknowledgement kinds
	public static class FrameKinds
	{
		public enum FrameKind {
			ACK		= 0x22,
			ERROR	= 0x2B,
			GETVAL	= 0x3A,
			SETVAL	= 0x45,
			VALUE	= 0x4D,
			MULTI	= 0x35,
			GETVLD	= 0x12,
			SETVLD	= 0x0D
		}

		public enum AckStatus {
			ACK_OK		= 0x01,
			ACK_SENT	= 0x02
		}
	}


	// the command part of an NMS packet (after the routing header)
	public abstract class Command
	{
		protected FrameKinds.FrameKind _dType;


		protected Command(FrameKinds.FrameKind type) {
			_dType = type;
		}


		public FrameKinds.FrameKind GetClientProtoTypeClass() {
			return _dType;
		}

		public string GetKindName() {
			return _dType.ToString();
		}

		// the data content; an array command carries its index in the first two bytes
		public void NRegBytes(List<byte> data, out int arrayIndex) {
			List<byte> content = ToBytes();
			arrayIndex = -1;
			if( content == null ) return;

			if( content.Count >= 2 ) {
				arrayIndex = content[0] << 8 | content[1];
				content.RemoveRange( 0, 2 );
			}
			data.AddRange( content );
		}

		public abstract void Serialize(List<byte> data);

		// null when the command has no data field
		public abstract List<byte> ToBytes();

		public abstract void AppendData(List<byte> data);

		public abstract NmsId GetKey();
	}


	public static class CommandParser
	{
		public static Command Parse(List<byte> data) {
			switch( (FrameKinds.FrameKind)data[0] ) {
				case FrameKinds.FrameKind.ACK:		return new AckMessage( data );
				case FrameKinds.FrameKind.ERROR:	return new ErrorMessage( data );
				case FrameKinds.FrameKind.GETVAL:	return new GetValueRequest( data );
				case FrameKinds.FrameKind.SETVAL:	return new SetValueRequest( data );
				case FrameKinds.FrameKind.VALUE:	return new ValueMessage( data );
				default:							throw new ArgumentOutOfRangeException( nameof(data) );
			}
		}
	}
}
