namespace App.Text
{
    internal partial class StringTable
    {
        public static string GetString2()
        {
            return "";
        }

        public static string GetString8()
        {
            return " ";
        }

        public static string GetString30()
        {
            return "GET";
        }

        public static string GetString32()
        {
            return "SET";
        }

        public static string GetString171()
        {
            return "1.3090";
        }

        public static string GetString202()
        {
            return " = ";
        }

        public static string GetString235()
        {
            return ",";
        }

        public static string GetString304()
        {
            return "7";
        }

        public static string GetString336()
        {
            return "NOT_SET";
        }

        public static string LookupString857()
        {
            return "1.3091";
        }

        public static string LookupString867()
        {
            return " -> ";
        }

        public static string LookupString893()
        {
            return "transp";
        }

        public static string LookupString996()
        {
            return "G";
        }

        public static string LookupString997()
        {
            return "osa";
        }

        public static string LookupString1001()
        {
            return "osas";
        }

        public static string LookupString1002()
        {
            return "osas.f";
        }

        public static string LookupString1003()
        {
            return "s.f";
        }

        public static string LookupString1004()
        {
            return "0x41152";
        }

        public static string LookupString1005()
        {
            return "274002";
        }

        public static string LookupString1006()
        {
            return "osam";
        }

        public static string LookupString1007()
        {
            return "osam.f";
        }

        public static string LookupString1008()
        {
            return "m.f";
        }

        public static string LookupString1009()
        {
            return "0x41151";
        }

        public static string LookupString1010()
        {
            return "274001";
        }

        public static string LookupString1011()
        {
            return "multicast";
        }

        public static string LookupString1012()
        {
            return "/";
        }

        public static string LookupString1013()
        {
            return ";";
        }

        public static string LookupString1014()
        {
            return "=";
        }

        public static string LookupString1015()
        {
            return "[";
        }

        public static string LookupString1016()
        {
            return "]";
        }

        public static string LookupString1017()
        {
            return "|";
        }

        public static string LookupString1018()
        {
            return "1.3072";
        }

        public static string LookupString1019()
        {
            return "1.649";
        }

        public static string LookupString1020()
        {
            return "1.772";
        }

        public static string LookupString1022()
        {
            return "1.770";
        }

        public static string LookupString1023()
        {
            return "1.653";
        }

        public static string LookupString1024()
        {
            return "9.652";
        }

        public static string LookupString1025()
        {
            return "1.395";
        }

        public static string LookupString1026()
        {
            return "1.398";
        }

        public static string LookupString1027()
        {
            return "1.769";
        }

        public static string LookupString1028()
        {
            return "Restart";
        }

        public static string LookupString1029()
        {
            return "Get all values";
        }

        public static string LookupString1030()
        {
            return "Save mode";
        }

        public static string LookupString1031()
        {
            return "Access mode";
        }

        public static string LookupString1032()
        {
            return "Device type";
        }

        public static string LookupString1033()
        {
            return "Firmware version";
        }

        public static string LookupString1034()
        {
            return "Serial number";
        }

        public static string LookupString1035()
        {
            return "Hardware version";
        }

        public static string LookupString1036()
        {
            return "Bootloader version";
        }

        public static string LookupString1037()
        {
            return "Wink";
        }

        public static string LookupString1038()
        {
            return "Device status";
        }

        public static string LookupString1039()
        {
            return "Device name";
        }

        public static string LookupString1057()
        {
            return "container ";
        }

        public static string LookupString1058()
        {
            return "; Found frame markers [";
        }

        public static string LookupString1059()
        {
            return "]: ";
        }

        public static string LookupString1060()
        {
            return " times.";
        }

        public static string LookupString1061()
        {
            return "; Found valid packet, total still [";
        }

        public static string LookupString1062()
        {
            return "; No frame markers found in [";
        }

        public static string LookupString1063()
        {
            return "], clearing ";
        }

        public static string LookupString1064()
        {
            return "container ";
        }

