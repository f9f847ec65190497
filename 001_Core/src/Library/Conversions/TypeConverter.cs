using System.Collections.Generic;
using Conversions;

namespace Norvinia.Conversions
{
    /// <summary>
    /// The Norvinia name of Conversions.BinaryText: each member hands on to the BinaryText member that does the same job.
    /// </summary>
    public static class TypeConverter
    {
        public static string BytesToString(byte[] data)
        {
            return BinaryText.DecodeUtf8(data);
        }

        public static string BytesToStringUTF8(byte[] data)
        {
            return BinaryText.DecodeUtf8Trimmed(data);
        }

        public static string BytesToStringASC(byte[] data)
        {
            return BinaryText.DecodeAscii(data);
        }

        public static string BytesToStringASC(byte[] data, int offset, int count)
        {
            return BinaryText.DecodeAsciiRange(data, offset, count);
        }

        public static byte[] StrToByteArray(string text)
        {
            return BinaryText.ToUtf8Bytes(text);
        }

        public static string StringUTF8ToHexString(string text)
        {
            return BinaryText.Utf8ToHex(text);
        }

        public static byte[] GetBytesFromHexString(string text)
        {
            return BinaryText.HexToBytes(text);
        }

        public static string ToJSONHexString(byte[] data)
        {
            return BinaryText.FormatBytesCompact(data);
        }

        public static string BytesToSpacedHexStringByLen(byte[] data, int count, string separator)
        {
            return BinaryText.FormatBytesSeparated(data, count, separator);
        }

        public static string BytesToSpacedHexStringByLenEx(byte[] data, int count, string separator, bool prefix)
        {
            return BinaryText.FormatBytesJoined(data, count, separator, prefix);
        }

        public static string ListToHexStringEx(List<byte> data, int count, string separator, bool prefix)
        {
            return BinaryText.FormatByteListJoined(data, count, separator, prefix);
        }

        public static string ByteArrayToHybridString(byte[] data, char quote)
        {
            return BinaryText.FormatBytesWithDelimiter(data, quote);
        }

        public static bool TryParseBoolean(string text, out bool value)
        {
            return BinaryText.TryParseBooleanWord(text, out value);
        }

        public static bool FlexParseBoolean(string text)
        {
            return BinaryText.ParseBoolean(text);
        }

        public static bool TryParseInt(string text, out int value)
        {
            return BinaryText.TryParseInt(text, out value);
        }

        public static int FlexParseInt(string text)
        {
            return BinaryText.ParseInt(text);
        }
    }
}
