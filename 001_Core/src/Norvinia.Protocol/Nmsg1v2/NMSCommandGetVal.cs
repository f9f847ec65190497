/*
 * Encodes a request for one value: the command code followed by the two-byte value ID, with no
 * data field, so the content accessors return null or add nothing.
 */
using System.Collections.Generic;
using Norvinia.Data.Nms1;
using Norvinia.Conversions;

namespace Norvinia.Protocol.Nmsg1v2 {
	public class NMSCommandGetVal : NMSCommand {
		private NMSValueID m_valueId;

    public NMSValueID ValueID {get {return m_valueId;}}

    public NMSCommandGetVal(NMSValueID nmsValID)
      : base(commandType.GETVAL) {
			m_valueId = nmsValID;
		}

		public NMSCommandGetVal(List <byte> src) : base(commandType.GETVAL) {
			// Byte 0 holds the command code; bytes 1 and 2 are the ID, matching what GetData
			// emits.
			m_valueId = ByteConverter.FromNetData(src.GetRange(1,2).ToArray());
		}

		public override void GetData(List <byte> dest) {
			dest.Add((byte)_dType);
			dest.AddRange(ByteConverter.ToNetData((ushort)m_valueId));
		}

		public override string ToString() {
			return GetCommandName() + " " + m_valueId.ToDottedString ();
		}

		public override List <byte> GetDataContentListCopy() {
			return null;
		}

    public override void GetDataContentListCopy(List<byte> anArray) {
    } /* GetDataContentListCopy */

    public override NMSValueID GetNmsId() {
      return m_valueId;
    } /* GetNmsId */
  }
}