        public static string LookupString1065()
        {
            return "; Checking packet [length:";
        }

        public static string LookupString1066()
        {
            return "] starting at ";
        }

        public static string LookupString1067()
        {
            return " (total packet length ";
        }

        public static string LookupString1068()
        {
            return " , got ";
        }

        public static string LookupString1069()
        {
            return " bytes); checksums expected: ";
        }

        public static string LookupString1070()
        {
            return ", computed: ";
        }

        public static string LookupString1071()
        {
            return "; Draining ";
        }

        public static string LookupString1072()
        {
            return "container ";
        }

        public static string LookupString1073()
        {
            return "; Received packet with invalid checksum [length:";
        }

        public static string LookupString1074()
        {
            return "; No enough data in buffer [length:";
        }

        public static string LookupString1075()
        {
            return "] to take a message at ";
        }

        public static string LookupString1076()
        {
            return "; No enough data [length:";
        }

        public static string LookupString1078()
        {
            return " #";
        }

        public static string LookupString1079()
        {
            return "osa";
        }

        public static string LookupString1080()
        {
            return "0x41153";
        }

        public static string LookupString1081()
        {
            return "osas";
        }

        public static string LookupString1082()
        {
            return "0x41152";
        }

        public static string LookupString1083()
        {
            return "osam";
        }

        public static string LookupString1084()
        {
            return "0x041151";
        }

        public static string LookupString1085()
        {
            return "osas";
        }

        public static string LookupString1086()
        {
            return "0x041152";
        }

        public static string LookupString1087()
        {
            return "2";
        }

        public static string LookupString1088()
        {
            return "3";
        }

        public static string LookupString1089()
        {
            return "4";
        }

        public static string LookupString1090()
        {
            return "5";
        }

        public static string LookupString1091()
        {
            return "6";
        }

        public static string LookupString1092()
        {
            return "no response";
        }

        public static string LookupString1093()
        {
            return "noresponse";
        }

        public static string LookupString1094()
        {
            return "flags:nr";
        }

        public static string LookupString1095()
        {
            return "nr";
        }

        public static string LookupString1096()
        {
            return "flags:mc";
        }

        public static string LookupString1097()
        {
            return "mc";
        }

        public static string LookupString1098()
        {
            return "sendmode";
        }

        public static string LookupString1099()
        {
            return "send mode";
        }

        public static string LookupString1100()
        {
            return "flags:sm";
        }

        public static string LookupString1101()
        {
            return "sm";
        }

        public static string LookupString1102()
        {
            return "VALUE";
        }

        public static string LookupString1103()
        {
            return "PING";
        }

        public static string LookupString1104()
        {
            return "STATUS";
        }

        public static string LookupString1105()
        {
            return "Converting a text transaction into a request";
        }

        public static string LookupString1106()
        {
            return "flags";
        }

        public static string LookupString1107()
        {
            return "flags:";
        }

        public static string LookupString1108()
        {
            return "Operation #";
        }

        public static string LookupString1109()
        {
            return " id ";
        }

        public static string LookupString1110()
        {
            return " data size ";
        }

        public static string LookupString1111()
        {
            return " flags not applied: ";
        }

        public static string LookupString1112()
        {
            return "from";
        }

        public static string LookupString1113()
        {
            return "to";
        }

        public static string LookupString1114()
        {
            return "errorbudget";
        }

        public static string LookupString1115()
        {
            return "Data items: ";
        }

        public static string LookupString1116()
        {
            return " of ";
        }

        public static string LookupString1156()
        {
            return "TRANSP";
        }

        public static string LookupString1157()
        {
            return "GETVLD";
        }

        public static string LookupString1158()
        {
            return "SETVLD";
        }

        public static string LookupString1159()
        {
            return "MEDIAEXCHANGE";
        }

        public static string GetString1171()
        {
            return "norvinia_nmsg1p2:";
        }

        public static string GetString1172()
        {
            return "Error occurred in ";
        }

        public static string GetString1173()
        {
            return " (";
        }

