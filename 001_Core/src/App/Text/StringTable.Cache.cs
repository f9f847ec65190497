using System;
using System.Diagnostics;

namespace App.Text
{
    internal partial class StringTable
    {
        // Decoded texts, one slot per index of the shared numbering (GetStringN, GetCachedTextN, LookupStringN).
        private static readonly string[] StringCache = new string[2253];

        // The texts behind the GetCachedTextN accessors that the program calls; offset and length give the text's
        // place in the original table.
        private static string DecodeString(int index, int offset, int length)
        {
            string text;
            switch (index)
            {
                case 391: text = "/"; break;
                case 392: text = "0"; break;
                case 431: text = ")."; break;
                case 459: text = ", "; break;
                case 461: text = "; "; break;
                case 462: text = " }"; break;
                case 484: text = "\r\n"; break;
                case 500: text = "\""; break;
                case 523: text = " #"; break;
                case 538: text = "["; break;
                case 539: text = "]"; break;
                case 540: text = "."; break;
                case 541: text = "\n"; break;
                case 545: text = "none"; break;
                case 546: text = "{"; break;
                case 548: text = " ["; break;
                case 550: text = "]: "; break;
                case 552: text = "..."; break;
                case 630: text = "--"; break;
                case 644: text = "virtual"; break;
                case 645: text = "shutdown"; break;
                case 646: text = "disconnected"; break;
                case 647: text = "reconnect"; break;
                case 651: text = "1"; break;
                case 669: text = "VIRT_CLOSE"; break;
                case 682: text = ", B: "; break;
                case 712: text = ", "; break;
                case 741: text = ": "; break;
                default: throw new ArgumentOutOfRangeException(nameof(index), index, null);
            }
            Debug.Assert(text.Length == length);
            StringCache[index] = text;
            return text;
        }
    }
}
