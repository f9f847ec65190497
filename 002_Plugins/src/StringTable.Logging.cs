namespace Support
{
    public partial class StringTable
    {
        public static string BI()
        {
            return "off";
        }

        public static string BJ()
        {
            return "null";
        }

        public static string BK()
        {
            return "std";
        }

        public static string BL()
        {
            return "FEWAI";
        }

        public static string BM()
        {
            return "ALL";
        }

        public static string BN()
        {
            return "HH:mm:ss.fff";
        }

        public static string BP()
        {
            return "--- no trace for ";
        }

        public static string BQ()
        {
            return "-****";
        }

        public static string BR()
        {
            return "0000";
        }

        public static string BS()
        {
            return "yyyy-MM-dd HH:mm:ss";
        }

        public static string BT()
        {
            return " ---";
        }

        public static string Bb()
        {
            return " D ";
        }

        public static string Bh()
        {
            return "trace.log";
        }

        public static string Bi()
        {
            return "false";
        }

        public static string Bj()
        {
            return "STD";
        }

        public static string Bk()
        {
            return "std";
        }

        public static string Bl()
        {
            return "all";
        }

        public static string Bm()
        {
            return "FEWAIDMGB";
        }

        public static string Bn()
        {
            return "<:fsh:>";
        }

        public static string Bo()
        {
            return "-----";
        }

        public static string Bp()
        {
            return "0";
        }

        public static string Bq()
        {
            return "-";
        }

        public static string Br()
        {
            return "--- UTC ";
        }

        public static string Bs()
        {
            return ", local ";
        }

        public static string Bt()
        {
            return " N ";
        }

        public static string L()
        {
            return "]";
        }

        public static string Q()
        {
            return "none";
        }

        public static string U()
        {
            return " ";
        }

        public static string a()
        {
            return "";
        }

        public static string aC()
        {
            return " ms";
        }

        public static string k()
        {
            return "[";
        }
    }
}
