/*
 * Protocol constants and text helpers: the error codes carried by ERROR commands, recognisers for
 * fixed address spellings and special value IDs given as text, and lookups mapping operations and
 * array commands to localized resource strings. The string checks compare exact text, so callers
 * must use the same spelling and hex case.
 */
using System;

namespace Norvinia.Protocol.Nmsg1v2 {
	public static class NmsConsts {
    public enum errCode {
      ERROR_UNKNOWN                                 = 0x0000,
      ERROR_CMD_DELETED                             = 0x0001,
      ERROR_NO_ACCESS                               = 0x0002,
      ERROR_NO_ROUTE                                = 0x0003,
      ERROR_UNSUPPORTED_ID                          = 0x0004,
      ERROR_PROTOCOL_ERR                            = 0x0005,
      ERROR_OUT_OF_RANGE                            = 0x0006,
      ERROR_UNSUPPORTED_OPERATION                   = 0x0007,
      ERROR_CLIENT_NOT_ALLOWED                      = 0x0008,

      ERROR_ARRAY_ERR_FULL                          = 0x000A,
      ERROR_ARRAY_ERR_INVALID_INDEX                 = 0x000B,
      ERROR_ARRAY_ERR_EMPTY                         = 0x000C,
      ERROR_ARRAY_ERR_TOO_LONG                      = 0x000D,
      
      ERROR_DRM_ACCESS_RIGHT                        = 0x000E,
      ERROR_BUSY                                    = 0x000F,

      /// <summary>
      /// These two use the highest 16-bit values, away from the low-numbered codes above.
      /// </summary>
      ERROR_NO_ERROR                                = 0xFFFF,
      ERROR_TIMEOUT                                 = 0xFFFE
    } /* enum errCode */

    /// <summary>
    /// Accepts only the listed spellings after lowercasing; nothing is parsed, so an equivalent
    /// number written differently returns false.
    /// </summary>
    public static bool IsLocalAddress(string addr)
    {
      string a = addr.ToLower();
      return a == "osa" || a == "osa.f" || a == ".f" || a == "0x41153" || a == "274003" || a == "0x00041153";
    }

    public static bool IsAnycastAddress(string addr)
    {
      string a = addr.ToLower();
      return a == "osas" || a == "osas.f" || a == "s.f" || a == "0x41152" || a == "274002" || a == "0x00041152";
    }

    public static bool IsNonUnicastAddress(string addr)
    {
      string a = addr.ToLower();
      // Includes every spelling IsAnycastAddress accepts.
      return IsAnycastAddress(a) || a == "osam" || a == "osam.f" || a == "m.f" || a == "0x41151" || a == "274001" || a == "0x00041151";
    }

    /// <summary>
    /// Returns false when the text contains "(0005)", "(0004)" or "(0003)", whose numbers match
    /// ERROR_PROTOCOL_ERR, ERROR_UNSUPPORTED_ID and ERROR_NO_ROUTE, or any of three resource
    /// strings; every other text allows a retry. Matching is by case-sensitive substring.
    /// </summary>
    public static bool DoRetriesAfterError(string errCodeStr)
    {
      int unsupportedPos = errCodeStr.IndexOf("(0005)");
      if (unsupportedPos >= 0) return false;
      unsupportedPos = errCodeStr.IndexOf("(0004)");
      if (unsupportedPos >= 0) return false;
      unsupportedPos = errCodeStr.IndexOf("(0003)");
      if (unsupportedPos >= 0) return false;
      unsupportedPos = errCodeStr.IndexOf(I18n.R.hx);
      if (unsupportedPos >= 0) return false;
      unsupportedPos = errCodeStr.IndexOf(I18n.R.hY);
      if (unsupportedPos >= 0) return false;
      unsupportedPos = errCodeStr.IndexOf(I18n.R.hy);
      if (unsupportedPos >= 0) return false;
      return true;
    }

    /// <summary>
    /// Exact, case-sensitive match, so "0xffff" returns false where "0xFFFF" returns true.
    /// </summary>
    public static bool IsAbnormalValueResponse(string errCodeStr)
    {
      switch (errCodeStr)
      {
        case "0xFFFF": return true;
        case "0x010F": return true;
        case "0xFFFE": return true;
        case "0x0021": return true;
        default: return false;
      }
    }
    
