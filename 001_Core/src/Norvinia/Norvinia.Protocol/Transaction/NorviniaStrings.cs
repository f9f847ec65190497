namespace Norvinia.Protocol.Transaction
{
    /// <summary>Verbs, protocol names and separators of the text transactions (TextTransactionItem, TransactionFactory).</summary>
    public static class NorviniaStrings
    {
        public const string CONST3_COL = ":";
        public const string CONST7_NMS = "NMS";
        public const string CONST8_SLASH = "/";
        public const string CONST10_SPONTAS = "SPONT";
        public const string CONST11_TRN = "TRN";
        public const string CONST15_NULL = "NOT_SET";
        public const string CONST17_VALUE = "VALUE";
        public const string CONST18_TRANSP = "transp";
        public const string CONST19_STATUS = "STATUS";
        public const string CONST20_GTX = "GET";
        public const string CONST21_STX = "SET";
        public const string CONST27_GETVLD = "GETVLD";
        public const string CONST28_SETVLD = "SETVLD";
        public const string CONST29_TRANSP = "TRANSP";
        public const string CONST31_TRANSPARENT = "TRANSPARENT";
        public const string CONST33_RESTART = "RESTART";
        public const string CONST34_INTERNAL = "INTERNAL";
        public const string CONST35_PING = "PING";
        public const string CONST36_EPP = "%2F";
        public const string CONST39_WINK = "WINK";
        public const string CONST40_IDENTITY = "IDENTITY";
        public const string CONST41_IDENTIFY = "IDENTIFY";
        public const string CONST42_TEST = "TEST";
        public const string CONST43_CLOSE = "CLOSE";
        public const string CONST44_OPEN = "OPEN";
        public const string CONST45_MEDIAEXCHANGE = "MEDIAEXCHANGE";
        public const string CONST47_SQBO = "[";
        public const string CONST47_SQBC = "]";
        public const string CONST48_SEMICOLON = ";";
    }
}
