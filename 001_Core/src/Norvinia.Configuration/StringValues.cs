namespace Norvinia.Configuration
{
    /// <summary>
    /// The texts that FlexSettings puts in place of the reserved tokens of DefaultSettings.
    /// </summary>
    public static class StringValues
    {
        public const string EMPTY_STRING = "";
        public const string TAB = "\t";
        public const string BL = " ";
        public const string NU = "\0";
        public const string OR_S = "|";
        public const string OR_BA = "||";
        public const string DL = "$";
        public const string TL = "~";
        public const string CD = ".";
        public const string WI = "win";
        public const string LI = "linux";
        public const string LX = "linux-x64";
        public const string LX86 = "linux-x86";
        public const string MACOSX = "osx";
        public const string WIN = "windows";
        public const string DESK = "desktop";
        public const string RESERVED_VALUE1 = "";
        public const string RESERVED_VALUE2 = "";
        public const string RESERVED_VALUE3 = "";
        public const string RESERVED_VALUE4 = "";
        public const string RESERVED_VALUE5 = "";
    }
}