        public static string GetString1174()
        {
            return "), count ";
        }

        public static string GetString1175()
        {
            return "Retry of ";
        }

        public static string GetString1176()
        {
            return " (";
        }

        public static string LookupString1177()
        {
            return "Sub job ";
        }

        public static string LookupString1178()
        {
            return " started, running: ";
        }

        public static string LookupString1179()
        {
            return " already running, running: ";
        }

        public static string LookupString1180()
        {
            return "Sub job ";
        }

        public static string LookupString1181()
        {
            return " ended, running: ";
        }

        public static string LookupString1182()
        {
            return " was not running, running: ";
        }

        public static string LookupString1183()
        {
            return "Connection error in ";
        }

        public static string LookupString1184()
        {
            return "WINK";
        }

        public static string LookupString1185()
        {
            return "RESTART";
        }

        public static string LookupString1186()
        {
            return "IDENTIFY";
        }

        public static string LookupString1187()
        {
            return "IDENTITY";
        }

        public static string LookupString1188()
        {
            return "SPONT";
        }

        public static string LookupString1189()
        {
            return "TEST";
        }

        public static string LookupString1190()
        {
            return "OPEN";
        }

        public static string LookupString1191()
        {
            return "CLOSE";
        }

        public static string LookupString1192()
        {
            return "TRANSPARENT";
        }

        public static string LookupString1193()
        {
            return "INTERNAL";
        }

        public static string LookupString1194()
        {
            return "UNKNOWN";
        }

        public static string LookupString1195()
        {
            return ";";
        }

        public static string LookupString1196()
        {
            return "=";
        }

        public static string LookupString1197()
        {
            return "Text transaction not ready after 60 s, queue ";
        }

        public static string LookupString1198()
        {
            return "Text transaction ready, queue ";
        }

        public static string LookupString1199()
        {
            return "The first operation is built without a protocol context";
        }

        public static string LookupString2242()
        {
            return "flags=";
        }

        public static string LookupString2243()
        {
            return "Unknown array command ";
        }

        public static string LookupString2244()
        {
            return "Array command ";
        }

        public static string LookupString2245()
        {
            return ", index used: ";
        }

        public static string LookupString2246()
        {
            return ", index: ";
        }

        public static string LookupString2247()
        {
            return ", data size: ";
        }

        public static string LookupString2248()
        {
            return "SETVLD is not supported";
        }

        public static string LookupString2249()
        {
            return "GETVLD is not supported";
        }

        public static string LookupString2250()
        {
            return "No response received";
        }

        public static string LookupString2252()
        {
            return "Raw frame: ";
        }

        public static string ByteListLabel()
        {
            return "Bytes:";
        }

        public static string ByteSequenceKey()
        {
            return "1.3264";
        }

        public static string ChannelWidthLabel()
        {
            return ", channel width: ";
        }

        public static string ChoiceDescriptionStart()
        {
            return "\", \"value\": \"";
        }

        public static string ChoiceEnd()
        {
            return "\" }\r\n";
        }

        public static string ChoiceNotFoundText()
        {
            return "Value not found among the static choices";
        }

        public static string ChoiceValueStart()
        {
            return "{ \"description\": \"";
        }

        public static string CidrLabel()
        {
            return "/";
        }

        public static string ClosingTag()
        {
            return "}\r\n";
        }

        public static string CreationDateStart()
        {
            return "\"creationDate\": \"";
        }

        public static string DateFormat()
        {
            return "yyyy-MM-dd";
        }

        public static string DatePattern()
        {
            return "(?<year>\\d{4})-(?<month>\\d{1,2})-(?<day>\\d{1,2})";
        }

        public static string DayGroupName()
        {
            return "day";
        }

        public static string DefaultNmsFileName()
        {
            return "NorviniaNMS.ID";
        }

        public static string DescriptionStart()
        {
            return "\"description\": \"";
        }

        public static string DescriptorFailedText()
        {
            return "Cannot add the descriptor ";
        }

        public static string DescriptorMessageSeparator()
        {
            return ": ";
        }

