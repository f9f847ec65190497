/*
 * Converts text to and from URI percent-encoding with the framework's Uri helpers.
 */
namespace Conversions {
    using System;
    using App.Text;
    public static class UriEscaper {
        public static string UnescapeUriData(string text) {
            // Swaps one StringTable string for another first, because Uri.UnescapeDataString
            // decodes only percent escapes.
            text = text.Replace(StringTable.Qm(), StringTable.GetString8());
            return Uri.UnescapeDataString(text);
        }
        public static string EscapeUriData(string text) {
            return Uri.EscapeDataString(text);
        }
    }
}
