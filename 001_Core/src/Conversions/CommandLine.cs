/*
 * Keeps a process-wide static registry of command-line switch definitions and turns argument
 * arrays into NameValueCollection pairs wrapped in a ConfigReader. ParseTokens does the
 * tokenizing. Values given under a short name are moved to the long name. TryParseWithProgram then
 * handles requests for help, version or info by printing and returning false, before it enforces
 * required switches and allowed values. The static constructor registers two built-in switches.
 * Switches registered later are added after them in the same list, which also sets the order of
 * help output.
 */
namespace Conversions {
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Reflection;
    using App.Text;
    /// <summary>
    /// Describes one switch. values lists the allowed values, and null means any value is accepted.
    /// Hidden is not set by the constructor and has to be assigned afterwards.
    /// </summary>
    public class SwitchDefinition {
        public string LongName;
        public string ShortName;
        public string DefaultValue;
        public bool Required;
        public string Description;
        public List<string> values;
        public bool Hidden;
        public SwitchDefinition(string longName, string shortName, bool required, List<string> allowedValues, string defaultValue, string description) {
            LongName = longName;
            ShortName = shortName;
            Required = required;
            DefaultValue = defaultValue;
            Description = description;
            values = allowedValues;
        }
    }

    public class CommandLine {
        /// <summary>
        /// Kept in registration order. Validation and PrintHelp both walk this list in that order.
        /// </summary>
        private static List<SwitchDefinition> switchCollection = new List<SwitchDefinition>();
        /// <summary>
        /// Tracks the short names already used so that RegisterSwitch can reject duplicates.
        /// </summary>
        private static List<string> shortNames = new List<string>();
        /// <summary>
        /// When set, TryParseWithProgram passes it the value of the info key and then stops.
        /// </summary>
        private static LogHandler _infoCallBack = null;
        /// <summary>
        /// Both patterns must define the group named by StringTable.QY(), since
        /// ToNameValueCollection reads the key from it.
        /// </summary>
        private static Regex keyShort = new Regex(StringTable.QN());
        private static Regex keyLong = new Regex(StringTable.Qn());
        static CommandLine() {
            RegisterSwitch(new SwitchDefinition(StringTable.QO(), StringTable.Qo(), false, null, StringTable.GetString2(), StringTable.QP()));
            RegisterSwitch(new SwitchDefinition(StringTable.Ob(), StringTable.Qp(), false, null, StringTable.GetString2(), StringTable.QQ()));
        }
        /// <summary>
        /// Tokenizes only. It does no short-to-long name mapping, no help handling and no
        /// validation.
        /// </summary>
        public static ConfigReader Parse(string[] args) {
            ConfigReader reader = new ConfigReader();
            NameValueCollection values = ToNameValues(args);
            reader.SetFirstNvc(values);
            return reader;
        }
        public static ConfigReader ParseWithProgram(string name, string[] args) {
            ConfigReader reader = new ConfigReader(name);
            NameValueCollection values = ToNameValues(args);
            reader.SetFirstNvc(values);
            return reader;
        }
        public static ConfigReader ParseEmpty() {
            ConfigReader reader = new ConfigReader();
            NameValueCollection values = new NameValueCollection();
            reader.SetFirstNvc(values);
            return reader;
        }
        public static void SetInfoCallback(LogHandler callback) {
            _infoCallBack = callback;
        }
        /// <summary>
        /// A short name may be at most one character, and each short name may be registered once.
        /// An empty short name counts as well, so only one switch can have none.
        /// </summary>
        public static void RegisterSwitch(SwitchDefinition definition) {
            if (definition.ShortName.Length > 1) {
                throw new ArgumentException(StringTable.Qq());
            }
            if (shortNames.Contains(definition.ShortName)) {
                throw new ArgumentException(StringTable.QR() + definition.ShortName + StringTable.Qr());
            }
            shortNames.Add(definition.ShortName);
            switchCollection.Add(definition);
        }
        /// <summary>
        /// Finds the first switch whose long name matches exactly, using String.Compare, which is
        /// case-sensitive. An unknown name gives an empty string.
        /// </summary>
        public static string GetDefaultValue(string longName) {
            foreach (SwitchDefinition definition in switchCollection) {
                if (String.Compare(definition.LongName, longName) == 0) {
                    return definition.DefaultValue;
                }
            }
            return string.Empty;
        }
        public static bool TryParse(string[] args, out ConfigReader reader) {
            return TryParseWithProgram(null, args, out reader);
        }
        /// <summary>
        /// Returns false when help, version or info output was produced, so the caller should stop.
        /// It throws ArgumentException when a required switch is missing or a value is not allowed.
        /// Otherwise it returns true with reader filled in.
        /// </summary>
        public static bool TryParseWithProgram(string name, string[] args, out ConfigReader reader) {
            NameValueCollection values = ToNameValues(args);
            // AllKeys is a copied array, so adding and removing keys inside this loop is allowed.
            foreach (string key in values.AllKeys) {
                foreach (SwitchDefinition definition in switchCollection) {
                    if (String.Compare(key, definition.ShortName) == 0) {
                        string value = values[key];
                        // If the long name is already present, NameValueCollection.Add keeps both
                        // values, and the indexer then returns them joined by commas.
                        values.Add(definition.LongName, value);
                        values.Remove(definition.ShortName);
                        break;
                    }
                }
            }
            reader = new ConfigReader(name);
            reader.SetFirstNvc(values);
            // The checks below use the collection read back from the reader rather than the local
            // one.
            values = reader.GetValues();
            if (values[StringTable.QO()] != null) {
                PrintHelp(false);
                return false;
            }
            if (values[StringTable.QS()] != null) {
                PrintHelp(true);
                return false;
            }
            if (values[StringTable.Ob()] != null) {
                PrintVersion();
                return false;
            }
            // The info request is honoured only when a callback is set. Without one, parsing goes
            // on to validation.
            if (values[StringTable.Qs()] != null && _infoCallBack != null) {
                _infoCallBack(values[StringTable.Qs()]);
                return false;
            }
            foreach (SwitchDefinition definition in switchCollection) {
                if (definition.Required && values[definition.LongName] == null) {
                    throw new ArgumentException(StringTable.QT() + definition.LongName + StringTable.Qt());
                }
                string given = string.Empty;
                if (definition.values != null) {
                    if (values[definition.LongName] != null) {
                        given = values[definition.LongName];
                    }
                    // An empty or missing value skips the allowed-values check, so a switch given
                    // as a bare flag still passes.
                    if (!string.IsNullOrEmpty(given) && !definition.values.Contains(given)) {
                        throw new ArgumentException(StringTable.QU() + definition.LongName + StringTable.Qu());
                    }
                }
            }
            return true;
        }
        public static void PrintVersion() {
            // Prints all four parts of the running assembly's version.
            Console.WriteLine(StringTable.QV() + Assembly.GetExecutingAssembly().GetName().Version.ToString(4));
        }
        /// <summary>
        /// Lists the switches in registration order. Hidden ones are shown only when showHidden is
        /// true. Each entry shows the names, any allowed values wrapped in the table's opening and
        /// closing text, a marker for required switches, the description, and the default when it
        /// is not empty.
        /// </summary>
        public static void PrintHelp(bool showHidden) {
            Console.WriteLine(StringTable.Qv());
            foreach (SwitchDefinition definition in switchCollection) {
                if (showHidden || (!showHidden && !definition.Hidden)) { 
                    Console.Write(StringTable.QW(), definition.LongName, definition.ShortName);
                    if (definition.values != null) {
                        int index = 0;
                        foreach (string allowed in definition.values) {
                            if (index == 0) {
                                Console.Write(StringTable.QF());
                            }
                            Console.Write(StringTable.Qw(), allowed);
                            index++;
                            // After the last allowed value the closing text is written. Between
                            // values the separator is written instead.
                            if (index == definition.values.Count) {
                                Console.Write(StringTable.Qf());
                            }
                            else {
                                Console.Write(StringTable.GetString13());
                            }
                        }
                    }
                    if (definition.Required) {
                        Console.WriteLine(StringTable.GetString2());
                        Console.Write(StringTable.QX());
                    }
                    Console.WriteLine(StringTable.GetString2());
                    Console.WriteLine(StringTable.pj() + definition.Description);
                    if (!string.IsNullOrEmpty(definition.DefaultValue)) {
                        Console.WriteLine(StringTable.Qx(), definition.DefaultValue);
                    }
                    Console.WriteLine(StringTable.GetString2());
                }
            }
        }
        /// <summary>
        /// Goes through ParseTokens rather than the regex-based ToNameValueCollection.
        /// </summary>
        public static NameValueCollection ToNameValues(string[] args) {
            return ParseTokens(new List<string>(args));
        }
        /// <summary>
        /// Each argument that matches the short or long key pattern becomes a key. The next
        /// argument becomes its value only if it matches neither pattern, and is then skipped. A
        /// key followed by another key gets an empty value. Arguments that match nothing and are
        /// not taken as values are dropped.
        /// </summary>
        public static NameValueCollection ToNameValueCollection(List<string> args) {
            NameValueCollection result = new NameValueCollection();
            for (int i = 0; i < args.Count; i++) {
                string key = string.Empty;
                string value = string.Empty;
                Match shortMatch = keyShort.Match(args[i]);
                Match longMatch = keyLong.Match(args[i]);
                if (shortMatch.Success) {
                    key = shortMatch.Groups[StringTable.QY()].Value;
                }
                else if (longMatch.Success) {
                    key = longMatch.Groups[StringTable.QY()].Value;
                }
                if (!string.IsNullOrEmpty(key)) {
                    if (i + 1 < args.Count) {
                        shortMatch = keyShort.Match(args[i + 1]);
                        longMatch = keyLong.Match(args[i + 1]);
                        if (!shortMatch.Success && !longMatch.Success) {
                            value = args[i + 1];
                            i++;
                        }
                    }
                    result.Add(key, value);
                }
            }
            return result;
        }
        /// <summary>
        /// Setting through the indexer replaces every value stored under the key, so repeated keys
        /// keep only the last one.
        /// </summary>
        public static void AddOrUpdate(NameValueCollection values, string key, string value) {
            if (values[key] != null) {
                values[key] = value;
            }
            else {
                values.Add(key, value);
            }
        }
        /// <summary>
        /// Joins a repeated key's values with the table's separator text instead of replacing them.
        /// </summary>
        public static void AddOrAppend(NameValueCollection values, string source, string key, string value) {
            if (values[key] != null) {
                values[key] = values[key] + StringTable.GetString235() + value;
            }
            else {
                values.Add(key, value);
            }
        }
        /// <summary>
        /// Works through the tokens with a one-token lookbehind. A token that only names a flag is
        /// recorded at once. A token whose prefix expects a value is kept in previous, and the next
        /// token is stored as its value. Flag branches clear previous, so the following token is
        /// not taken as a value. Null tokens are treated as the table's default text.
        /// </summary>
        public static NameValueCollection ParseTokens(List<string> args) {
            NameValueCollection result = new NameValueCollection();
            string previous = StringTable.GetString2();
            string current = StringTable.GetString2();
            foreach (string arg in args) {
                current = arg;
                if (current == null) {
                    current = StringTable.GetString2();
                }
                // Two exact tokens are rewritten to the flag prefixes, so the check below treats
                // them as flags.
                if (current == StringTable.Qy()) {
                    current = StringTable.QZ();
                }
                if (current == StringTable.Qz()) {
                    current = StringTable.qA();
                }
                // Both flag prefixes are two characters long, and the rest of the token is the
                // key, stored with the table's flag value.
                if (current.StartsWith(StringTable.QZ()) || current.StartsWith(StringTable.qA())) {
                    AddOrUpdate(result, current.Substring(2), StringTable.GetString20());
                    current = StringTable.GetString2();
                    previous = StringTable.GetString2();
                }
                else if (current.StartsWith(StringTable.qa())) {
                    // This flag is added with AddOrAppend, so it can repeat. Its key is
                    // lower-cased after the four-character prefix.
                    AddOrAppend(result, previous, current.Substring(4).ToLower(), StringTable.GetString20());
                    previous = StringTable.GetString2();
                }
                else if (current.StartsWith(StringTable.qB())) {
                    // Uses the original arg, not current, so the two rewrites above do not affect
                    // this key.
                    AddOrUpdate(result, arg.Substring(3), StringTable.GetString20());
                    current = StringTable.GetString2();
                    previous = StringTable.GetString2();
                }
                // Keys read from the previous token differ in how long a prefix they drop, whether
                // they are lower-cased, and whether a repeat appends (the first case) or replaces.
                if (previous.StartsWith(StringTable.qb())) {
                    AddOrAppend(result, previous, previous.Substring(3).ToLower(), arg);
                }
                else if (previous.StartsWith(StringTable.GetString236())) {
                    AddOrUpdate(result, previous.Substring(2).ToLower(), current);
                }
                else if (previous.StartsWith(StringTable.GetString191())) {
                    AddOrUpdate(result, previous.Substring(1).ToLower(), current);
                }
                else if (previous.StartsWith(StringTable.qC())) {
                    AddOrUpdate(result, previous.Substring(2), current);
                }
                // previous becomes the token just handled, or the cleared text if a flag branch
                // reset it.
                previous = current;
            }
            return result;
        }
    }
}
