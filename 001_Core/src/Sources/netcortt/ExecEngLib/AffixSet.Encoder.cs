using System.Collections.Generic;
using System.Text;
using App.Logging;
using App.Text;
using Conversions;

namespace Protocol
{
    public partial struct AffixSet
    {
        /// <summary>
        /// Data of a transaction item between its bytes and its text in a given encoding
        /// </summary>
        public static class Encoder
        {
            public static string Encode(DataEncoding encoding, List<byte> data)
            {
                switch (encoding)
                {
                    case DataEncoding.BinASCHEX:
                        return BinaryText.FormatByteListJoined(data, data.Count, StringTable.GetCachedText391(), true);
                    case DataEncoding.Raw:
                    case DataEncoding.TextASC:
                        return BinaryText.DecodeAscii(data.ToArray());
                    case DataEncoding.TextUTF8:
                        return BinaryText.DecodeUtf8Trimmed(data.ToArray());
                    case DataEncoding.HybridTextSingleQuote:
                        return BinaryText.FormatBytesWithDelimiter(data.ToArray(), '\'');
                    default:
                        return BinaryText.FormatBytesWithDelimiter(data.ToArray(), '"');
                }
            }

            public static List<byte> Encode(DataEncoding encoding, string text)
            {
                switch (encoding)
                {
                    case DataEncoding.BinASCHEX:
                        return BinaryText.HexToByteList(text);
                    case DataEncoding.Raw:
                    case DataEncoding.TextASC:
                        return new List<byte>(BinaryText.ToBytes(text, Encoding.ASCII));
                    case DataEncoding.TextUTF8:
                        return new List<byte>(BinaryText.ToUtf8Bytes(text));
                    case DataEncoding.HybridTextSingleQuote:
                        return new List<byte>(BinaryText.ParseEscapedBytes(text, '\''));
                    default:
                        return new List<byte>(BinaryText.ParseEscapedBytes(text, '"'));
                }
            }
        }
    }
}
