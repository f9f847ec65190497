namespace Messages2 {
	using System.Collections.Generic;
	using App.Logging;
	using App.Text;
	using Protocol;


	public class ErrorMessage
		: Q
	{
		private wz							_errorCmd;
		private ProtocolHelper.ErrorCode	_errorCode;


		public wz ErrorCommand {
			get { return _errorCmd; }
		}

		public ProtocolHelper.ErrorCode ErrorCode {
			get { return _errorCode; }
		}


		// DTYPE(1) CMD(1) CODE(2)
		public ErrorMessage(wz cmd, ProtocolHelper.ErrorCode code) : base( wz.ERROR ) {
			_errorCmd  = cmd;
			_errorCode = code;
		}

		public ErrorMessage(List<byte> data) : base( wz.ERROR ) {
			_errorCmd  = (wz)data[1];
			_errorCode = (ProtocolHelper.ErrorCode)Y.B( data.GetRange( 2, 2 ).ToArray() );
		}


		public override void Serialize(List<byte> data) {
			data.Add( (byte)_dType );
			data.Add( (byte)_errorCmd );
			data.AddRange( Y.B( (ushort)_errorCode ) );
		}

		public override List<byte> ToBytes() {
			return null;
		}

		public override void AppendData(List<byte> data) {}

		public string ErrorText() {
			return _errorCode.ToString();
		}

		public override string ToString() {
			return base.b() + StringTable.TS() + _errorCode.ToString() + StringTable.Tr() + _errorCmd.ToString() + StringTable.GetCachedText431();
		}

		public override NmsId GetKey() {
			return null;
		}
	}
}
