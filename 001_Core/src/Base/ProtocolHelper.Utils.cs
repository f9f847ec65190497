/*
 * Collects protocol constants and lookups: comma-separated lists of dotted ids, canned script
 * strings, classifiers that test an id or name against fixed strings, and enums for error codes,
 * script commands, response parts, array operations and item-count modes. GetScriptPart turns a
 * script command into its pipe-separated script and can return a single field of it.
 * GetArrayCommandName and GetIdName turn codes into display text. All methods are static and keep
 * no state.
 */
namespace Protocol {
	using Messages2;
	using App.Text;


	public static class ProtocolHelper
	{
		/// <summary>
		/// Ends with a comma, so splitting it, as GetKnownIds does with the same literal, yields a
		/// trailing empty entry.
		/// </summary>
		public const string ArrayIDs			= "1.2304,1.3208,1.3209,1.3264,1.3265,1.3278,1.3326,";
		public const string IdentityIDs			= "1.772,1.650,1.770,1.653,9.652,1.395,1.398,1.769,1.256,1.257,1.267,1.113,9.2567";
		public const string MonitoringIDs		= "1.769,1.398,1.113,1.111,1.122,1.149,1.150,1.33,1.32,1.267,1.256,1.257,";
		public const string SyncDetectionIDs	= "1.772,1.650,1.770,1.653,9.652,1.395,1.398,1.769,9.2567,1.649,1.3090,1.3091,1.3072";

		/// <summary>
		/// Scripts have the form operation|id|data; GetScriptPart splits on '|' to pick one field.
		/// </summary>
		public const string	PING_SCRIPT    = "GET|1.772|";
		public const string RESTART_SCRIPT = "SET|1.3090|/01";
		public const string WINK_SCRIPT    = "||";
		public const string GETALL_SCRIPT  = "SET|1.3091|/01";



		/// <summary>
		/// Lowercases before comparing, and accepts both the dotted form and the bare number for
		/// some ids, such as "1.33" and "33"; a null id throws on ToLower.
		/// </summary>
		public static bool IsArrayId(string id) {
			string val = id.ToLower();
			return (val == "1.33" || val == "119.54760" || val == "1.32" || val == "33" || val == "32" || val == "119.1121");
		}
		public static bool IsMonitoringId(string id) {
			string val = id.ToLower();
			return (val == StringTable.LookupString1001() || val == StringTable.LookupString1002() || val == StringTable.LookupString1003() || val == StringTable.LookupString1004() || val == StringTable.LookupString1005());
		}
		/// <summary>
		/// Every monitoring id also counts as a sync-detection id.
		/// </summary>
		public static bool IsSyncDetectionId(string id) {
			string val = id.ToLower();
			return (IsMonitoringId(val) || val == StringTable.LookupString1006() || val == StringTable.LookupString1007() || val == StringTable.LookupString1008() || val == StringTable.LookupString1009() || val == StringTable.LookupString1010() || val == StringTable.LookupString1011());
		}



		/// <summary>
		/// Returns false when val contains any of six fixed substrings, true otherwise.
		/// </summary>
		public static bool IsValidName(string val) {
			if (val.IndexOf(StringTable.LookupString1012()) >= 0 || val.IndexOf(StringTable.LookupString1013()) >= 0 || val.IndexOf(StringTable.LookupString1014()) >= 0 ||
				val.IndexOf(StringTable.LookupString1015()) >= 0 || val.IndexOf(StringTable.LookupString1016()) >= 0 || val.IndexOf(StringTable.LookupString1017()) >= 0) {
				return false;
			}
			return true;
		}



		/// <summary>
		/// Compares exactly, with no trimming or lowercasing, unlike IsArrayId.
		/// </summary>
		public static bool IsSpecialId(string dId) {
			if (dId == StringTable.GetString171() || dId == StringTable.LookupString857() || dId == StringTable.LookupString1018() || dId == StringTable.LookupString1019()) {
				return true;
			}
			return false;
		}

		public static bool IsGetAllId(string dId) {
			if (dId == StringTable.LookupString857()) {
				return true;
			}
			return false;
		}



		/// <summary>
		/// Maps twelve fixed ids to display names by exact comparison and falls back to a default
		/// text for any other id.
		/// </summary>
		public static string GetIdName(string dId) {
			if( dId == StringTable.GetString171() )		return StringTable.LookupString1028();
			if( dId == StringTable.LookupString857() )	return StringTable.LookupString1029();
			if( dId == StringTable.LookupString1018() )	return StringTable.LookupString1030();
			if( dId == StringTable.LookupString1019() )	return StringTable.LookupString1031();
			if( dId == StringTable.LookupString1020() )	return StringTable.LookupString1032();
			if( dId == StringTable.LookupString1021() )	return StringTable.LookupString1033();
			if( dId == StringTable.LookupString1022() )	return StringTable.LookupString1034();
			if( dId == StringTable.LookupString1023() )	return StringTable.LookupString1035();
			if( dId == StringTable.LookupString1024() )	return StringTable.LookupString1036();
			if( dId == StringTable.LookupString1025() )	return StringTable.LookupString1037();
			if( dId == StringTable.LookupString1026() )	return StringTable.LookupString1038();
			if( dId == StringTable.LookupString1027() )	return StringTable.LookupString1039();
			return StringTable.GetString2();
		}



