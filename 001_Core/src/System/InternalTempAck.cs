/*
 * Represents an acknowledgement frame naming the acknowledged command and a status, three bytes
 * long: kind, command, status.
 */
namespace Messages2 {
	using App.Logging;
	using App.Text;
	using Protocol;
	using System.Collections.Generic;


	public class AckMessage : Command
	{
		private FrameKinds.AckStatus _ackType;
		private FrameKinds.FrameKind _ackCmd;


		public FrameKinds.AckStatus AckType() {
			return _ackType;
		}

		public FrameKinds.FrameKind AckCommand {
			get { return _ackCmd; }
		}


		public AckMessage(FrameKinds.FrameKind cmd, FrameKinds.AckStatus type) : base( FrameKinds.FrameKind.ACK ) {
			_ackCmd  = cmd;
			_ackType = type;
		}

		public AckMessage(List<byte> data) : base( FrameKinds.FrameKind.ACK ) {
			// Reads bytes 1 and 2 and ignores the kind byte at index 0; data must hold at least
			// three bytes.
			_ackCmd  = (FrameKinds.FrameKind)data[1];
			_ackType = (FrameKinds.AckStatus)data[2];
		}


		public override void Serialize(List<byte> data) {
			data.Add( (byte)_dType );
			data.Add( (byte)_ackCmd );
			data.Add( (byte)_ackType );
		}

		public override string ToString() {
			return base.GetKindName() + StringTable.TR() + _ackType.ToString() + StringTable.Tr() + _ackCmd.ToString() + StringTable.GetCachedText431();
		}

		/// <summary>
		/// Acks carry no payload or id, so ToBytes and GetKey return null and AppendData adds
		/// nothing.
		/// </summary>
		public override List<byte> ToBytes() {
			return null;
		}

		public override void AppendData(List<byte> data) {}

		public override NmsId GetKey() {
			return null;
		}
	}
}
