using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace App.Logging
{
	public static class HexCodec
	{
		/// <summary>
		/// Parses the number of bytes in a string. Whitespace ignored.
		/// </summary>
		/// <param name="str">Input string.</param>
		/// <returns>Number of bytes.</returns>
		public static int CountHexBytes(string str)
		{
			int chars = 0;

			for (int i = 0; i < str.Length; ++i)
			{
				if (IsHexDigit(str[i]))
				{
					++chars;
				}
			}

			// Ignore the odd char
			if (chars % 2 != 0)
			{
				--chars;
			}

			return chars / 2;
		}

		/// <summary>
		/// Parses a string to a byte array of hex binary data. Hex characters are optionally separated by whitespace
		/// </summary>
		/// <param name="str">Input string.</param>
		/// <returns>Array of bytes.</returns>
		public static byte[] ParseHex(string str)
		{
			string s = Support.StringTable.a();
			for (int i = 0; i < str.Length; ++i)
			{
				char ch = str[i];
				if (IsHexDigit(ch))
				{
					s += ch;
				}
			}

			// Ignore the odd char
			if (s.Length % 2 != 0)
			{
				s = s.Substring(0, s.Length - 1);
			}

			byte[] b = new byte[s.Length / 2];

			int count = 0;
			for (int i = 0; i < b.Length; ++i)
			{
				string digits = new string(new char[] { s[count], s[count + 1] });
				b[i] = (byte)ParseHexPair(digits);
				count += 2;
			}
			return b;
		}

		/// <summary>
		/// Parses a string to a byte array of hex binary data. Returns a List object (which is easier to edit)
		/// </summary>
		/// <param name="str">Input string.</param>
		/// <returns>Array of bytes.</returns>
		public static List<byte> ParseHexList(string str)
		{
			return new List<byte>(ParseHex(str));
		}

		/// <summary>
		/// Parses a string to a byte array, using UTF-8 character encoding.
		/// </summary>
		/// <param name="str">Input string.</param>
		/// <returns>Array of bytes.</returns>
		public static byte[] GetUtf8Bytes(string str)
		{
			return GetBytesWithEncoding(str, System.Text.Encoding.UTF8);
		}

		/// <summary>
		/// Parses a string to a byte array.
		/// </summary>
		/// <param name="str">Input string.</param>
		/// <param name="enc">Encoding to use</param>
		/// <returns>Array of bytes.</returns>
		public static byte[] GetBytesWithEncoding(string str, System.Text.Encoding enc)
		{
			return enc.GetBytes(str);
		}

		/// <summary>
		/// Converts a UTF-8 string to ASCII byte values.
		/// </summary>
		/// <param name="str">Input string.</param>
		/// <returns>String representing converted value.</returns>
		public static string ToHexStringUtf8(string str)
		{
			return ToHexString(GetBytesWithEncoding(str, System.Text.Encoding.UTF8));
		}

		/// <summary>
		/// Converts a ASCII string to ASCII byte values.
		/// </summary>
		/// <param name="str">Input string.</param>
		/// <returns>String representing converted value.</returns>
		public static string ToHexStringAscii(string str)
		{
			return ToHexString(GetBytesWithEncoding(str, System.Text.Encoding.ASCII));
		}

		/// <summary>
		/// Converts an array of bytes to a hexidecimal representation, each byte preceded by a separator
		/// </summary>
		/// <param name="values">Byte array.</param>
		/// <returns>String representing converted value.</returns>
		public static string ToDelimitedHexUpper(byte[] values)
		{
			return ToHexJoinedWithOptions(values, values.Length, Support.StringTable.cV(), true);
		}

		/// <summary>
		/// Converts an array of bytes to a hexidecimal representation, each byte preceded by a separator
		/// </summary>
		/// <param name="values">Byte array.</param>
		/// <returns>String representing converted value.</returns>
		public static string ToDelimitedHexLower(byte[] values)
		{
			return ToHexJoinedWithOptions(values, values.Length, Support.StringTable.cv(), true);
		}

		/// <summary>
		/// Converts an array of bytes to a hexidecimal representation, grouped into bytes with no spaces between bytes
		/// </summary>
		/// <param name="values">Byte array.</param>
		/// <returns>String representing converted value.</returns>
		public static string ToHexString(byte[] values)
		{
			return ToHexPrefix(values, values.Length);
		}

		public static string FormatHexWithDelimiter(byte[] values, char ch)
		{
			return FormatHexWithDelimiterAndQuote(values, ch, ' ');
		}

		public static string FormatHexWithDelimiterAndQuote(byte[] values, char ch, char startsep)
		{
			string s = Support.StringTable.a();
			int i;
			bool inToken = false;
			bool special = false;

			for (i = 0; i < values.Length; i++)
			{
				char rawA = '\0';

				rawA = (char)values[i];

				special = char.IsControl(rawA);

				if ((rawA == ch) || (rawA == '"'))
				{
					special = true;
				}

				if (values[i] < 32)
				{
					special = true;
				}

				if (!inToken && !special)
				{
					if (s.Length > 0)
					{
						s += Support.StringTable.U();
					}

					s += ch;
					inToken = true;
				}
				else if (inToken)
				{
					if (special)
					{
						s += ch;
						inToken = false;
					}
				}

				if (special)
				{
					if (s.Length != 0 || startsep != ' ')
					{
						s += startsep;
					}

					s += values[i].ToString(Support.StringTable.cW());
				}
				else
				{
					s += rawA;
				}
			}

			if (inToken)
			{
				s += ch;
			}

			return s;
		}

		private static int ParseDelimitedHexInto(string str, char ch, ref List<byte> parsed)
		{
			int i = 0;
			bool inStr = false;
			int count = 0;
			int len = str.Length;

			if (string.IsNullOrEmpty(str))
			{
				return 0;
			}

			while (i < len)
			{
				char c = str[i];
				byte c2 = (byte)c;

				if (!inStr && (c == ch))
				{
					inStr = true;
				}
				else if (inStr && (c == ch))
				{
					inStr = false;
				}
				else if (!inStr)
				{
					if (c != ' ')
					{
						int readamt;
						byte val = ParseHexByteAt(str.Substring(i), out readamt);
						parsed.Add(val);
						count++;
						i += (readamt - 1);
					}
				}
				else if (inStr)
				{
					parsed.Add(c2);
					count++;
				}
				i++;
			}
			return count;
		}

		/// <summary>
		/// Converts a string of hex values into an array of bytes. Tokenizes by tokens for arrays.
		/// </summary>
		/// <param name="values">String of hex values to convert.</param>
		/// <returns>Array of bytes.</returns>
		public static byte[] ParseDelimitedHex(string values, char ch)
		{
			List<byte> parsed = new List<byte>();
			ParseDelimitedHexInto(values, ch, ref parsed);
			return parsed.ToArray();
		}

		public static string ToHexPrefix(byte[] bytes, int offset)
		{
			if (offset == 0)
			{
				return string.Empty;
			}

			StringBuilder sb = new StringBuilder((offset * 3) + 16);
			int currestatus = 0;

			foreach (byte b in bytes)
			{
				if (currestatus++ < offset)
				{
					sb.Append(b.ToString(Support.StringTable.cW()));
				}
			}

			string ret = sb.ToString();
			sb.Length = 0;

			return ret;
		}

		public static string ToHexJoined(byte[] bytes, int offset, string spacer)
		{
			return ToHexJoinedWithOptions(bytes, offset, spacer, false);
		}

		public static string ToHexJoinedWithOptions(byte[] bytes, int offset, string spacer, bool prefix)
		{
			if (offset == 0 || bytes == null)
			{
				return string.Empty;
			}

			StringBuilder sb = new StringBuilder((offset * 3) + 64);

			for (int i = 0; (i < offset) && (i < bytes.Length); ++i)
			{
				if (prefix)
				{
					sb.Append(spacer);
				}
				sb.Append(bytes[i].ToString(Support.StringTable.cW()));

				if ((!prefix) && (i < offset - 1) && (i < bytes.Length - 1))
				{
					sb.Append(spacer);
				}
			}

			string ret = sb.ToString();
			sb.Length = 0;

			return ret;
		}

		public static string ToHexJoinedFromList(List<byte> bytes, int offset, string spacer, bool prefix)
		{
			return ToHexJoinedFromListCore(bytes, offset, spacer, prefix);
		}

		public static string ToHexJoinedFromListSimple(List<byte> bytes, int offset, string spacer)
		{
			return ToHexJoinedFromListCore(bytes, offset, spacer, false);
		}

		public static string ToHexJoinedFromListCore(List<byte> bytes, int offset, string spacer, bool prefix)
		{
			if (offset == 0 || bytes == null)
			{
				return string.Empty;
			}

			StringBuilder sb = new StringBuilder((offset * (2 + spacer.Length)) + 64);

			for (int i = 0; (i < offset) && (i < bytes.Count); ++i)
			{
				if (prefix)
				{
					sb.Append(spacer);
				}
				sb.Append(bytes[i].ToString(Support.StringTable.cW()));

				if ((!prefix) && (i < offset - 1) && (i < bytes.Count - 1))
				{
					sb.Append(spacer);
				}
			}

			string ret = sb.ToString();
			sb.Length = 0;

			return ret;
		}

		/// <summary>
		/// Converts bytes to a string
		/// </summary>
		/// <param name="bytes">Hex values to convert.</param>
		/// <returns>String representation.</returns>
		public static string DecodeUtf8Text(byte[] bytes)
		{
			return DecodeUtf8UntilNull(bytes);
		}

		/// <summary>
		/// Converts bytes to a string
		/// </summary>
		/// <param name="bytes">Hex values to convert.</param>
		/// <returns>String representation.</returns>
		public static string DecodeUtf8UntilNull(byte[] bytes)
		{
			int count = 0;
			bool found = false;
			foreach (byte b in bytes)
			{
				if (b == 0)
				{
					found = true;
				}
				else if (!found)
				{
					++count;
				}
			}
			if (count != bytes.Length)
			{
				return System.Text.Encoding.UTF8.GetString(bytes, 0, count);
			}
			return System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
		}

		public static string DecodeUtf8FromOffset(byte[] bytes, int offset)
		{
			return System.Text.Encoding.UTF8.GetString(bytes, offset, bytes.Length - offset);
		}
		public static string DecodeUtf8Range(byte[] bytes, int offset, int length)
		{
			return System.Text.Encoding.UTF8.GetString(bytes, offset, length);
		}

		/// <summary>
		/// Converts bytes to a string
		/// </summary>
		/// <param name="bytes">Hex values to convert.</param>
		/// <returns>String representation.</returns>
		public static string DecodeAsciiText(byte[] bytes)
		{
			return System.Text.Encoding.ASCII.GetString(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Converts bytes to a string
		/// </summary>
		/// <param name="bytes">Hex values to convert.</param>
		/// <returns>String representation.</returns>
		public static string DecodeAsciiFromOffset(byte[] bytes, int offset)
		{
			return System.Text.Encoding.ASCII.GetString(bytes, offset, bytes.Length - offset);
		}

		/// <summary>
		/// Converts bytes to a string
		/// </summary>
		/// <param name="bytes">Hex values to convert.</param>
		/// <returns>String representation.</returns>
		public static string DecodeAsciiRange(byte[] bytes, int offset, int length)
		{
			return System.Text.Encoding.ASCII.GetString(bytes, offset, length);
		}

		/// <summary>
		/// Determines whether the string contains only identifiable hex
		/// </summary>
		/// <param name="s">Input</param>
		/// <returns>true, is hex, false not</returns>
		public static bool IsHexString(string s)
		{
			bool ret = true;
			foreach (char c in s)
			{
				if (IsHexDigit(c) == false)
				{
					ret = false;
					break;
				}
			}
			return ret;
		}

		/// <summary>
		/// Determine is a character is a hex character
		/// </summary>
		/// <param name="ch"></param>
		/// <returns></returns>
		public static bool IsHexDigit(char ch)
		{
			// upper-case it.
			int charOffsetFromA;

			int rstart = Convert.ToInt32('A');
			int numStart = Convert.ToInt32('0');

			ch = char.ToUpper(ch);
			charOffsetFromA = Convert.ToInt32(ch);

			if (charOffsetFromA >= rstart && charOffsetFromA < rstart + 6)
			{
				return true;
			}

			if (charOffsetFromA >= numStart && charOffsetFromA < numStart + 10)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Convert the hex character to an integer.
		/// </summary>
		/// <param name="s">2 digit hex string.</param>
		/// <returns>Integer representation of the hex value.</returns>
		private static byte ParseHexPair(string s)
		{
			if (s.Length > 2 || s.Length <= 0)
			{
				throw new System.ArgumentException(Support.StringTable.cw());
			}

			return byte.Parse(s, System.Globalization.NumberStyles.HexNumber);
		}

		/// <summary>
		/// Convert up to two hex characters into a byte. Leading slashes, backslashes and spaces are skipped.
		/// Function will parse string to first non-hex value, and return the position in the out parameter
		/// </summary>
		/// <param name="s">2 digit hex string.</param>
		/// <param name="pos">out param specified last position in the string</param>
		/// <returns>Integer representation of the hex value.</returns>
		public static byte ParseHexByteAt(string s, out int pos)
		{
			// Set pos to none
			pos = 0;

			int start = 0;
			int tmppost = 0;
			int numchars = 0;

			var hexStr = Support.StringTable.a();

			while (pos < s.Length && (s[pos] == '/' || s[pos] == ' ' || s[pos] == '\\'))
			{
				// Skip any slashes and spaces
				pos++;
				start++;
			}

			// Start parsing the string to either a whitespace or forward slash. Break if we reach 3rd number
			pos = 0;
			tmppost = start;
			for (; tmppost < s.Length && (tmppost - start < 2 && (s[tmppost] != '/' && (s[tmppost] != ' ' && s[tmppost] != '\\'))); tmppost++)
			{
				if (s[tmppost] != ' ' && s[tmppost] != '/' && s[tmppost] != '\\')
				{
					numchars++;
				}
			}

			hexStr = s.Substring(start, numchars);

			// Be sure that we have no more than 2 hex characters here.
			if (hexStr.Length > 2 || hexStr.Length <= 0)
			{
				throw new System.ArgumentException(Support.StringTable.cw());
			}

			byte ret = byte.Parse(hexStr, System.Globalization.NumberStyles.HexNumber);
			pos = start + numchars; // Move to end of hex number

			return ret;
		}

		/// <summary>
		/// Parse a single string to bool object
		/// </summary>
		/// <param name="s">String to parse</param>
		/// <returns>bool</returns>
		public static bool ParseBooleanWord(string s)
		{
			bool value;
			if (TryParseBooleanWord(s, out value))
			{
				return value;
			}
			return false;
		}

		/// <summary>
		/// Try and parse a string to bool
		/// </summary>
		/// <param name="s">String to parse</param>
		/// <param name="o">Output bool</param>
		/// <returns>true, is a bool, false, not a bool</returns>
		public static bool TryParseBooleanWord(string s, out bool o)
		{
			var ret = false;
			var strToParse = (Support.StringTable.ce() + s.Trim().ToLower()) + Support.StringTable.ce();

			o = false;

			// Check truth values
			if (Support.StringTable.cX().IndexOf(strToParse) >= 0)
			{
				o = true;
				ret = true;
			}
			// Check false values
			else if (Support.StringTable.cx().IndexOf(strToParse) >= 0)
			{
				o = false;
				ret = true;
			}
			return ret;
		}

		/// <summary>
		/// Convert a string of decimal/hex/bin characters into an integer. 
		/// </summary>
		/// <param name="s">dec/hex/bin string.</param>
		/// <param name="o">Parsed integer value.</param>
		/// <returns>true if the string was a valid integer.</returns>
		public static bool TryParseIntegerToken(string s, out int o)
		{
			int junk = 0;
			o = 0;

			if (s == null)
			{
				return false;
			}

			s = s.Trim();
			if (s.Length == 0)
			{
				return false;
			}

			return TryParseNumber(s, ref o, ref junk);
		}

		public static int ParseInteger(string str)
		{
			int value = 0;
			int readcount = 0;
			TryParseNumber(str, ref value, ref readcount);
			return value;
		}

		public static bool TryParseIntegerRef(string s, ref int o)
		{
			int junk = 0;
			return TryParseNumber(s, ref o, ref junk);
		}

		public static bool TryParseNumber(string s, ref int o, ref int readcount)
		{
			return ParseNumberCore(s, ref o, ref readcount, false);
		}

		public static bool TryParseNumberStrict(string s, ref int o, ref int readcount)
		{
			return ParseNumberCore(s, ref o, ref readcount, true);
		}

		public static bool ParseNumberCore(string s, ref int o, ref int readcount, bool strict)
		{
			bool result = true;
			int value = 0;
			int len = s.Length;
			int i = 0;
			int sign = 1;
			int numbase = 10;
			int digit = 0;
			bool valid = true;

			readcount = 0;

			// Skip past leading spaces
			while (i < len)
			{
				if (s[i] == ' ')
				{
					++i;
				}
				else
				{
					break;
				}
			}

			// Record the sign.
			while (i < len)
			{
				if (s[i] == '-')
				{
					++i;
					sign *= -1;
				}
				else
				{
					break;
				}
			}

			// Strip any leading zeros
			while (i < len && s[i] == '0')
			{
				++i;
			}

			// Check if it is a special value
			if (i < len && s[i] == 'x')
			{
				numbase = 16;
				++i;
			}
			else if (i < len && s[i] == 'b')
			{
				numbase = 2;
				++i;
			}

			// Convert the digits
			while (i < len && valid)
			{
				digit = 0;

				char ch = s[i];
				if (ch >= '0' && ch <= '9')
				{
					digit = ch - '0';
				}
				else if (ch >= 'a' && ch <= 'f')
				{
					digit = (ch - 'a') + 10;
				}
				else if (ch >= 'A' && ch <= 'F')
				{
					digit = (ch - 'A') + 10;
				}
				else if (ch == ' ')
				{
					// Stop at whitespace
					valid = false;
				}
				else
				{
					// Invalid string character
					valid = false;
					result = false;
				}

				if (valid && digit < numbase)
				{
					value *= numbase;
				}

				if (digit >= numbase)
				{
					// The digit is too high for the current base
					valid = false;
					if (strict)
					{
						result = false;
					}
				}
				else
				{
					value += digit;
				}

				if (valid)
				{
					++i;
				}
			}

			o = value * sign;
			readcount = i;

			return result;
		}

		/// <summary>
		/// Detect if a string contains a specific seperator character, such as space for pairs of hex chars
		/// </summary>
		/// <param name="s"></param>
		/// <param name="ch"></param>
		/// <returns></returns>
		public static bool IsDelimitedHexString(string s, char ch)
		{
			int len = s.Length;
			bool valid = true;
			int pos = 0;

			// strip indentation
			while (pos < len && s[pos] == ' ')
			{
				++pos;
			}

			if (ch != ' ' && pos < len)
			{
				if (s[pos] != ch)
				{
					// Needs to be a space
					return false;
				}
				++pos;
			}

			while (valid && pos < len)
			{
				if (pos <= len - 2)
				{
					if (IsHexDigit(s[pos]) && IsHexDigit(s[pos + 1]))
					{
						pos += 2;

						if (pos < len)
						{
							if (s[pos] != ch)
							{
								return false;
							}
							else
							{
								++pos;

								// did we end on a space? we don't want that
								if (pos == len)
								{
									return false;
								}
							}
						}
						else
						{
							// Just finished last 2 hex values
							return true;
						}
					}
					else
					{
						return false;
					}
				}
				else
				{
					// No more hex chars left
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Tries to determine if string was parsed using spaces or not (like 34 08 32 ...). Or if using 
		/// something like /34/ ...
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public static bool LooksLikeByteString(string s)
		{
			if (string.IsNullOrEmpty(s))
			{
				return false;
			}

			string n = s.Trim();

			if (string.IsNullOrEmpty(n))
			{
				return false;
			}

			if (n.Length < 2)
			{
				return false;
			}

			bool ret = IsDelimitedHexString(n, '/');

			if (!ret)
			{
				ret = IsDelimitedHexString(n, '\\');
			}

			if (n.Length >= 5)
			{
				if (!ret)
				{
					ret = IsDelimitedHexString(n, '-');
				}
				if (!ret)
				{
					ret = IsDelimitedHexString(n, ' ');
				}
			}

			return ret;
		}

		/// <summary>
		/// Parse the string as a 1-byte hex value
		/// </summary>
		/// <param name="s">String to parse</param>
		/// <returns>Value of hex</returns>
		public static byte ParseByteValue(string s)
		{
			bool junk;
			return ParseByteValueChecked(s, out junk);
		}

		/// <summary>
		/// Parse the string as a 1-byte hex value
		/// </summary>
		/// <param name="s">String to parse</param>
		/// <returns>Value of hex</returns>
		public static byte ParseByteValueChecked(string s, out bool error)
		{
			byte ret = 0;
			error = true;

			if (!LooksLikeByteString(s))
			{
				int pos = 0;
				int junk = 0;
				error = TryParseNumberStrict(s, ref pos, ref junk);
				ret = (byte)pos;
			}
			else
			{
				byte[] Y = ParseHex(s);

				// Error?
				if (Y.Length != 1)
				{
					error = false;
				}

				ret = Y[0];
			}

			return ret;
		}

		/// <summary>
		/// Parse the string as a 2-byte hex value
		/// </summary>
		/// <param name="s">String to parse</param>
		/// <returns>Value of hex</returns>
		public static UInt16 ParseUInt16Value(string s)
		{
			bool junk;
			return ParseUInt16Checked(s, out junk);
		}

		/// <summary>
		/// Parse the string as a 2-byte hex value
		/// </summary>
		/// <param name="s">String to parse</param>
		/// <returns>Value of hex</returns>
		public static UInt16 ParseUInt16Checked(string s, out bool error)
		{
			error = true;
			UInt16 ret = 0;

			if (!LooksLikeByteString(s))
			{
				int pos = 0;
				int junk = 0;
				error = TryParseNumberStrict(s, ref pos, ref junk);
				ret = (UInt16)pos;
			}
			else
			{
				byte[] Y = ParseHex(s);

				// Error?
				if (Y.Length != 2)
				{
					error = false;
				}

				ret = ByteConverter.ToUInt16(Y);
			}

			return ret;
		}

		/// <summary>
		/// Parse the string as a 4-byte hex value
		/// </summary>
		/// <param name="s">String to parse</param>
		/// <returns>Value of hex</returns>
		public static UInt32 ParseUInt32Value(string s)
		{
			bool junk;
			return ParseUInt32Checked(s, out junk);
		}

		/// <summary>
		/// Parse the string as a 4-byte hex value
		/// </summary>
		/// <param name="s">String to parse</param>
		/// <returns>Value of hex</returns>
		public static UInt32 ParseUInt32Checked(string s, out bool error)
		{
			UInt32 ret = 0;
			error = true;

			if (!LooksLikeByteString(s))
			{
				int pos = 0;
				int junk = 0;
				error = TryParseNumberStrict(s, ref pos, ref junk);
				ret = (UInt32)pos;
			}
			else
			{
				byte[] Y = ParseHex(s);

				// Error?
				if (Y.Length != 4)
				{
					error = false;
				}

				ret = ByteConverter.ToUInt32(Y);
			}

			return ret;
		}

		/// <summary>
		/// Parse the string as a 1-byte hex value
		/// </summary>
		/// <param name="s">String to parse</param>
		/// <returns>Value of hex</returns>
		public static Int32 ParseIntValue(string s)
		{
			bool junk;
			return ParseIntChecked(s, out junk);
		}

		/// <summary>
		/// Parse the string as a 1-byte hex value
		/// </summary>
		/// <param name="s">String to parse</param>
		/// <returns>Value of hex</returns>
		public static Int32 ParseIntChecked(string s, out bool error)
		{
			Int32 ret = 0;
			error = true;

			if (!LooksLikeByteString(s))
			{
				int pos = 0;
				int junk = 0;
				error = TryParseNumberStrict(s, ref pos, ref junk);
				ret = (Int32)pos;
			}
			else
			{
				byte[] Y = ParseHex(s);

				// Error?
				if (Y.Length != 1)
				{
					error = false;
				}

				ret = ByteConverter.ToByteValue(Y);
			}

			return ret;
		}

		/// <summary>
		/// Parse the string as a 2-byte hex value
		/// </summary>
		/// <param name="s">String to parse</param>
		/// <returns>Value of hex</returns>
		public static Int16 ParseInt16Value(string s)
		{
			bool junk;
			return ParseInt16Checked(s, out junk);
		}

		/// <summary>
		/// Parse the string as a 2-byte hex value
		/// </summary>
		/// <param name="s">String to parse</param>
		/// <returns>Value of hex</returns>
		public static Int16 ParseInt16Checked(string s, out bool error)
		{
			Int16 ret = 0;
			error = true;

			if (!LooksLikeByteString(s))
			{
				int pos = 0;
				int junk = 0;
				error = TryParseNumberStrict(s, ref pos, ref junk);
				ret = (Int16)pos;
			}
			else
			{
				byte[] Y = ParseHex(s);

				// Error?
				if (Y.Length != 2)
				{
					error = false;
				}
				
				ret = ByteConverter.ToInt16(Y);
			}

			return ret;
		}

		/// <summary>
		/// Parse the string as a 4-byte hex value
		/// </summary>
		/// <param name="s">String to parse</param>
		/// <returns>Value of hex</returns>
		public static int ParseInt32Value(string s)
		{
			bool junk;
			return ParseInt32Checked(s, out junk);
		}

		/// <summary>
		/// Parse the string as a 4-byte hex value
		/// </summary>
		/// <param name="s">String to parse</param>
		/// <returns>Value of hex</returns>
		public static int ParseInt32Checked(string s, out bool error)
		{
			int ret = 0;
			error = true;

			if (!LooksLikeByteString(s))
			{
				int pos = 0;
				int junk = 0;
				error = TryParseNumberStrict(s, ref pos, ref junk);
				ret = (Int32)pos;
			}
			else
			{
				byte[] Y = ParseHex(s);

				// Error?
				if (Y.Length != 4)
				{
					error = false;
				}

				ret = ByteConverter.ToInt32(Y);
			}

			return ret;
		}

		/// <summary>
		/// There are different datatypes available for unique datatype fields. UINT8 for example
		/// will just be a field of 1 byte size, while Int8 is its signed version.
		/// </summary>
		public enum DataType
		{
			NONE = 0,
			UINT8,
			BYTE,
			UINT16,
			UINT32,
			UINT64,
			BOOLEAN,
			Int8,
			Int16,
			Int32,
			WORD,
			STRING
		};

		/// <summary>
		/// Return the number of bytes a specific type corresponds to based on the input length
		/// </summary>
		/// <param name="len"></param>
		/// <param name="pt"></param>
		/// <returns></returns>
		public static int GetDataTypeSize(int len, DataType pt)
		{
			int ret;

			switch (pt)
			{
				case DataType.UINT8:
				case DataType.BYTE:
				case DataType.BOOLEAN:
                case DataType.Int8:
					ret = 1;
					break;
				case DataType.UINT16:
				case DataType.Int16:
				case DataType.WORD:
					ret = 2;
					break;
				case DataType.UINT32:
				case DataType.Int32:
					ret = 4;
					break;
                case DataType.NONE:
				default:
					ret = 0;
					break;
			}

			return ret;
		}

		public static string FormatTypedValue(byte[] value, DataType pt)
		{			
			string format = Support.StringTable.cY();
			string hexString = string.Empty;

			try
			{
				switch (pt)
				{
					case DataType.BOOLEAN:
						hexString = string.Format(format, (value[0] > 0));
						break;
					case DataType.UINT8:
					case DataType.BYTE:	
						hexString = string.Format(format, value[0]);
						break;
                    case DataType.Int8:
                        hexString = string.Format(format, (sbyte)value[0]);
                        break;
					case DataType.UINT16:
					case DataType.WORD:
						hexString = string.Format(format, ByteConverter.ToUInt16(value));
						break;
                    case DataType.Int16:
                        hexString = string.Format(format, ByteConverter.ToInt16(value));
						break;
					case DataType.UINT32:
						hexString = string.Format(format, ByteConverter.ToUInt32(value));
						break;
					case DataType.Int32:
						hexString = string.Format(format, ByteConverter.ToInt32(value));
						break;
					default:
						hexString = ToHexString(value);
						break;
				}
			}
			catch (System.Exception)
			{
				// Silence the error
                hexString = ToHexString(value);
			}

			return hexString;
		}

		public static byte[] EncodeTypedValue(string s, DataType pt, out bool success)
		{
			byte[] ret = new byte[GetDataTypeSize(s.Length, pt)];
			success = true;

			switch (pt)
			{
				case DataType.BOOLEAN:
					ret[0] = System.Convert.ToByte(ParseBooleanWord(s));
					break;
				case DataType.UINT8:
				case DataType.BYTE:
				case DataType.Int8:
					int tmp = ParseIntChecked(s, out success);
					success = success && tmp >= sbyte.MinValue && tmp <= byte.MaxValue;
					ret[0] = unchecked((byte)tmp);
					break;
				case DataType.UINT16:
				case DataType.WORD:
					ret = ByteConverter.UInt16ToBytes(ParseUInt16Checked(s, out success));
					break;
				case DataType.Int16:
					ret = ByteConverter.Int16ToBytes(ParseInt16Checked(s, out success));
					break;
				case DataType.UINT32:
					ret = ByteConverter.ToFourBytes(ParseUInt32Checked(s, out success));
					break;
				case DataType.Int32:
					ret = ByteConverter.ToFourBytes(ParseInt32Checked(s, out success));
					break;
				default:
					ret = GetUtf8Bytes(s);
					break;
			}

			return ret;
		}
	}
}
