/*
 * Turns a protocol URI string into a protocol object. A case-insensitive regex splits the URI into
 * a name and a parameter part. URIoptions turns the parameter part into a key/value dictionary.
 * CreateProtocolInstance then compares the name with string-table values and builds a
 * TransparentProtocol, NmsClient or TextProtocol from that dictionary. A URI that fails the regex,
 * or whose name matches none of them, is logged and raises an exception.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Conversions;
using App.Logging;
using App.Text;

namespace Protocol
{
    public static class ProtocolParser
    {
        /// <summary>
        /// Anchored pattern that accepts one of four names, then a colon, and captures the name and
        /// everything after the colon as separate named groups.
        /// </summary>
        private const string NamePattern = "^(?<protocol>transp|norvinia_nmsg1p2|nmsg1p2|textprotocol):(?<protocolparams>.*)$";
        /// <summary>
        /// Collects every regex match in optString as one entry, keyed by one captured group with
        /// another as its value. No match gives an empty dictionary. A repeated key makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        private static Dictionary<string,string> URIoptions(string optString)
        {
            //Create regex
            Regex rx = new Regex(StringTable.LookupString885());

            //Create Dictionary
            Dictionary<string,string> options = new Dictionary<string,string>();

            //Parse options
            for (Match match = rx.Match(optString); match.Success; match = match.NextMatch())
            {
                options.Add(match.Groups[StringTable.LookupString886()].Value, match.Groups[StringTable.LookupString887()].Value);
            }

            return options;
        }

        public static string ExtractProtocolName(string pUri)
        {
            Regex rx = new Regex(StringTable.LookupString888(),RegexOptions.IgnoreCase);
            //Search for protocol
            Match match = rx.Match(pUri);

            // When the URI does not match, the caller gets null rather than an exception.
            if (match.Success)
            {
                return match.Groups[StringTable.LookupString889()].Value.ToString();
            }
            return null;
        }
        public static ProtocolBase CreateProtocolInstance(string pUri)
        {
            Regex rx = new Regex(StringTable.LookupString888(),RegexOptions.IgnoreCase);
            //Search for protocol
            Match match = rx.Match(pUri);

            if (match.Success)
            {
                Dictionary<string,string> protoParams = URIoptions(match.Groups[StringTable.LookupString890()].Value);

                string protocolName = match.Groups[StringTable.LookupString889()].Value;
                // One accepted name is aliased to the string NmsClient.GetProtocolName returns, so
                // both spellings create an NmsClient. The == comparisons here are exact and
                // case-sensitive, although the regex matched ignoring case.
                if (protocolName == StringTable.LookupString891())
                {
                    protocolName = StringTable.LookupString892();
                }

                if (protocolName == StringTable.LookupString893())
                {
                    // The same dictionary instance goes to the constructor and, after it runs, to
                    // ProtocolSettings.
                    return new TransparentProtocol(protoParams){ProtocolSettings = protoParams};
                }
                if (protocolName == StringTable.LookupString892())
                {
                    return new NmsClient(protoParams){ProtocolSettings = protoParams};
                }
                if (protocolName == StringTable.LookupString894())
                {
                    return new TextProtocol(protoParams){ProtocolSettings = protoParams};
                }

                Logger.LogErrorMessage(StringTable.LookupString895() + match.Groups[StringTable.LookupString889()].Value);
                throw new Exception(StringTable.LookupString896()+ match.Groups[StringTable.LookupString889()].Value);
            }

            Logger.LogErrorMessage(StringTable.LookupString897() + pUri);
            throw new Exception(StringTable.LookupString898() + pUri + StringTable.GetString5());
        }

    }
}