        public static string DescriptorTypeSeparator()
        {
            return " of type ";
        }

        public static string DeviceIpLabel()
        {
            return "Device IP: ";
        }

        public static string DeviceLabel()
        {
            return ", device: ";
        }

        public static string DeviceNameKey()
        {
            return "1.3208";
        }

        public static string DeviceNameLabel()
        {
            return ", device name: ";
        }

        public static string DisabledText()
        {
            return "disabled";
        }

        public static string EnabledText()
        {
            return "enabled";
        }

        public static string ErrorCountStart()
        {
            return "\"errorCount\": ";
        }

        public static string ErrorDescriptionStart()
        {
            return "\"description\": \"";
        }

        public static string ErrorListEnd()
        {
            return "],\r\n";
        }

        public static string ErrorListStart()
        {
            return "\"errors\": ";
        }

        public static string ErrorValueFormat()
        {
            return "\"{0}\"";
        }

        public static string ErrorValueStart()
        {
            return "\"value\": ";
        }

        public static string FalseText()
        {
            return "false";
        }

        public static string FileInfoEnd()
        {
            return "},\r\n";
        }

        public static string FileInfoItemEnd()
        {
            return "\",\r\n";
        }

        public static string FileInfoStart()
        {
            return "\"fileInfo\": {\r\n";
        }

        public static string FlagLabel()
        {
            return ", flag: ";
        }

        public static string GatewayLabel()
        {
            return ", gateway: ";
        }

        public static string GetAccessModeErrorText()
        {
            return "The device did not accept the access mode";
        }

        public static string GetAccessModeId()
        {
            return "1.649";
        }

        public static string GetAccessModeValue()
        {
            return "Service";
        }

        public static string GetBufferLengthErrorText()
        {
            return "The buffer is shorter than the value type";
        }

        public static string GetFormatErrorPrefix()
        {
            return "Value format error: ";
        }

        public static string GetFwCallbookId()
        {
            return "1.3326";
        }

        public static string GetHexByteGroupName()
        {
            return "byte";
        }

        public static string GetHexBytePattern()
        {
            return "(?<byte>[0-9A-Fa-f]{2})";
        }

        public static string GetHexParseErrorText()
        {
            return "No hex bytes in ";
        }

        public static string GetHopCountLabel()
        {
            return ", hops: ";
        }

        public static string GetHopsLabel()
        {
            return ", hops: ";
        }

        public static string GetHopsSuffix()
        {
            return "";
        }

        public static string GetIpAddrArrayId()
        {
            return "1.3209";
        }

        public static string GetLengthErrorText()
        {
            return "The value is shorter than its type";
        }

        public static string GetPrRouteArrayId()
        {
            return "1.3278";
        }

        public static string GetRmacRssiAltId()
        {
            return "1.31";
        }

        public static string GetRmacRssiId()
        {
            return "1.32";
        }

        public static string GetRouteCostALabel()
        {
            return "Route cost A: ";
        }

        public static string GetRssiRecordId()
        {
            return "1.33";
        }

        public static string GetSaveModeErrorText()
        {
            return "The device did not accept the save mode";
        }

        public static string GetSaveModeValue()
        {
            return "Save";
        }

        public static string GetStackTraceSeparator()
        {
            return "\n";
        }

        public static string GetTerminalLabel()
        {
            return "Terminal: ";
        }

        public static string GetUnknownChoiceText()
        {
            return "Unknown choice";
        }

        public static string GetValueFormat()
        {
            return "{0}";
        }

        public static string GroupOutOfRangeText()
        {
            return "NMS id group out of range (0-15)";
        }

        public static string IdCountEnd()
        {
            return ",\r\n";
        }

        public static string IdCountStart()
        {
            return "\"idCount\": ";
        }

        public static string IdFormat()
        {
            return "\"{0}";
        }

        public static string IdListEnd()
        {
            return "]\r\n}\r\n";
        }

        public static string IdListStart()
        {
            return "\"ids\": ";
        }

