namespace Messages2 {
	using App.Logging;
	using App.Text;
	using Protocol;
	using System.Collections.Generic;


	public class AckMessage : Q
	{
		private xa _ackType;
		private wz _ackCmd;


		public xa AckType {
			get { return _ackType; }
		}

		public wz AckCommand {
			get { return _ackCmd; }
		}


		public AckMessage(wz cmd, xa type) : base( wz.ACK ) {
			_ackCmd  = cmd;
			_ackType = type;
		}

		public AckMessage(List<byte> data) : base( wz.ACK ) {
			_ackCmd  = (wz)data[1];
			_ackType = (xa)data[2];
		}


		public override void Serialize(List<byte> data) {
			data.Add( (byte)_dType );
			data.Add( (byte)_ackCmd );
			data.Add( (byte)_ackType );
		}

		public override string ToString() {
			return base.b() + StringTable.TR() + _ackType.ToString() + StringTable.Tr() + _ackCmd.ToString() + StringTable.GetCachedText431();
		}

		public override List<byte> ToBytes() {
			return null;
		}

		public override void AppendData(List<byte> data) {}

		public override NmsId GetKey() {
			return null;
		}
	}
}
