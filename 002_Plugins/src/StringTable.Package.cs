namespace Support
{
    public partial class StringTable
    {
        public static string GetChecksumErrorText()
        {
            return "The protected file has a wrong checksum";
        }

        public static string GetCryptoErrorFormat()
        {
            return "Key encryption failed: {0}";
        }

        public static string GetDecompressErrorText()
        {
            return "The protected file cannot be decompressed";
        }

        public static string GetInvalidAlgorithmText()
        {
            return "The key header names no known key algorithm";
        }

        public static string GetInvalidFileText()
        {
            return "The protected file is too short or its header is broken";
        }

        public static string GetKeyEncodingName()
        {
            return "utf-8";
        }

        public static string cV()
        {
            return "\\";
        }

        public static string cW()
        {
            return "X2";
        }

        public static string cX()
        {
            return ",true,yes,on,1,";
        }

        public static string cY()
        {
            return "{0}";
        }

        public static string ce()
        {
            return ",";
        }

        public static string cv()
        {
            return "/";
        }

        public static string cw()
        {
            return "A hex byte has one or two hex digits";
        }

        public static string cx()
        {
            return ",false,no,off,0,";
        }
    }
}
