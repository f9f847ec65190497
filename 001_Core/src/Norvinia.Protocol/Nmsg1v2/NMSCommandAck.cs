/*
 * Builds and parses the three-byte acknowledgement command: its own code, the code of the command
 * being acknowledged, then the ack type. It carries no value ID and no data, so both content
 * accessors and GetNmsId report nothing.
 */
using System.Collections.Generic;
using Norvinia.Data.Nms1;

namespace Norvinia.Protocol.Nmsg1v2 {
	public class NMSCommandAck : NMSCommand {
		private ackType m_ackType;
    private commandType m_ackedCommand;

    public ackType AckType {get {return m_ackType;}}

		public NMSCommandAck(commandType cmdType, ackType cmdAckType)
      : base(commandType.ACK) {
  		m_ackedCommand = cmdType;
      m_ackType = cmdAckType;
    }

		public NMSCommandAck(List <byte> src) : base(commandType.ACK) {
			// Byte 0 is this command's own code and is skipped; bytes 1 and 2 are read in the
			// order GetData writes them.
			m_ackedCommand = (commandType)src[1];
			m_ackType = (ackType) src [2];
		}

		public override void GetData(List <byte> dest) {
			dest.Add((byte)_dType);
      dest.Add((byte)m_ackedCommand);
			dest.Add((byte)m_ackType);
		}

		public override string ToString() {
			return GetCommandName() + ": " + m_ackType.ToString () + " (from " + m_ackedCommand.ToString() + " command).";
		}

		public override List <byte> GetDataContentListCopy() {
			return null;
		}

    public override void GetDataContentListCopy(List <byte> anArray) {
    } /* GetDataContentListCopy */

    public override NMSValueID GetNmsId() {
      return null;
    } /* GetNmsId */
  }
}
