/*
 * Represents an error frame that reports which command failed and why. The frame is laid out as a
 * kind byte, the failed command byte and a two-byte error code, and the class converts it to and
 * from bytes.
 */
namespace Messages2 {
	using System.Collections.Generic;
	using App.Logging;
	using App.Text;
	using Protocol;


	public class ErrorMessage
		: Command
	{
		private FrameKinds.FrameKind							_errorCmd;
		private ProtocolHelper.ErrorCode	_errorCode;


		public FrameKinds.FrameKind ErrorCommand {
			get { return _errorCmd; }
		}

		public ProtocolHelper.ErrorCode ErrorCode() {
			return _errorCode;
		}


		// DTYPE(1) CMD(1) CODE(2)
		public ErrorMessage(FrameKinds.FrameKind cmd, ProtocolHelper.ErrorCode code) : base( FrameKinds.FrameKind.ERROR ) {
			_errorCmd  = cmd;
			_errorCode = code;
		}

		public ErrorMessage(List<byte> data) : base( FrameKinds.FrameKind.ERROR ) {
			// Skips data[0], the kind byte; data needs at least four bytes, or the indexer or
			// GetRange throws.
			_errorCmd  = (FrameKinds.FrameKind)data[1];
			_errorCode = (ProtocolHelper.ErrorCode)ByteConverter.ToUInt16( data.GetRange( 2, 2 ).ToArray() );
		}


		public override void Serialize(List<byte> data) {
			data.Add( (byte)_dType );
			data.Add( (byte)_errorCmd );
			data.AddRange( ByteConverter.UInt16ToBytes( (ushort)_errorCode ) );
		}

		/// <summary>
		/// Error frames carry no separate payload or id, so ToBytes, AppendData and GetKey yield
		/// nothing.
		/// </summary>
		public override List<byte> ToBytes() {
			return null;
		}

		public override void AppendData(List<byte> data) {}

		public string ErrorText() {
			return _errorCode.ToString();
		}

		public override string ToString() {
			return base.GetKindName() + StringTable.TS() + _errorCode.ToString() + StringTable.Tr() + _errorCmd.ToString() + StringTable.GetCachedText431();
		}

		public override NmsId GetKey() {
			return null;
		}
	}
}
