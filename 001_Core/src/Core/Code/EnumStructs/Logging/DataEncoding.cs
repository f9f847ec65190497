/*
 * Encoding choices; BinASCHEX is member zero and so the default value.
 */
using System.Timers;

namespace App.Logging
{
    public enum DataEncoding
    {
        BinASCHEX,
        Raw,
        TextASC,
        TextUTF8,
        HybridTextSingleQuote,
        HybridTextDoubleQuote
    }
}