		/// <summary>
		/// Yields eight entries, the last one empty because of the trailing comma.
		/// </summary>
		public static string[] GetKnownIds() {
			return "1.2304,1.3208,1.3209,1.3264,1.3265,1.3278,1.3326,".Split( new char[]{','} );
		}



		public static string GetArrayCommandName(ArrayCommand aType) {
			switch( aType ) {
				case ArrayCommand.GetMaxSize:
					return "Max entries allowed";
				case ArrayCommand.GetItemCount:
					return "Number of Entries";
				case ArrayCommand.AddNewItem:
					return "Add New Entry";
				case ArrayCommand.GetItem:
					return "Get Entry at Index";
				case ArrayCommand.InsertItem:
					return "Insert New Entry";
				case ArrayCommand.DeleteItem:
					return "Delete Entry at Index";
				case ArrayCommand.DeleteAllItems:
					return "Delete All Entries";
				case ArrayCommand.SetItem:
					return "Set Entry at Index";
				case ArrayCommand.GetAllItems:
					return "Get All Entries";
				case ArrayCommand.SetAllItems:
					return "Set All Entries";
			}
			// Values without a named case, such as 8, give "Array Operation 8 - Unknown"; None
			// gives "<>".
			return aType != ArrayCommand.None ? "Array Operation " + ((ushort)aType).ToString() + " - Unknown" : "<>";
		}

		public static string GetScriptData(ScriptCommand sOper) {
			return GetScriptPart( sOper, ResponsePart.Data );
		}

		public static string GetScriptDataId(ScriptCommand sOper) {
			return GetScriptPart( sOper, ResponsePart.DataId );
		}

		/// <summary>
		/// Picks the script for sOper, which is empty for unknown commands, and returns it whole
		/// for All. Otherwise it splits on '|' and returns the requested field, or "" when that
		/// field is absent. Example: PING gives "GET|1.772|", whose Data field is the empty third
		/// element, while the Data field for RESTART is "/01".
		/// </summary>
		public static string GetScriptPart(ScriptCommand sOper, ResponsePart sPart) {
			string val = null;

			switch (sOper) {
				case ScriptCommand.PING:
					val = "GET|1.772|";
					break;
				case ScriptCommand.RESTART:
					val = "SET|1.3090|/01";
					break;
				case ScriptCommand.WINK:
					val = "SET|1.395|1";
					break;
				case ScriptCommand.GETALL:
					val = "SET|1.3091|/01";
					break;
				default:
					val = "";
					break;
			}

			if( sPart == ResponsePart.All ) return val;

			if( val.Length > 0 ) {
				string[] arr = val.Split( new char[]{'|'} );

				if(sPart == ResponsePart.Oper   && arr.Length >= 1) return arr[0];
				if(sPart == ResponsePart.DataId && arr.Length >= 2) return arr[1];
				if(sPart == ResponsePart.Data   && arr.Length >= 3) return arr[2];
			}
			return "";
		}



		/// <summary>
		/// Wraps id in commas so that only whole entries match: "1.33" is found but "1.3" is not,
		/// since the literal starts and ends with a comma.
		/// </summary>
		public static bool ContainsId(string id) {
			return ",1.769,1.398,1.113,1.111,1.122,1.149,1.150,1.33,1.32,1.267,1.256,1.257,".IndexOf( ',' + id + ',' ) >= 0;
		}



		/// <summary>
		/// Codes fit in 16 bits, matching the two-byte code that ErrorMessage reads and writes;
		/// 65535 and 65534 sit at the top of that range.
		/// </summary>
		public enum ErrorCode
		{
			ERROR_UNKNOWN			= 0,
			ERROR_CMD_DELETED		= 1,
			ERROR_NO_ACCESS			= 2,
			ERROR_NO_ROUTE			= 3,
			ERROR_UNSUPPORTED_ID	= 4,
			ERROR_PROTOCOL_ERR		= 5,
			ERROR_OUT_OF_RANGE		= 6,
			ERROR_UNSUPPORTED_OPERATION = 7,

			ERROR_ARRAY_ERR_FULL			= 10,
			ERROR_ARRAY_ERR_INVALID_INDEX	= 11,
			ERROR_ARRAY_ERR_EMPTY			= 12,
			ERROR_ARRAY_ERR_TOO_LONG		= 13,

			ERROR_DRM_ACCESS_RIGHT	= 14,

			ERROR_NO_ERROR			= 65535,
			ERROR_TIMEOUT			= 65534
		}

		public enum ScriptCommand
		{ 
			PING = 0, RESTART = 1, WINK = 2, GETALL = 3
		}

		public enum ResponsePart
		{ 
			All = 0, Oper = 1, DataId = 2, Data = 3
		}

		/// <summary>
		/// Values fit in one byte; SetValueRequest writes the value as a prefix byte of its payload
		/// and treats None as no prefix.
		/// </summary>
		public enum ArrayCommand
		{
			GetMaxSize = 0,
			GetItemCount = 1,
			AddNewItem = 2,
			GetItem = 3,
			InsertItem = 4,
			DeleteItem = 5,
			DeleteAllItems = 6,
			SetItem = 7,
			GetAllItems = 11,
			SetAllItems = 12,

			None = 255
		}

		public enum ItemCountMode
		{
			None = 0,
			GetItemCount = 1,
			GetItemCountForGet1By1 = 2,
			GetItemCountForDelete1By1 = 3,
			DeleteAllForAdd1By1 = 4
		}
	}
}
