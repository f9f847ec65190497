/*
 * Holds a value reported for one ID, in the same layout as SETVAL: command code, one-byte length
 * covering ID plus data, two-byte ID, then data bytes. It is only built from received bytes and
 * exposes the data either as copies or as a cached read-only view.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Norvinia.Conversions;
using Norvinia.Data.Nms1;

namespace Norvinia.Protocol.Nmsg1v2 {
	public class NMSCommandValue : NMSCommand {
		private List <byte> m_data = new List <byte>();
		private NMSValueID m_valueId;
    private ReadOnlyCollection <byte> m_charData;

    public NMSValueID ValueID {get {return m_valueId;}}
    public ReadOnlyCollection <byte> ParameterData {
      get {
        // The wrapper is created on first access and reused; it is a view over m_data, not a
        // snapshot.
        if (m_charData == null) {
          m_charData = new ReadOnlyCollection<byte> (m_data);
        }
        return m_charData;
      }
    } //ParameterData

    public NMSCommandValue(List <byte> src) : base(commandType.VALUE) {
			int l = src [1];
			m_valueId = ByteConverter.FromNetData(src.GetRange(2,2).ToArray());
			// Data size is the length byte minus the two ID bytes.
			m_data.AddRange (src.GetRange (4, l-2) );
		}

		public override string ToString() {
			return GetCommandName() + " " + m_valueId.ToDottedString() + ": " + TypeConverter.ToJSONHexString (m_data.ToArray() );
		}

		public override void GetData(List <byte> dest) {
			dest.Add((byte)_dType);
			dest.Add((byte)(m_data.Count + 2));
			dest.AddRange(ByteConverter.ToNetData((ushort)m_valueId));
			dest.AddRange (m_data);
		}

		public override List <byte> GetDataContentListCopy() {
			List <byte> l = new List <byte>();
			foreach(byte b in m_data) {
				l.Add (b);
			}
			return l;
		}

    public override void GetDataContentListCopy(List <byte> anArray) {
      foreach (byte b in m_data) {
        anArray.Add(b);
      }
    } /* GetDataContentListCopy */

    public override NMSValueID GetNmsId() {
      return m_valueId;
    } /* GetNmsId */
  }
}
