/*
 * Turns a byte list into text by matching a DataEncoding value to one TypeConverter routine for
 * each encoding family.
 */
using System;
using System.Collections.Generic;

namespace Norvinia.Conversions
{
    public static class DataEncodingPresentation
    {
        /// <summary>
        /// Konwertuje listę byte`ów na String używając włąściwości przekazanego Converter`a
        /// </summary>
        /// <param name="converter">Converter</param>
        /// <param name="data">Lista bajtów do przekształcenia</param>
        /// <returns>Zwraca ciąg znaków reprezentujacych przekazaną listę bajtów</returns>
        public static string ByteListToString(DataEncoding converter, List<byte> data)
        {
            // Any DataEncoding value not matched below returns this resource string and never
            // touches data, so a null list throws only for a matched encoding.
            var strResult = Strings.ConvertingBytesToString;
            if (converter == DataEncoding.BinASCHEX)
            {
                // The whole list is converted, because its own Count is passed as the length.
                strResult = TypeConverter.ListToHexStringEx(data, data.Count, Strings.ConvertingBytesToString, true);
            }
            else if (converter == DataEncoding.Raw || converter == DataEncoding.TextASC)
            {
                // Raw and TextASC share the same ASCII conversion.
                strResult = TypeConverter.BytesToStringASC(data.ToArray());
            }
            else if (converter == DataEncoding.TextUTF8)
            {
                strResult = TypeConverter.BytesToStringUTF8(data.ToArray());
            }
            else if (converter == DataEncoding.HybridTextSingleQuote)
            {
                // The two hybrid variants differ only in the quote character passed: single quote
                // here, double quote below.
                strResult = TypeConverter.ByteArrayToHybridString(data.ToArray(), '\'');
            }
            else if (converter == DataEncoding.HybridTextDoubleQuote)
            {
                strResult = TypeConverter.ByteArrayToHybridString(data.ToArray(), '"');
            }
            return strResult;
        }
    }
}