        public static string IdStart()
        {
            return "{ \"id\": ";
        }

        public static string IndexLabel()
        {
            return ", index: ";
        }

        public static string InvalidDateText()
        {
            return "Invalid date: ";
        }

        public static string InvalidNmsIdText()
        {
            return "Invalid NMS id: ";
        }

        public static string IpLabel()
        {
            return "IP: ";
        }

        public static string ItemEnd()
        {
            return "\",\r\n";
        }

        public static string ItemIdLabel()
        {
            return "Id: ";
        }

        public static string ItemIndent()
        {
            return "  ";
        }

        public static string LA()
        {
            return "op";
        }

        public static string LB()
        {
            return "set";
        }

        public static string LC()
        {
            return "getall";
        }

        public static string LD()
        {
            return "from";
        }

        public static string LE()
        {
            return "data";
        }

        public static string LF()
        {
            return "DELAYONLY";
        }

        public static string LG()
        {
            return "TRANSP";
        }

        public static string LH()
        {
            return "SETVLD";
        }

        public static string LI()
        {
            return "VIRT_OPEN";
        }

        public static string LJ()
        {
            return "VIRT_TTI_JOB_END";
        }

        public static string LK()
        {
            return "Transaction not ready after 60 s";
        }

        public static string LL()
        {
            return "Job ";
        }

        public static string LM()
        {
            return " to ";
        }

        public static string LN()
        {
            return " [";
        }

        public static string La()
        {
            return "get";
        }

        public static string Lb()
        {
            return "raw";
        }

        public static string Lc()
        {
            return "id";
        }

        public static string Ld()
        {
            return "to";
        }

        public static string Le()
        {
            return "Unknown operation in the query";
        }

        public static string LegacyMarkupReplacement()
        {
            return "encoding=\"utf-8\"";
        }

        public static string LegacyMarkupText()
        {
            return "encoding=\"utf-16\"";
        }

        public static string Lf()
        {
            return "GETALL";
        }

        public static string Lg()
        {
            return "GETVLD";
        }

        public static string Lh()
        {
            return "MEDIAEXCHANGE";
        }

        public static string Li()
        {
            return "VIRT_TTI_JOB_START";
        }

        public static string ListStart()
        {
            return "[\r\n";
        }

        public static string Lj()
        {
            return "UNKNOWN";
        }

        public static string Lk()
        {
            return "Transaction ready";
        }

        public static string Ll()
        {
            return ": ";
        }

        public static string Lm()
        {
            return ", items: ";
        }

        public static string MacFlagAltKey()
        {
            return "1.3266";
        }

        public static string MacFlagKey()
        {
            return "1.3265";
        }

        public static string MacLabel()
        {
            return "MAC: ";
        }

        public static string ModeLabel()
        {
            return ", mode: ";
        }

        public static string ModificationDateStart()
        {
            return "\"modificationDate\": \"";
        }

        public static string ModulationAlt2Key()
        {
            return "1.3281";
        }

        public static string ModulationAltKey()
        {
            return "1.3280";
        }

        public static string ModulationKey()
        {
            return "1.3279";
        }

        public static string ModulationLabel()
        {
            return "Modulation: ";
        }

        public static string MonthGroupName()
        {
            return "month";
        }

        public static string NeighborRecordKey()
        {
            return "1.2304";
        }

        public static string NetworkAddressKey()
        {
            return "1.3209";
        }

        public static string NmsFileKey()
        {
            return "";
        }

        public static string NmsIdGroupName()
        {
            return "group";
        }

        public static string NmsIdNumberName()
        {
            return "number";
        }

        public static string NmsIdPattern()
        {
            return "^\\s*(?<group>\\d+)\\.(?<number>\\d+)\\s*$";
        }

        public static string NmsTypeStart()
        {
            return ", \"nmsType\": \"";
        }

        public static string NoValueInGivenIdType()
        {
            return "No value returned for the given id";
        }

        public static string NumberOutOfRangeText()
        {
            return "NMS id number out of range (0-4095)";
        }

