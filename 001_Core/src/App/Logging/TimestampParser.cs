/*
 * Normalizes a trace-line timestamp with replacements from StringTable, then extends a format
 * string step by step according to the input's length. It parses the result exactly with the
 * invariant culture, falling back to the supplied current time on failure.
 */
using System;
using App.Text;

namespace App.Logging
{
    /// <summary>
    /// Parses the timestamps of trace lines
    /// </summary>
    public static class TimestampParser
    {

        /// <summary>
        /// Returns false, with acTraceModuleTime set to currentTime, when the normalized text does
        /// not match the built format.
        /// </summary>
        public static bool TryParseTimestamp(bool UnEnabled, DateTime currentTime, string acTraceModuleMsg, out DateTime acTraceModuleTime)
        {
            //
            bool bRet = true;
            string format = StringTable.No();
            var sM = acTraceModuleMsg;
            sM = sM.Replace(StringTable.GetString202(), StringTable.GetString8());
            sM = sM.Trim();
            if (sM.Length >= 12)
            {
                // Swaps the character at index 10 for a table string; the length check above
                // guarantees index 11 exists.
                sM = sM.Substring(0, 10) + StringTable.LookupString935() + sM.Substring(11);
                format += StringTable.NP();
                if (sM.Length > format.Length)
                {
                    format += StringTable.Np();
                    // Adds a further format part only when more than two input characters remain
                    // beyond the current format; otherwise the input may be padded instead.
                    if ((sM.Length - format.Length) > 2)
                    {
                        format += StringTable.NQ();
                        if (sM.Length == format.Length - 1)
                        {
                            sM += StringTable.Nq();
                        }
                    }
                    else if ((sM.Length - format.Length) != 1)
                    {
                        sM += StringTable.Nq();
                    }
                }
            }
            // do not do this by CurrentCulture as this is how the TraceModule UTC format is generated, which is Invariant
            var provider = System.Globalization.CultureInfo.InvariantCulture;
            // dt keeps currentTime unless ParseExact succeeds.
            var dt = currentTime;
            try
            {
                dt = DateTime.ParseExact(sM, format, provider);
            }
            catch (Exception)
            {
                bRet = false;
            }
            acTraceModuleTime = dt;
            return bRet;
        }
    }

}
