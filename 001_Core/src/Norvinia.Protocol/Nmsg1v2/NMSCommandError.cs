/*
 * Builds and parses the error command, laid out as its own code, the code of the failed command,
 * then a two-byte error code converted with ByteConverter's network-data helpers. Only the parse
 * constructor exists, and there is no value ID or data field.
 */
using System.Collections.Generic;
using Norvinia.Data.Nms1;

namespace Norvinia.Protocol.Nmsg1v2 {
	public class NMSCommandError : NMSCommand {
		private commandType m_commandType;
		private NmsConsts.errCode m_error;

    public NmsConsts.errCode ErrorCode {get {return m_error;}}

    public NMSCommandError(List<byte> src) : base(commandType.ERROR) {
			m_commandType = (commandType)src[1];
			// Bytes 2 and 3 become the errCode; a number outside the enum still casts and then
			// prints as a plain number.
			m_error = (NmsConsts.errCode) Conversions.ByteConverter.FromNetData (src.GetRange(2,2).ToArray());
		}

		public override void GetData(List <byte> dest) {
			dest.Add((byte) _dType);
			dest.Add ((byte) m_commandType);
			dest.AddRange(Conversions.ByteConverter.ToNetData((ushort) m_error));
		}

		public override List <byte> GetDataContentListCopy() {
			return null;
		}

    public override void GetDataContentListCopy(List <byte> anArray) {
    } /* GetDataContentListCopy */

    public string GetErrorCodeText() {
			return m_error.ToString();
		}

		public override string ToString() {
			return GetCommandName() + " occurred, error code: " + m_error.ToString() + " (from " + m_commandType.ToString() + " command).";
		}

    public override NMSValueID GetNmsId() {
      return null;
    } /* GetNmsId */
  }
}
