using System;
using System.Collections.Generic;
using Norvinia.Data.Nms1;
using Norvinia.Conversions;

namespace Norvinia.Protocol.Nmsg1v2 {
	public abstract class NMSCommand {
		public enum commandType {
			ACK 		= 0x22,
      ERROR   = 0x2B,

			GETVAL 	= 0x3A,
			SETVAL 	= 0x45,
			VALUE 	= 0x4D,
      
      MULTI   = 0x35,
      GETVLD  = 0x12,
      SETVLD  = 0x0D
      } /* enum commandType */
    public enum ackType {
      ACK_OK = 0x01,
      ACK_SENT = 0x02,
    } /* enum ackType */

    protected commandType _dType;

		public commandType Type {get {return _dType;}}

		public NMSCommand(commandType a) {
			_dType = a;
		}

    //returns array ID or -1 if there is no array ID
    public void GetArrayDataContent(List<byte> dest, out int arrayID) {
      List <byte> src = GetDataContentListCopy();
      arrayID = -1;

      if (src == null) return;

      if (src.Count >= 2) {
        arrayID = src[0] << 8 | src[1];
        src.RemoveAt(0);
        src.RemoveAt(0);
      }
      dest.AddRange(src);
    } /* GetArrayDataContent */

    public string GetCommandName() {
			return _dType.ToString();
		}

		public abstract override string ToString();

    public virtual NMSValueID GetNmsId() {
      return null;
    } /* GetNmsId */

    public abstract void GetData(List <byte> dest);
    //returns null if this command doesn't have data field (getVal for example)
    public abstract List <byte> GetDataContentListCopy();
    public abstract void GetDataContentListCopy(List<byte> anArray);

  } /* NMSCommand */
}
