namespace Support
{
    public partial class StringTable
    {
        public static string GetCachedText430()
        {
            return "amqp";
        }

        public static string GetCachedText431()
        {
            return "https";
        }

        public static string GetCachedText473()
        {
            return "file";
        }

        public static string GetCachedText683()
        {
            return ":";
        }

        public static string GetCachedText685()
        {
            return "localhost";
        }

        public static string GetCachedText689()
        {
            return "RoutingEnabled";
        }

        public static string GetCachedString819()
        {
            return "method";
        }

        public static string GetCachedString829()
        {
            return "ucommon";
        }

        public static string GetCachedString929()
        {
            return "()";
        }

        public static string GetCachedString1067()
        {
            return "RawEnabled";
        }

        public static string GetCachedString1068()
        {
            return "RawBeginsWith";
        }

        public static string GetCachedString1069()
        {
            return "RemapUCommon";
        }

        public static string GetCachedString1070()
        {
            return "{localhost}";
        }

        public static string GetCachedString1071()
        {
            return "RemapFCommon";
        }

        public static string GetCachedString1072()
        {
            return "{ucommon}";
        }

        public static string GetCachedString1073()
        {
            return "{fcommon}";
        }

        public static string GetCachedString1074()
        {
            return ".Address";
        }

        public static string GetCachedString1075()
        {
            return "RequestContext: no address found for the destination";
        }

        public static string GetCachedString1076()
        {
            return "{rawurl}";
        }

        public static string GetCachedString1077()
        {
            return "{src}";
        }

        public static string GetCachedString1078()
        {
            return "{dst}";
        }

        public static string GetCachedString1079()
        {
            return "{apptrnid}";
        }

        public static string GetCachedString1080()
        {
            return "{ptparams}";
        }

        public static string GetCachedString1081()
        {
            return "{ichtrnid}";
        }

        public static string GetCachedString1082()
        {
            return "ContentMatch.";
        }

        public static string GetCachedString1083()
        {
            return "UrlMatch.";
        }

        public static string GetCachedString1084()
        {
            return "VirtualDir.";
        }

        public static string GetCachedString1085()
        {
            return "\\\\";
        }

        public static string GetCachedString1086()
        {
            return "?";
        }

        public static string GetCachedString1087()
        {
            return "ich_src";
        }

        public static string GetCachedString1088()
        {
            return "ich_dst";
        }

        public static string GetCachedString1089()
        {
            return "ich_verb";
        }

        public static string GetCachedString1090()
        {
            return "ich_ptparams";
        }

        public static string GetCachedString1091()
        {
            return "ich_dfile";
        }

        public static string GetCachedString1092()
        {
            return "ich_protocol";
        }

        public static string GetCachedString1093()
        {
            return "ich_apptrnid";
        }

        public static string GetCachedString1094()
        {
            return "ich_userid";
        }

        public static string GetCachedString1095()
        {
            return "ich_se_uid";
        }

        public static string GetCachedString1096()
        {
            return "ich_sessionid";
        }

        public static string GetCachedString1097()
        {
            return "ich_sfunc";
        }

        public static string GetCachedString1098()
        {
            return "/raw/";
        }

        public static string GetCachedString1099()
        {
            return "RequestContext: raw url ";
        }

        public static string GetCachedString1100()
        {
            return "/ich";
        }

        public static string GetCachedString1101()
        {
            return "RequestContext: destination ";
        }

        public static string GetCachedString1102()
        {
            return "self";
        }

        public static string GetCachedString1103()
        {
            return "local";
        }

        public static string GetCachedString1104()
        {
            return "RequestContext: is for me ";
        }

        public static string GetCachedString1105()
        {
            return "/ichadmin";
        }

        public static string GetCachedString1106()
        {
            return "/";
        }

        public static string GetCachedString1107()
        {
            return "/favicon.ico";
        }

        public static string GetCachedString1108()
        {
            return ".Method";
        }

        public static string GetCachedString1109()
        {
            return "Path.";
        }

        public static string GetCachedString1110()
        {
            return "http";
        }

        public static string GetCachedString1111()
        {
            return "{sync}";
        }

        public static string GetCachedString1112()
        {
            return "{method}";
        }

        public static string GetCachedString1113()
        {
            return "method=";
        }

        public static string GetCachedString1114()
        {
            return " ichid=";
        }

        public static string GetCachedString1115()
        {
            return " src=";
        }

        public static string GetCachedString1116()
        {
            return " dst=";
        }

        public static string GetCachedString1117()
        {
            return " apptrnid=";
        }

        public static string GetCachedString1118()
        {
            return " sync=";
        }

        public static string GetCachedString1119()
        {
            return " userid=";
        }

        public static string GetCachedString1120()
        {
            return " se_uid=";
        }

        public static string GetCachedString1121()
        {
            return " url=";
        }

        public static string GetAsyncProtocolName1()
        {
            return "async";
        }

        public static string GetAsyncProtocolName2()
        {
            return "mq";
        }

        public static string GetAsyncProtocolName3()
        {
            return "queue";
        }

        public static string GetDefaultProtocolName()
        {
            return "http";
        }

        public static string GetEmpty()
        {
            return "";
        }

        public static string GetFileSeparator()
        {
            return "\\";
        }

        public static string GetSyncProtocolName1()
        {
            return "sync";
        }

        public static string GetSyncProtocolName2()
        {
            return "rest";
        }

        public static string GetUrlSeparator()
        {
            return "/";
        }

        public static string b()
        {
            return "username";
        }

        public static string mM()
        {
            return "origin_ip";
        }

        public static string mN()
        {
            return "password";
        }

        public static string mO()
        {
            return "newpassword";
        }

        public static string mP()
        {
            return "securesessionid";
        }

        public static string mQ()
        {
            return "userinfo_json";
        }

        public static string mR()
        {
            return "salt";
        }

        public static string mS()
        {
            return ",\"userinfo_json\":";
        }

        public static string mm()
        {
            return "servicename";
        }

        public static string mn()
        {
            return "for_username";
        }

        public static string mo()
        {
            return "authstatus";
        }

        public static string mp()
        {
            return "groupinfo_json";
        }

        public static string mq()
        {
            return "ha";
        }

        public static string mr()
        {
            return "hashlength";
        }

        public static string ms()
        {
            return ",\"groupinfo_json\":";
        }

        public static string o()
        {
            return "{";
        }
    }
}