    public static bool DoNotEmitWarnOrErrorOfResId(string errCodeStr)
    {
      switch (errCodeStr)
      {
        case "0x010F": return true;
        default: return false;
      }
    } /* DoNotEmitWarnOrErrorOfResId */

		public enum Operation {
			PING 		= 0x00,		
			RESTART = 0x01,		
			WINK 		= 0x02,		
			GETALL 	= 0x03		
		}
		
		public enum Part {
			All 		= 0x0,
			Oper 		= 0x1, 
			DataId 	= 0x2,
			Data 		= 0x3
		}

    /// <summary>
    /// Returns "?" for any ID not listed; the keys differ in digit count, so the caller's
    /// formatting must match them exactly.
    /// </summary>
    public static string GetWellKnownName(string dataId) {
      switch (dataId) {
        case "0xFFFF":
          return I18n.R.IE;
        case "0x010F":
          return I18n.R.Ie;
        case "0xFFFE":
          return I18n.R.IF;
        case "0x0021":
          return I18n.R.If;
        case "0x00161":
          return I18n.R.IG;
        case "0x00080":
          return I18n.R.Ig;
        case "0x00220":
          return I18n.R.IH;
        case "0x00221":
          return I18n.R.Ih;
        case "0x00920":
          return I18n.R.II;
        case "0x00921":
          return I18n.R.Ii;
        case "0x00060":
          return I18n.R.IJ;
        case "0x00070":
          return I18n.R.Ij;
      }
      return "?";
    } /* GetWellKnownName */

    /// <summary>
    /// Each operation maps to a resource string of up to three '|' separated fields; Part.All
    /// returns it whole, while Oper, DataId and Data return field 0, 1 or 2. Example: "a|b|c" with
    /// DataId gives "b"; a missing field or empty string yields I18n.R.B, which also covers unknown
    /// operations.
    /// </summary>
    public static string Get(Operation op, Part p) {
			string ans = null;
			switch(op) {
				case Operation.PING:
					ans = I18n.R.Iq;
					break;
				case Operation.RESTART:
					ans = I18n.R.IR;
					break;
				case Operation.WINK:
					ans = I18n.R.Ir;
					break;
				case Operation.GETALL:
					ans = I18n.R.IS;
					break;
				default:
					ans = I18n.R.B;
					break;
			}

			if (p == Part.All) return ans;
			if (ans.Length > 0) {
				string[] parts = ans.Split('|');
				if (p == NmsConsts.Part.Oper && parts.Length >= 1) return parts[0];
				if (p == NmsConsts.Part.DataId && parts.Length >= 2) return parts[1];
				if (p == NmsConsts.Part.Data && parts.Length >= 3) return parts[2];
			}
			return I18n.R.B;
		} /* Get */

    public enum ProtoOpt {
      None,
      GetItemCount,
      GetItemCountForGet1By1,
      GetItemCountForDelete1By1,
      DeleteAllForAdd1By1
    } /* enum ProtoOpt */

    public enum ACMD {
      GetMaxSize = 0x00,
      GetItemCount = 0x01,
      AddNewItem = 0x02,
      GetItem = 0x03,
      InsertItem = 0x04,
      DeleteItem = 0x05,
      DeleteAllItems = 0x06,
      SetItem = 0x07,
      GetAllItems = 0x0B,
      SetAllItems = 0x0C,
	  None = 0xFF
    } /* enum ACMD */

    /// <summary>
    /// Each known ACMD has its own resource string; any other value yields I18n.R.IQ, then the
    /// decimal number, then I18n.R.f, so 0x08 puts "8" between them.
    /// </summary>
    public static string GetACmdName(ACMD acmd) {
      switch (acmd) {
        case ACMD.GetMaxSize: return I18n.R.IL;
        case ACMD.GetItemCount: return I18n.R.Il;
        case ACMD.AddNewItem: return I18n.R.IM;
        case ACMD.GetItem: return I18n.R.Im;
        case ACMD.InsertItem: return I18n.R.IN;
        case ACMD.DeleteItem: return I18n.R.In;
        case ACMD.DeleteAllItems: return I18n.R.IO;
        case ACMD.SetItem: return I18n.R.Io;
        case ACMD.GetAllItems: return I18n.R.IP;
        case ACMD.SetAllItems: return I18n.R.Ip;
		case ACMD.None: return I18n.R.Ik;
        default: return I18n.R.IQ +((ushort) acmd).ToString() + (I18n.R.f);
      }
    } /* GetACmdName */
  } /* class NmsConsts */
}
