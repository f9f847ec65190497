/*
 * Converts between byte arrays and Base32 text at five bits per character, looking characters up
 * in the table from StringTable.GetString323() in both directions. Encode and Decode use the same
 * bit-shifting loop: each pass moves as many bits as are left in both the current source unit and
 * the current output unit, then advances whichever unit is finished. Null gives null and empty
 * gives empty. Encode zero-fills the last partial character and appends no padding; Decode drops
 * trailing bits that do not make a whole byte.
 */
using System;
using System.Text;
using App.Text;

namespace Protocol
{
    /// <summary>
    /// Implementation of Base32.
    /// </summary>
    internal sealed class Base32
    {
        /// <summary>
        /// Number of bits per byte.
        /// </summary>
        private const int InByteSize = 8;

        /// <summary>
        /// Number of bits per Base32 character.
        /// </summary>
        private const int OutByteSize = 5;

        /// <summary>
        /// Base32 characters.
        /// </summary>
        private const string Base32Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        /// <summary>
        /// Converts a byte array into a base32 string
        /// </summary>
        /// <param name="data">The byte array to convert.</param>
        /// <returns>A base32 string.</returns>
        internal static string Encode(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            // String.Empty if data.Length == 0
            if (data.Length == 0)
            {
                return System.String.Empty;
            }

            // Capacity is floor(bits / 5) and is only a hint: one byte gives capacity 1, yet two
            // characters are appended.
            System.Text.StringBuilder builder = new System.Text.StringBuilder(data.Length * Base32.InByteSize / Base32.OutByteSize);

            int byteIndex = 0;
            int bitsFromByte = 0;
            int buffer = 0;
            int bitsInChar = 0;

            while (byteIndex < data.Length)
            {
                // Each pass finishes either the byte or the character, so at least one of
                // bitsFromByte and bitsInChar is zero when a pass starts. The already-used high
                // bits of the byte that the shift drags into buffer therefore either do not exist
                // or land above the current five-bit group, where &31 drops them.
                int bitCount = System.Math.Min(Base32.InByteSize - bitsFromByte, Base32.OutByteSize - bitsInChar);

                buffer <<= bitCount;
                buffer |= (byte)(data[byteIndex] >> (Base32.InByteSize - (bitsFromByte + bitCount)));

                bitsFromByte += bitCount;
                if (bitsFromByte >= Base32.InByteSize)
                {
                    ++byteIndex;
                    bitsFromByte = 0;
                }

                bitsInChar += bitCount;
                if (bitsInChar >= Base32.OutByteSize)
                {
                    buffer &= 31;
                    builder.Append(StringTable.GetString323()[buffer]);
                    bitsInChar = 0;
                }
            }

            // Leftover bits are shifted up to the top of a five-bit group, with zero low bits.
            // Example: one byte gives 5 bits for the first character and leaves 3, which are
            // shifted by 2 to form the second.
            if (bitsInChar > 0)
            {
                buffer <<= (Base32.OutByteSize - bitsInChar);
                buffer &= 31;
                builder.Append(StringTable.GetString323()[buffer]);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Converts a base32 string into a byte array.
        /// </summary>
        /// <param name="text">A base32 string.</param>
        /// <returns>A byte array result.</returns>
        internal static byte[] Decode(string text)
        {
            if (text == null)
            {
                return null;
            }

            if (text == System.String.Empty)
            {
                return new byte[0];
            }

            string upper = text.ToUpperInvariant();
            // Output length is floor(chars * 5 / 8). For example, 8 characters give 5 bytes, 7
            // give 4 with 3 bits ignored, and 1 gives 0, which throws.
            byte[] result = new byte[((upper.Length) * Base32.OutByteSize / Base32.InByteSize)];
            if (result.Length == 0)
            {
                throw new System.ArgumentException(StringTable.GetString324());
            }

            int charIndex = 0;
            int bitsFromChar = 0;
            int byteIndex = 0;
            int bitsInByte = 0;
            while (byteIndex < result.Length)
            {
                // Any character absent from the table throws; the message shows the character from
                // the original text, not the upper-cased one.
                int charValue = StringTable.GetString323().IndexOf(upper[charIndex]);

                if (charValue < 0)
                {
                    throw new System.ArgumentException(System.String.Format(StringTable.GetString325(), text[charIndex]));
                }

                int bitCount = System.Math.Min(Base32.OutByteSize - bitsFromChar, Base32.InByteSize - bitsInByte);

                // result[byteIndex] is a byte, so the compound shift truncates to 8 bits, and
                // extra high bits OR'd in from a partly used character are shifted out of the byte
                // the same way.
                result[byteIndex] <<= bitCount;
                result[byteIndex] |= (byte)(charValue >> (Base32.OutByteSize - (bitsFromChar + bitCount)));

                bitsInByte += bitCount;
                if (bitsInByte >= Base32.InByteSize)
                {
                    ++byteIndex;
                    bitsInByte = 0;
                }

                bitsFromChar += bitCount;
                if (bitsFromChar >= Base32.OutByteSize)
                {
                    ++charIndex;
                    bitsFromChar = 0;
                }
            }

            return result;
        }
    }
}