        public static string ParseFailedSeparator()
        {
            return ": ";
        }

        public static string ParseFailedText()
        {
            return "Cannot parse the NMS id file ";
        }

        public static string RawFieldsLabel()
        {
            return "Raw: ";
        }

        public static string ReadFailedSeparator()
        {
            return ": ";
        }

        public static string ReadFailedText()
        {
            return "Cannot read the NMS id file ";
        }

        public static string ReadableStart()
        {
            return ", \"readable\": ";
        }

        public static string ResetIdLabel()
        {
            return "Reset id: ";
        }

        public static string RootEndTag()
        {
            return "</norviniaXml>";
        }

        public static string RootStartTag()
        {
            return "<norviniaXml>";
        }

        public static string SaveNotSupportedText()
        {
            return "Saving the NMS id file is not supported";
        }

        public static string SaveRootName()
        {
            return "norviniaXml";
        }

        public static string StaticChoicesEmptyEnd()
        {
            return " []\r\n";
        }

        public static string StaticChoicesStart()
        {
            return "\"choices\":";
        }

        public static string StaticValueIndent()
        {
            return "  ";
        }

        public static string StaticValuesEnd()
        {
            return "]\r\n";
        }

        public static string StaticValuesStart()
        {
            return " [\r\n";
        }

        public static string TR()
        {
            return ": ";
        }

        public static string TS()
        {
            return ": error ";
        }

        public static string Tq()
        {
            return ":";
        }

        public static string Tr()
        {
            return " (from ";
        }

        public static string TrueText()
        {
            return "true";
        }

        public static string TypeNameSeparator()
        {
            return "_";
        }

        public static string UnknownDescriptorText()
        {
            return "Unknown NMS id";
        }

        public static string ValueTypeStart()
        {
            return "\"valueType\": \"";
        }

        public static string VersionStart()
        {
            return "\"version\": \"";
        }

        public static string WritableStart()
        {
            return ", \"writable\": ";
        }

        public static string XmlFailedSeparator()
        {
            return ": ";
        }

        public static string XmlFailedText()
        {
            return "The NMS id file is no valid XML: ";
        }

        public static string XmlHeader()
        {
            return "{\r\n";
        }

        public static string XmlRootStart()
        {
            return "\"norviniaXml\": {\r\n";
        }

        public static string YearGroupName()
        {
            return "year";
        }

        public static string kN()
        {
            return "set";
        }

        public static string kO()
        {
            return ": verb changed ";
        }

        public static string kP()
        {
            return "count";
        }

        public static string kQ()
        {
            return "size";
        }

        public static string kR()
        {
            return "items";
        }

        public static string kS()
        {
            return ": reading all items";
        }

        public static string kT()
        {
            return "SETVLD is not supported";
        }

        public static string kU()
        {
            return ": deleting all items";
        }

        public static string kV()
        {
            return "replace";
        }

        public static string kW()
        {
            return ": deleting all items before writing";
        }

        public static string kX()
        {
            return "add,";
        }

        public static string kY()
        {
            return " at index ";
        }

        public static string kZ()
        {
            return ": value";
        }

        public static string km()
        {
            return "Data item ";
        }

        public static string kn()
        {
            return "get";
        }

        public static string ko()
        {
            return "GetValidate is not supported";
        }

        public static string kp()
        {
            return "count";
        }

        public static string kq()
        {
            return "length";
        }

        public static string kr()
        {
            return ": reading the item count";
        }

        public static string ks()
        {
            return ": reading";
        }

        public static string kt()
        {
            return "clear";
        }

        public static string ku()
        {
            return ": reading the list again";
        }

        public static string kv()
        {
            return "set";
        }

        public static string kw()
        {
            return "add";
        }

        public static string kx()
        {
            return ": array operation ";
        }

        public static string ky()
        {
            return ": writing";
        }

        public static string kz()
        {
            return ": failed: ";
        }

        public static string vc()
        {
            return "GETALL";
        }
    }
}
