namespace I18n
{
    /// <summary>Texts of the NMS constants (NmsConsts): well-known id names, script strings "oper|dataId|data", array command names.</summary>
    public static class R
    {
        public const string B = "";

        public const string IE = "No error";
        public const string Ie = "Resource id";
        public const string IF = "Timeout";
        public const string If = "Abnormal value";
        public const string IG = "Id 0x00161";
        public const string Ig = "Id 0x00080";
        public const string IH = "Id 0x00220";
        public const string Ih = "Id 0x00221";
        public const string II = "Id 0x00920";
        public const string Ii = "Id 0x00921";
        public const string IJ = "Id 0x00060";
        public const string Ij = "Id 0x00070";

        public const string IL = "Max entries allowed";
        public const string Il = "Number of Entries";
        public const string IM = "Add New Entry";
        public const string Im = "Get Entry at Index";
        public const string IN = "Insert New Entry";
        public const string In = "Delete Entry at Index";
        public const string IO = "Delete All Entries";
        public const string Io = "Set Entry at Index";
        public const string IP = "Get All Entries";
        public const string Ip = "Set All Entries";
        public const string IQ = "Array Operation ";
        public const string Ik = "<>";
        public const string f = " - Unknown";

        public const string Iq = "GET|1.772|";
        public const string IR = "SET|1.3090|/01";
        public const string Ir = "SET|1.395|1";
        public const string IS = "SET|1.3091|/01";

        public const string hx = "(0002)";
        public const string hY = "(0007)";
        public const string hy = "(0008)";
    }
}
