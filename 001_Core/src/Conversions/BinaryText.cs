/*
 * Converts between text and bytes: hex digit strings, quoted text with escaped bytes, UTF-8 and
 * ASCII text, and numbers written in decimal, hex or binary. The byte formatters all print each
 * byte with the same StringTable format and differ only in how they place separators and quotes.
 * Each typed parser tries two input forms. Text with a leading or inner delimiter, as judged by
 * HasSeparator, goes through HexToBytes and App.Logging.ByteConverter. Any other text goes through
 * the strict number parser. FormatTypedValue and ParseTypedValue choose among these by DataKind,
 * and GetTypeSize gives the byte width for each kind.
 */
namespace Conversions {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using App.Text;
    public static class BinaryText {
        /// <summary>
        /// Counts only hex digits and ignores every other character, drops an unpaired last digit,
        /// then halves. For example, "0A 1" has 3 digits, which becomes 2 and gives 1 byte. This
        /// matches the length HexToBytes returns for the same text.
        /// </summary>
        public static int CountHexBytes(string text) {
            int digitCount = 0;
            for (int i = 0; i < text.Length; i++) {
                if (IsHexDigit(text[i])) {
                    digitCount++;
                }
            }
            // An odd trailing digit cannot form a whole byte, so it is left out rather than
            // treated as a low nibble.
            if (digitCount % 2 != 0) {
                digitCount--;
            }
            return digitCount / 2;
        }
        /// <summary>
        /// Collects the hex digits of the text in order and skips anything else, so separators of
        /// any kind are ignored. It then parses them two at a time into bytes. For example,
        /// "de:ad:b" collects "deadb", trims it to "dead" and returns {0xDE, 0xAD}.
        /// </summary>
        public static byte[] HexToBytes(string text) {
            string digits = StringTable.GetString2();
            char current;
            byte[] result;
            string pair;
            int offset;
            for (int i = 0; i < text.Length; i++) {
                current = text[i];
                if (IsHexDigit(current)) {
                    digits += current.ToString();
                }
            }
            // Removes the unpaired last digit so that the pair loop below never reads past the
            // end.
            if (digits.Length % 2 != 0) {
                digits = digits.Substring(0, digits.Length - 1);
            }
            result = new byte[digits.Length / 2];
            offset = 0;
            for (int i = 0; i < result.Length; i++) {
                // offset always equals 2*i, so each byte takes the next two collected digits,
                // first digit high.
                pair = new string(new char[] { digits[offset], digits[offset + 1] });
                result[i] = ParseHexByte(pair);
                offset += 2;
            }
            return result;
        }
        public static List<byte> HexToByteList(string text) {
            return new List<byte>(HexToBytes(text));
        }
        public static byte[] ToUtf8Bytes(string text) {
            return Encoding.UTF8.GetBytes(text);
        }
        public static byte[] ToBytes(string text, Encoding encoding) {
            return encoding.GetBytes(text);
        }
        public static string Utf8ToHex(string text) {
            return BytesToHexString(ToBytes(text, Encoding.UTF8));
        }
        public static string AsciiToHex(string text) {
            return BytesToHexString(ToBytes(text, Encoding.ASCII));
        }
        /// <summary>
        /// Passing true for prefix writes the separator before every byte, including the first one.
        /// </summary>
        public static string FormatBytes(byte[] data) {
            return FormatBytesJoined(data, data.Length, StringTable.GetString211(), true);
        }
        public static string FormatBytesCompact(byte[] data) {
            return FormatBytesJoined(data, data.Length, StringTable.GetCachedText391(), true);
        }
        /// <summary>
        /// Writes the bytes back to back with no separator. Empty input gives an empty string.
        /// </summary>
        public static string BytesToHexString(byte[] data) {
            return FormatByteRange(data, data.Length);
        }
        /// <summary>
        /// A space as the escape character means an escaped byte at the very start gets no leading
        /// marker. Later escaped bytes are set apart by a space.
        /// </summary>
        public static string FormatBytesWithDelimiter(byte[] data, char quote) {
            return FormatBytesEscaped(data, quote, ' ');
        }
        /// <summary>
        /// Writes printable runs of bytes as quoted text and every other byte in escaped, formatted
        /// form. For example, with quote ' and escape ' ', the bytes 'A','B',0x01 give 'AB', then a
        /// space, then 0x01 in the table's byte format. A byte is escaped if it is a control
        /// character (code below 32, or 127 to 159), the quote character, or a double quote.
        /// Escaping quote characters keeps a quoted run from ending early when ParseEscapedBytes
        /// reads it back.
        /// </summary>
        public static string FormatBytesEscaped(byte[] data, char quote, char escape) {
            string result = StringTable.GetString2();
            int index;
            bool inQuotes = false;
            bool needsEscape = false;
            for (index = 0; index < data.Length; index++) {
                char current = '\0';
                current = (char)data[index];
                needsEscape = char.IsControl(current);
                if (current == quote || current == '"') {
                    needsEscape = true;
                }
                if (data[index] < 32) {
                    needsEscape = true;
                }
                // Starting a new quoted run after earlier output adds the table's separator string
                // before the opening quote.
                if (!inQuotes && !needsEscape) {
                    if (result.Length > 0) {
                        result += StringTable.GetString8();
                    }
                    result += quote.ToString();
                    inQuotes = true;
                }
                else if (inQuotes) {
                    // A byte that must be escaped ends any open quoted run first, so escaped bytes
                    // always appear outside quotes.
                    if (needsEscape) {
                        result += quote.ToString();
                        inQuotes = false;
                    }
                }
                if (needsEscape) {
                    if (result.Length != 0 || escape != ' ') {
                        result += escape.ToString();
                    }
                    result += data[index].ToString(StringTable.Qk());
                }
                else {
                    result += current.ToString();
                }
            }
            // Closes a run that is still open at the end, so the quotes always balance.
            if (inQuotes) {
                result += quote.ToString();
            }
            return result;
        }
        /// <summary>
        /// Reverses the quoted or escaped form. A quote character toggles quoted mode. Inside
        /// quotes, each character's code is added as one byte. Outside quotes, spaces are skipped
        /// and any other character starts a hex token that ParseLeadingHexByte reads. The method
        /// returns how many bytes it appended to output.
        /// </summary>
        private static int ParseEscapedBytesInto(string text, char quote, ref List<byte> output) {
            int index = 0;
            bool inQuotes = false;
            int count = 0;
            int length = text.Length;
            if (string.IsNullOrEmpty(text)) {
                return 0;
            }
            while (index < length) {
                char current = text[index];
                byte raw = (byte)current;
                if (!inQuotes && current == quote) {
                    inQuotes = true;
                }
                else if (inQuotes && current == quote) {
                    inQuotes = false;
                }
                else if (!inQuotes) {
                    if (current != ' ') {
                        int consumed = 0;
                        byte value = ParseLeadingHexByte(text.Substring(index), out consumed);
                        output.Add(value);
                        count++;
                        // ParseLeadingHexByte reports the characters it used. Subtracting one here
                        // makes up for the index++ at the end of the loop, so scanning resumes
                        // just after the token.
                        index += consumed - 1;
                    }
                }
                else if (inQuotes) {
                    output.Add(raw);
                    count++;
                }
                index++;
            }
            return count;
        }
        public static byte[] ParseEscapedBytes(string text, char quote) {
            List<byte> output = new List<byte>();
            ParseEscapedBytesInto(text, quote, ref output);
            return output.ToArray();
        }
        /// <summary>
        /// Formats at most the first count bytes of data with no separator. The loop still walks
        /// the whole array, but once index reaches count it appends nothing more.
        /// </summary>
        public static string FormatByteRange(byte[] data, int count) {
            if (count == 0) {
                return string.Empty;
            }
            StringBuilder builder = new StringBuilder(count * 3 + 16);
            int index = 0;
            string result;
            foreach (byte value in data) {
                if (index++ < count) {
                    builder.Append(value.ToString(StringTable.Qk()));
                }
            }
            result = builder.ToString();
            builder.Length = 0;
            return result;
        }
        public static string FormatBytesSeparated(byte[] data, int count, string separator) {
            return FormatBytesJoined(data, count, separator, false);
        }
        /// <summary>
        /// Stops at whichever is smaller, count or data.Length, so a count larger than the array is
        /// harmless. With prefix set, the separator goes before each byte. Otherwise it goes only
        /// between bytes. For example, the bytes {1,2,3} with count 2, separator "-" and no prefix
        /// give the format of 1, then "-", then the format of 2.
        /// </summary>
        public static string FormatBytesJoined(byte[] data, int count, string separator, bool prefix) {
            if (count == 0 || data == null) {
                return string.Empty;
            }
            StringBuilder builder = new StringBuilder(count * 3 + 64);
            string result;
            for (int i = 0; i < count && i < data.Length; i++) {
                if (prefix) {
                    builder.Append(separator);
                }
                builder.Append(data[i].ToString(StringTable.Qk()));
                // Both limits are checked so that no separator trails the last byte written,
                // whether the loop ends on count or on the array's length.
                if (!prefix && i < count - 1 && i < data.Length - 1) {
                    builder.Append(separator);
                }
            }
            result = builder.ToString();
            builder.Length = 0;
            return result;
        }
        public static string FormatByteListJoined(List<byte> data, int count, string separator, bool prefix) {
            return JoinByteList(data, count, separator, prefix);
        }
        public static string FormatByteList(List<byte> data, int count, string separator) {
            return JoinByteList(data, count, separator, false);
        }
        /// <summary>
        /// Does the same as FormatBytesJoined but on a List. The capacity hint grows with the
        /// length of the separator.
        /// </summary>
        public static string JoinByteList(List<byte> data, int count, string separator, bool prefix) {
            if (count == 0 || data == null) {
                return string.Empty;
            }
            StringBuilder builder = new StringBuilder(count * (2 + separator.Length) + 64);
            string result;
            for (int i = 0; i < count && i < data.Count; i++) {
                if (prefix) {
                    builder.Append(separator);
                }
                builder.Append(data[i].ToString(StringTable.Qk()));
                if (!prefix && i < count - 1 && i < data.Count - 1) {
                    builder.Append(separator);
                }
            }
            result = builder.ToString();
            builder.Length = 0;
            return result;
        }
        public static string DecodeUtf8(byte[] data) {
            return DecodeUtf8Trimmed(data);
        }
        /// <summary>
        /// Decodes only the bytes before the first zero byte, as a C-style terminated string. For
        /// example, {0x41,0x42,0,0x43} counts 2 bytes and decodes "AB". With no zero byte, the
        /// whole array is decoded.
        /// </summary>
        public static string DecodeUtf8Trimmed(byte[] data) {
            int length = 0;
            bool terminated = false;
            foreach (byte value in data) {
                if (value == 0) {
                    terminated = true;
                }
                else if (!terminated) {
                    length++;
                }
            }
            if (length != data.Length) {
                return Encoding.UTF8.GetString(data, 0, length);
            }
            return Encoding.UTF8.GetString(data, 0, data.Length);
        }
        /// <summary>
        /// Decodes from offset to the end of the array. offset must lie within the array.
        /// </summary>
        public static string DecodeUtf8FromOffset(byte[] data, int offset) {
            return Encoding.UTF8.GetString(data, offset, data.Length - offset);
        }
        public static string DecodeUtf8Range(byte[] data, int offset, int count) {
            return Encoding.UTF8.GetString(data, offset, count);
        }
        public static string DecodeAscii(byte[] data) {
            return Encoding.ASCII.GetString(data, 0, data.Length);
        }
        public static string DecodeAsciiFromOffset(byte[] data, int offset) {
            return Encoding.ASCII.GetString(data, offset, data.Length - offset);
        }
        public static string DecodeAsciiRange(byte[] data, int offset, int count) {
            return Encoding.ASCII.GetString(data, offset, count);
        }
        /// <summary>
        /// Returns true for an empty string, since no character fails the check.
        /// </summary>
        public static bool IsHexString(string text) {
            bool result = true;
            string source = text;
            for (int i = 0; i < source.Length; i++) {
                if (!IsHexDigit(source[i])) {
                    result = false;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Upper-cases the character, then accepts the six codes starting at 'A' or the ten
        /// starting at '0'. Both cases of 'a' to 'f' therefore pass.
        /// </summary>
        public static bool IsHexDigit(char character) {
            int code;
            int upperA = Convert.ToInt32('A');
            int zero = Convert.ToInt32('0');
            character = Char.ToUpper(character);
            code = Convert.ToInt32(character);
            if (code >= upperA && code < upperA + 6) {
                return true;
            }
            if (code >= zero && code < zero + 10) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Accepts only one or two characters, so the result always fits in a byte. Anything longer
        /// or empty raises ArgumentException.
        /// </summary>
        private static byte ParseHexByte(string text) {
            if (text.Length > 2 || text.Length <= 0) {
                throw new ArgumentException(StringTable.QL());
            }
            return byte.Parse(text, System.Globalization.NumberStyles.HexNumber);
        }
        /// <summary>
        /// Skips any leading '/', ' ' or '\\' characters. It then takes up to two characters up to
        /// the next such separator and parses them as a hex byte. For example, "\\0a/ff" skips 1
        /// character, reads "0a" and returns 0x0A with consumed = 3. If no digits follow the
        /// separators, it throws ArgumentException. A non-hex character among the two taken makes
        /// byte.Parse fail.
        /// </summary>
        public static byte ParseLeadingHexByte(string text, out int consumed) {
            consumed = 0;
            int start = 0;
            int index = 0;
            int digitCount = 0;
            string digits = StringTable.GetString2();
            string source = text;
            while (consumed < text.Length && (source[consumed] == '/' || (source[consumed] == ' ' || source[consumed] == '\\'))) {
                consumed++;
                start++;
            }
            // The first loop only measures the separator prefix in start. consumed is reset here
            // and set to its real value once parsing succeeds.
            consumed = 0;
            index = start;
            for (; index < text.Length && (index - start < 2 && (source[index] != '/' && (source[index] != ' ' && source[index] != '\\')));index++) {
                if (source[index] != ' ' && source[index] != '/' && source[index] != '\\') {
                    digitCount++;
                }
            }
            digits = text.Substring(start, digitCount);
            if (digits.Length > 2 || digits.Length <= 0) {
                throw new ArgumentException(StringTable.QL());
            }
            byte value = byte.Parse(digits, System.Globalization.NumberStyles.HexNumber);
            // consumed covers both the skipped separators and the digits, so a caller can step
            // past the whole token.
            consumed = start + digitCount;
            return value;
        }
        /// <summary>
        /// Words that are not recognized give false, the same as an explicit false word.
        /// </summary>
        public static bool ParseBoolean(string text) {
            bool value;
            if (TryParseBooleanWord(text, out value)) {
                return value;
            }
            return false;
        }
        /// <summary>
        /// Looks up the trimmed, lower-cased word in two word lists kept in StringTable, the list
        /// of true words first. It returns whether the word was found in either list. value stays
        /// false when the word is not found.
        /// </summary>
        public static bool TryParseBooleanWord(string text, out bool value) {
            bool recognized = false;
            // Wrapping the word in the same bounding text means IndexOf finds it only where it
            // sits between those bounds in the list, not inside a longer entry.
            string key = StringTable.GetString235() + text.Trim().ToLower() + StringTable.GetString235();
            value = false;
            if (StringTable.Ql().IndexOf(key) >= 0) { 
                value = true;
                recognized = true;
            }
            else if (StringTable.QM().IndexOf(key) >= 0) {
                value = false;
                recognized = true;
            }
            return recognized;
        }
        /// <summary>
        /// Rejects null and all-blank text before parsing, and trims the text first. Unlike
        /// ParseNumberCore, it therefore accepts trailing spaces and never sees a null.
        /// </summary>
        public static bool TryParseInt(string text, out int value) {
            int consumed = 0;
            value = 0;
            if (text == null) {
                return false;
            }
            text = text.Trim();
            if (text.Length == 0) {
                return false;
            }
            return TryParseNumber(text, ref value, ref consumed);
        }
        /// <summary>
        /// Ignores whether the parse succeeded and returns whatever value ParseNumberCore built up
        /// to where it stopped.
        /// </summary>
        public static int ParseInt(string text) {
            int value = 0;
            int consumed = 0;
            TryParseNumber(text, ref value, ref consumed);
            return value;
        }
        public static bool TryParseIntRef(string text, ref int value) {
            int consumed = 0;
            return TryParseNumber(text, ref value, ref consumed);
        }
        public static bool TryParseNumber(string text, ref int value, ref int consumed) {
            return ParseNumberCore(text, ref value, ref consumed, false);
        }
        public static bool TryParseNumberStrict(string text, ref int value, ref int consumed) {
            return ParseNumberCore(text, ref value, ref consumed, true);
        }
        /// <summary>
        /// Parses a signed integer with an optional radix prefix. It skips leading spaces, then
        /// reads any run of '-' (each one flips the sign), then leading zeros, then a lowercase 'x'
        /// (base 16) or 'b' (base 2). For example, "0x1F" gives 31 with consumed = 4. "12a" stops
        /// at 'a' with value 12 and consumed = 2; that is ok when not strict and a failure when
        /// strict. "0b102" stops at '2' with value 2. A space ends parsing successfully. Any other
        /// non-digit sets ok to false.
        /// </summary>
        public static bool ParseNumberCore(string text, ref int value, ref int consumed, bool strict) {
            bool ok = true;
            int result = 0;
            int length = text.Length;
            int position = 0;
            int sign = 1;
            int radix = 10;
            int digit = 0;
            bool more = true;
            consumed = 0;
            while (position < length && text[position] == ' ') {
                position++;
            }
            // A repeated minus cancels out, so "--5" parses as 5.
            while (position < length && text[position] == '-') {
                position++;
                sign *= -1;
            }
            // Leading zeros are dropped here, so the radix letter can follow them as in "0x";
            // "x1F" on its own is also accepted.
            while (position < length && text[position] == '0') {
                position++;
            }
            if (position < length && text[position] == 'x') {
                radix = 16;
                position++;
            }
            else if (position < length && text[position] == 'b') {
                radix = 2;
                position++;
            }
            while (position < length && more) {
                digit = 0;
                char current = text[position];
                if (current >= '0' && current <= '9') {
                    digit = current - 48;
                }
                else if (current >= 'a' && current <= 'f') {
                    digit = current - 97 + 10;
                }
                else if (current >= 'A' && current <= 'F') {
                    digit = current - 65 + 10;
                }
                else if (current == ' ') {
                    more = false;
                }
                else {
                    more = false;
                    ok = false;
                }
                // result is scaled only when a valid digit for this radix follows. Stop characters
                // add 0 below and do not change the value.
                if (more && digit < radix) {
                    result *= radix;
                }
                // A hex letter in base 10, or a digit of 2 or more in base 2, ends the number.
                // Strict mode treats this as an error, while loose mode keeps the digits read so
                // far.
                if (digit >= radix) {
                    more = false;
                    if (strict) {
                        ok = false;
                    }
                }
                else {
                    result += digit;
                }
                if (more) {
                    position++;
                }
            }
            value = result * sign;
            // position points at the character that stopped the parse, so callers can find where
            // the number ended.
            consumed = position;
            return ok;
        }
        /// <summary>
        /// Checks that the text, after any leading spaces, is made only of two-digit hex pairs
        /// split by the delimiter. A delimiter other than a space must also come first. For
        /// example, "/0a/ff" passes with '/', but "0a-ff" fails with '-' because it has no leading
        /// '-'. A trailing delimiter or an odd leftover digit gives false. Text that ends right
        /// after the leading part gives true.
        /// </summary>
        public static bool IsDelimitedHex(string text, char delimiter) {
            int length = text.Length;
            int index = 0;
            for (;index < length && text[index] == ' '; index++) {
            }
            if (delimiter != ' ' && index < length) {
                if (text[index] != delimiter) {
                    return false;
                }
                index++;
            }
            while (index < length) {
                if (index <= length - 2) {
                    if (IsHexDigit(text[index]) && IsHexDigit(text[index + 1])) {
                        index+=2;
                        if (index < length) {
                            if (text[index] != delimiter) {
                                return false;
                            }
                            index++;
                            // A delimiter must be followed by another pair. Otherwise the text
                            // ends on a dangling delimiter and is rejected.
                            if (index == length) {
                                return false;
                            }
                        }
                        else {
                            return true;
                        }
                    }
                    else {
                        return false;
                    }
                }
                else {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Decides whether a value is written as separated hex bytes rather than as a plain number.
        /// Trimmed text shorter than 2 characters never qualifies. '/' and '\\' are tried at any
        /// length, but '-' and space only once the text is at least 5 characters long, as in "0a
        /// ff".
        /// </summary>
        public static bool HasSeparator(string text) {
            if (string.IsNullOrEmpty(text)) {
                return false;
            }
            string trimmed = text.Trim();
            if (string.IsNullOrEmpty(trimmed)) {
                return false;
            }
            if (trimmed.Length < 2) {
                return false;
            }
            bool delimited = IsDelimitedHex(trimmed, '/');
            if (!delimited) {
                delimited = IsDelimitedHex(trimmed, '\\');
            }
            if (trimmed.Length >= 5) {
                if (!delimited) {
                    delimited = IsDelimitedHex(trimmed, '-');
                }
                if (!delimited) {
                    delimited = IsDelimitedHex(trimmed, ' ');
                }
            }
            return delimited;
        }
        public static byte ParseByte(string text) {
            bool ok = true;
            return ParseByteChecked(text, out ok);
        }
        /// <summary>
        /// Plain numbers go through the strict parser, so a stray letter sets ok to false.
        /// Separated hex must give exactly one byte for ok to stay true.
        /// </summary>
        public static byte ParseByteChecked(string text, out bool ok) {
            byte value = 0;
            ok = true;
            if (!HasSeparator(text)) {
                int number = 0;
                int consumed = 0;
                ok = TryParseNumberStrict(text, ref number, ref consumed);
                value = (byte)number;
            }
            else {
                // HexToBytes ignores the delimiters and keeps only the hex digit pairs.
                byte[] bytes = HexToBytes(text);
                if (bytes.Length != 1) {
                    ok = false;
                }
                value = bytes[0];
            }
            return value;
        }
        public static ushort ParseUInt16(string text) {
            bool ok = true;
            return ParseUInt16Checked(text, out ok);
        }
        /// <summary>
        /// Follows the same pattern as ParseByteChecked but needs exactly two bytes, which
        /// App.Logging.ByteConverter.ToUInt16 turns into the value.
        /// </summary>
        public static ushort ParseUInt16Checked(string text, out bool ok) {
            ok = true;
            ushort value = 0;
            if (!HasSeparator(text)) {
                int number = 0;
                int consumed = 0;
                ok = TryParseNumberStrict(text, ref number, ref consumed);
                value = (ushort)number;
            }
            else {
                byte[] bytes = HexToBytes(text);
                if (bytes.Length != 2) {
                    ok = false;
                }
                value = global::App.Logging.ByteConverter.ToUInt16(bytes);
            }
            return value;
        }
        public static uint ParseUInt32(string text) {
            bool ok = true;
            return ParseUInt32Checked(text, out ok);
        }
        /// <summary>
        /// Follows the same pattern but needs exactly four bytes for the separated hex form.
        /// </summary>
        public static uint ParseUInt32Checked(string text, out bool ok) {
            uint value = 0;
            ok = true;
            if (!HasSeparator(text)) {
                int number = 0;
                int consumed = 0;
                ok = TryParseNumberStrict(text, ref number, ref consumed);
                value = (uint)number;
            }
            else {
                byte[] bytes = HexToBytes(text);
                if (bytes.Length != 4) {
                    ok = false;
                }
                value = global::App.Logging.ByteConverter.ToUInt32(bytes);
            }
            return value;
        }
        public static int ParseIntOneByte(string text) {
            bool ok = true;
            return ParseIntOneByteChecked(text, out ok);
        }
        /// <summary>
        /// Returns the parsed number without narrowing it, so a caller can check its range before
        /// storing it in a byte.
        /// </summary>
        public static int ParseIntOneByteChecked(string text, out bool ok) {
            int value = 0;
            ok = true;
            if (!HasSeparator(text)) {
                int number = 0;
                int consumed = 0;
                ok = TryParseNumberStrict(text, ref number, ref consumed);
                value = number;
            }
            else {
                byte[] bytes = HexToBytes(text);
                if (bytes.Length != 1) {
                    ok = false;
                }
                value = global::App.Logging.ByteConverter.ToByteValue(bytes);
            }
            return value;
        }
        public static short ParseInt16(string text) {
            bool ok = true;
            return ParseInt16Checked(text, out ok);
        }
        /// <summary>
        /// Follows the same pattern but needs exactly two bytes, read as a signed 16-bit value.
        /// </summary>
        public static short ParseInt16Checked(string text, out bool ok) {
            short value = 0;
            ok = true;
            if (!HasSeparator(text)) {
                int number = 0;
                int consumed = 0;
                ok = TryParseNumberStrict(text, ref number, ref consumed);
                value = (short)number;
            }
            else {
                byte[] bytes = HexToBytes(text);
                if (bytes.Length != 2) {
                    ok = false;
                }
                value = global::App.Logging.ByteConverter.ToInt16(bytes);
            }
            return value;
        }
        public static int ParseInt32(string text) {
            bool ok = true;
            return ParseInt32Checked(text, out ok);
        }
        /// <summary>
        /// Follows the same pattern but needs exactly four bytes, read as a signed 32-bit value.
        /// </summary>
        public static int ParseInt32Checked(string text, out bool ok) {
            int value = 0;
            ok = true;
            if (!HasSeparator(text)) {
                int number = 0;
                int consumed = 0;
                ok = TryParseNumberStrict(text, ref number, ref consumed);
                value = number;
            }
            else {
                byte[] bytes = HexToBytes(text);
                if (bytes.Length != 4) {
                    ok = false;
                }
                value = global::App.Logging.ByteConverter.ToInt32(bytes);
            }
            return value;
        }
        /// <summary>
        /// Gives the fixed byte width of each kind: 1, 2 or 4. NONE, UINT64 and STRING, and any
        /// other value, give 0.
        /// </summary>
        public static int GetTypeSize(int length, DataKind kind) {
            int size;
            switch (kind) {
                case DataKind.UINT8:
                case DataKind.BYTE:
                case DataKind.BOOLEAN:
                case DataKind.INT8:
                    size = 1;
                    break;
                case DataKind.UINT16:
                case DataKind.INT16:
                case DataKind.WORD:
                    size = 2;
                    break;
                case DataKind.UINT32:
                case DataKind.INT32:
                    size = 4;
                    break;
                default:
                    size = 0;
                    break;
            }
            return size;
        }
        /// <summary>
        /// Formats the value with the StringTable format string according to kind. Kinds with no
        /// case here, such as UINT64 and STRING, fall back to the byte formatting of
        /// BytesToHexString.
        /// </summary>
        public static string FormatTypedValue(byte[] data, DataKind kind) {
            string format = StringTable.pC();
            string result = string.Empty;
            try {
                switch (kind) {
                    case DataKind.BOOLEAN:
                        result = string.Format(format, data[0] > 0);
                        break;
                    case DataKind.UINT8:
                    case DataKind.BYTE:
                        result = string.Format(format, data[0]);
                        break;
                    case DataKind.INT8:
                        result = string.Format(format, (sbyte)data[0]);
                        break;
                    case DataKind.UINT16:
                    case DataKind.WORD:
                        result = string.Format(format, global::App.Logging.ByteConverter.ToUInt16(data));
                        break;
                    case DataKind.INT16:
                        result = string.Format(format, global::App.Logging.ByteConverter.ToInt16(data));
                        break;
                    case DataKind.UINT32:
                        result = string.Format(format, global::App.Logging.ByteConverter.ToUInt32(data));
                        break;
                    case DataKind.INT32:
                        result = string.Format(format, global::App.Logging.ByteConverter.ToInt32(data));
                        break;
                    default:
                        result = BytesToHexString(data);
                        break;
                }
            }
            catch (Exception) {
                // Any failure while reading or formatting, such as data too short for the kind,
                // falls back to formatting the raw bytes instead of throwing.
                result = BytesToHexString(data);
            }
            return result;
        }
        /// <summary>
        /// Builds the byte form of text for the given kind and reports through ok whether the text
        /// fit that kind. The array sized by GetTypeSize is used directly only for the 1-byte
        /// kinds. The other kinds replace it with the converter's output, or with UTF-8 bytes for
        /// kinds without a fixed width.
        /// </summary>
        public static byte[] ParseTypedValue(string text, DataKind kind, out bool ok) {
            byte[] result = new byte[GetTypeSize(text.Length, kind)];
            ok = true;
            switch (kind) {
                case DataKind.BOOLEAN:
                    // A word that is not recognized stores 0 and still leaves ok true.
                    result[0] = Convert.ToByte(ParseBoolean(text));
                    break;
                case DataKind.UINT8:
                case DataKind.BYTE:
                case DataKind.INT8:
                    int number = ParseIntOneByteChecked(text, out ok);
                    // This range accepts both signed and unsigned 1-byte values, so "-1" and "255"
                    // both pass. ok is cleared only outside that range, after the parser has set
                    // it.
                    if (number < -128 || number > 255) {
                        ok = false;
                    }
                    // The unchecked cast keeps the two's-complement low byte, so -1 is stored as
                    // 0xFF.
                    result[0] = unchecked((byte)number);
                    break;
                case DataKind.UINT16:
                case DataKind.WORD:
                    result = global::App.Logging.ByteConverter.UInt16ToBytes(ParseUInt16Checked(text, out ok));
                    break;
                case DataKind.INT16:
                    result = global::App.Logging.ByteConverter.Int16ToBytes(ParseInt16Checked(text, out ok));
                    break;
                case DataKind.UINT32:
                    result = global::App.Logging.ByteConverter.ToFourBytes(ParseUInt32Checked(text, out ok));
                    break;
                case DataKind.INT32:
                    result = global::App.Logging.ByteConverter.ToFourBytes(ParseInt32Checked(text, out ok));
                    break;
                default:
                    // Kinds without a fixed width, including UINT64 and STRING, store the text as
                    // UTF-8 bytes.
                    result = ToUtf8Bytes(text);
                    break;
            }
            return result;
        }
        /// <summary>
        /// The numeric values are explicit, so code that stores or compares them as integers keeps
        /// working even if members are reordered.
        /// </summary>
        public enum DataKind : int {
            NONE = 0,
            UINT8 = 1,
            BYTE = 2,
            UINT16 = 3,
            UINT32 = 4,
            UINT64 = 5,
            BOOLEAN = 6,
            INT8 = 7,
            INT16 = 8,
            INT32 = 9,
            WORD = 10,
            STRING = 11,
        }
    }
}
