/*
 * Builds a per-request routing context from a raw URL and a protocol-field getter, decides whether
 * the request is handled locally and, if not, works out a destination address. The protocol-aware
 * constructor drives this: ResetState loads configuration flags and ReadRequestFields pulls fields
 * through the getter delegate. TryResolveAddress, MapAddress and MapVirtualDirectory then turn a
 * destination name or URL into an address or local file path, and ReplaceToken fills placeholders
 * in the result. Static state shared by all instances holds the dynamic registrant table, locked
 * on the dictionary itself, and the filter tables loaded once by LoadContentFilters.
 */
using System;
using System.Collections.Generic;

namespace App.Proxy {
    /// <summary>Integrated University Service Bus HTTP Request.</summary>
	public class RequestContext {

        /// <summary>
        /// Filter tables keyed by the configuration key with a fixed number of leading characters
        /// removed; they are filled once by LoadContentFilters.
        /// </summary>
        private static Dictionary<string, string> _dContentMatch    = new Dictionary<string, string>();
        private static Dictionary<string, string> _dUrlMatch        = new Dictionary<string, string>();
        private static Dictionary<string, string> _dVirtualDirMatch = new Dictionary<string, string>();
        private static bool                       _contentFiltersRead = false;

        /// <summary>
        /// Dynamic registrations keyed by trimmed, lowercased name; every access in this class
        /// except GetDynamicRegistrants locks this dictionary.
        /// </summary>
        private static Dictionary<string, Registrant> _dDynamicRegistrants = new Dictionary<string, Registrant>();

        public String MediaSrcAddr;
        public string src;
        public string dst;
        public string verb;
        public string newdestip;
        public string httpMethod;
        public string newHttpMethod;
        public string XForwardedFor;
        public string req_origin;
        public int appTrnId;
        public int IchTransactionId;
        public string ptparams;
        public DateTime TsCreated;
        public int CallerData;
        public string userid;
        public string se_uid;
        public string SessionId;
        public object RefObj;
        /// <summary>
        /// Supplied only by the protocol-aware constructor; the first constructor leaves it unset,
        /// so field reads need a context built by the other one.
        /// </summary>
        private RequestContext.ProtocolFieldGetter _interfaceGetProtocolFieldValue;

        /// <summary>
        /// Defaults to synchronous; only a recognized asynchronous protocol name in
        /// ReadRequestFields clears it.
        /// </summary>
        public bool is_sync = true;

        /// <summary>Raw Uri requested without protocol, server name or port.</summary>
        public string RawUrl = Support.StringTable.GetEmpty();

        /// <summary>Delegate with object reference and string and returning string for handling protocol header fields.</summary>
        public delegate string ProtocolFieldGetter(object o, string s1, string s2);

        /// <summary>Record https attributes.</summary>
        /// <param name="obj">Object.</param>
        /// <param name="rawUrl">RawUrl.</param>
        /// <param name="source">Source.</param>
        /// <param name="destination">Destination.</param>
        /// <param name="sfunc">Service function.</param>
        /// <param name="method">Http method.</param>
		public RequestContext(object obj, string rawUrl, string source, string destination, string sfunc, string method) {
            // ResetState runs first so the assignments below override its defaults; it also reads
            // the routing and raw-mode flags from configuration.
            ResetState();
            RawUrl        = rawUrl;
            RefObj       = obj;
            src           = source;
            dst           = destination;
            newdestip     = destination;
            httpMethod    = method;
            newHttpMethod = method;
            _isForMe      = false;
            _file         = Support.StringTable.GetEmpty();
            _ich_dfile    = Support.StringTable.GetEmpty();
            _sfunc        = sfunc;
            userid        = Support.StringTable.GetEmpty();
            se_uid        = Support.StringTable.GetEmpty();
            SessionId     = Support.StringTable.GetEmpty();
        }

        /// <summary>
        /// Default for the raw-mode URL prefix; ResetState passes the current value as the
        /// configuration fallback, so it persists when the key is absent.
        /// </summary>
        private string _rawBeginsWith = Support.StringTable.GetCachedString1098();
		/// <summary>
		/// Clears per-request fields and re-reads the routing, raw-mode and remap settings from
		/// configuration on every call. Where the current field value is the fallback, a missing
		/// key keeps the earlier or initializer value, while routing falls back to false. RawUrl,
		/// httpMethod, newHttpMethod, verb, ptparams and RefObj are not touched here.
		/// </summary>
		public void ResetState() {
            src           = Support.StringTable.GetEmpty();
            dst           = Support.StringTable.GetEmpty();
            MediaSrcAddr            = Support.StringTable.GetEmpty();
            newdestip     = Support.StringTable.GetEmpty();
            appTrnId      = 0;
            IchTransactionId = 0;
            _isForMe      = false;
            _file         = Support.StringTable.GetEmpty();
            _ich_dfile    = Support.StringTable.GetEmpty();
            _sfunc        = Support.StringTable.GetEmpty();
            _fieldsRead   = false;
            is_sync       = true;
            XForwardedFor = Support.StringTable.GetEmpty();
            req_origin    = Support.StringTable.GetEmpty();
            userid        = Support.StringTable.GetEmpty();
            se_uid        = Support.StringTable.GetEmpty();
            SessionId     = Support.StringTable.GetEmpty();
            TsCreated     = DateTime.Now;
            _routingEnabled = global::App.Logging.Config.access.GetBool(Support.StringTable.GetCachedText689(), false);
            _rawEnabled   = global::App.Logging.Config.access.GetBool(Support.StringTable.GetCachedString1067(), _rawEnabled);
            _rawBeginsWith= global::App.Logging.Config.access.GetString(Support.StringTable.GetCachedString1068(), _rawBeginsWith);
            int pos;
            // Each remap target has every occurrence of one marker token replaced by another
            // before use, so RemapCommonNames inserts the substituted form.
            _remap_ucommon = global::App.Logging.Config.access.GetString(Support.StringTable.GetCachedString1069(), _remap_ucommon);
            if ((pos = _remap_ucommon.IndexOf(Support.StringTable.GetCachedString1070())) >= 0) {
                _remap_ucommon = _remap_ucommon.Replace(Support.StringTable.GetCachedString1070(), Support.StringTable.GetCachedText685());
            }
            _remap_fcommon = global::App.Logging.Config.access.GetString(Support.StringTable.GetCachedString1071(), _remap_fcommon);
            if ((pos = _remap_fcommon.IndexOf(Support.StringTable.GetCachedString1070())) >= 0) {
                _remap_fcommon = _remap_fcommon.Replace(Support.StringTable.GetCachedString1070(), Support.StringTable.GetCachedText685());
            }
		}
        /// <summary>ICH routing enable/disable.</summary>
        public void SetRoutingEnabled(bool enabled) {
            _routingEnabled = enabled;
        }
        /// <summary>ICH routing enable/disable.</summary>
        public bool IsRoutingEnabled() {
            return _routingEnabled;
        }

        /// <summary>Add line to registration list.</summary>
        /// <param name="name">Name.</param>
        /// <param name="uri">Uri.</param>
        public static void RegisterDynamic(string name, string uri, string topics, string meta) {
            // Names are trimmed and lowercased so lookups ignore case and surrounding spaces; a
            // null name throws before the lock is taken.
            var key = name.Trim().ToLower();
            lock(_dDynamicRegistrants) {
                // Re-registering an existing name updates the endpoint, topics, meta and activity
                // time in place, keeping the original registration time and Name.
                if (_dDynamicRegistrants.ContainsKey(key)) {
                    _dDynamicRegistrants[key].ProtocolAndPort   = uri;
                    _dDynamicRegistrants[key].Topics            = topics;
                    _dDynamicRegistrants[key].Meta              = meta;
                    _dDynamicRegistrants[key].DtLastActive      = DateTime.Now;
                } else {
                    // A new entry stores the normalized key as its Name, e.g. " Billing " is
                    // stored and named "billing".
                    _dDynamicRegistrants.Add(key, new Registrant(key, uri, topics, meta));
                }
            }
        }

        /// <summary>Get registration.</summary>
        /// <param name="name">Name.</param>
        /// <param name="registration">Registration structure to fill.</param>
        /// <returns>True if registration found.</returns>
        public static bool TryGetRegistrant(string name, ref Registrant registration) {
            // On a miss, registration is left as the caller passed it; on a hit, it receives the
            // shared Registrant object, so changes to it alter the table entry.
            bool registered = false;
            var key = name.Trim().ToLower();
            lock(_dDynamicRegistrants) {
                if (_dDynamicRegistrants.ContainsKey(key)) {
                    registration = _dDynamicRegistrants[key];
                    registered = true;
                }
            }
            return registered;
        }

        /// <summary>Get registrations.</summary>
        /// <returns>Registrations as dictionary.</returns>
        public static Dictionary<string, Registrant> SnapshotRegistrants() {
            Dictionary<string, Registrant> registrations = null;
            lock(_dDynamicRegistrants) {
                // Copies the key/value pairs under the lock so callers can enumerate without
                // holding it; the Registrant objects themselves are shared with the live table.
                registrations = new Dictionary<string, Registrant>(_dDynamicRegistrants);
            }
            return registrations;
        }

        /// <summary>Delete registration.</summary>
        /// <param name="name">Name.</param>
        public static void UnregisterDynamic(string name) {
            lock(_dDynamicRegistrants) {
                // Missing names are ignored, so unregistering a name twice has no further effect.
                if (_dDynamicRegistrants.ContainsKey(name.Trim().ToLower())) {
                    _dDynamicRegistrants.Remove(name.Trim().ToLower());
                }
            }
        }

        /// <summary>
        /// Replacement targets for the two placeholders in RemapCommonNames; they are initialized
        /// before any constructor body runs and then overridden by ResetState from configuration.
        /// </summary>
        private string _remap_ucommon = Support.StringTable.GetCachedString829();
        private string _remap_fcommon = Support.StringTable.GetEmpty();
        /// <summary>Replace common service names with assigned service name.</summary>
        /// <param name="addr">Address of service.</param>
        private void RemapCommonNames(ref string addr) {
            // Null or empty addresses are returned unchanged.
            if (string.IsNullOrEmpty(addr)) {
                return;
            }
            // Two placeholder tokens are replaced by the remap names read in ResetState; every
            // occurrence is replaced, and one address can contain both.
            if (addr.Contains(Support.StringTable.GetCachedString1072())) {
                addr = addr.Replace(Support.StringTable.GetCachedString1072(), _remap_ucommon);
            }
            if (addr.Contains(Support.StringTable.GetCachedString1073())) {
                addr = addr.Replace(Support.StringTable.GetCachedString1073(), _remap_fcommon);
            }
        }

        /// <summary>Determine address for destination service from either the registered dynamic address table or the config file.</summary>
        /// <param name="dst">Destination service name.</param>
        /// <param name="raddr">The service end point.</param>
        /// <returns>True if endpoint address is found.</returns>
		public bool TryResolveAddress(string dst, ref string raddr) {
            // Lookup order is dynamic registrants first, then an exact configuration key built
            // from the name plus a suffix, then wildcard configuration keys; the first two stop at
            // a hit.
            raddr = Support.StringTable.GetEmpty();
            lock(_dDynamicRegistrants) {
                foreach (KeyValuePair<string, Registrant> kvp in _dDynamicRegistrants) {
                    // Compares against the normalized dst, so it matches regardless of case or
                    // surrounding spaces; a dynamic hit is remapped and returned at once.
                    if (kvp.Key == dst.Trim().ToLower()) {
                        raddr = kvp.Value.ProtocolAndPort;
                        RemapCommonNames(ref raddr);
                        return true;
                    }
                }
            }
            if (raddr == Support.StringTable.GetEmpty()) {
                // Unlike the registrant lookup, this configuration key uses dst exactly as given,
                // without trimming or lowercasing.
                raddr = global::App.Logging.Config.access.GetString(dst + Support.StringTable.GetCachedString1074(), Support.StringTable.GetEmpty());
            }
            if (raddr == Support.StringTable.GetEmpty()) {
                // Wildcard fallback: keys containing the suffix after position 0 are split on '*',
                // and dst matches when it begins with the text before the first '*'. For example,
                // key "svc*" plus the suffix matches dst "svc-orders". The loop never stops early,
                // so the last matching key in configuration order wins, and a key starting with
                // '*' matches every dst.
                var keys =  global::App.Logging.Config.access.GetValues().AllKeys;
                foreach (string key in keys) {
                    if (key.IndexOf(Support.StringTable.GetCachedString1074()) > 0) {
                        var name = key.Split('*');
                        if (name.Length > 1) {
                            if (dst.IndexOf(name[0]) == 0) {
                                raddr = global::App.Logging.Config.access.GetString(key, Support.StringTable.GetEmpty());
                            }
                        }
                    }
                }
            }
            // Configuration results are remapped here, since only the dynamic hit above was
            // remapped before returning.
            if (raddr.Length > 0) {
                RemapCommonNames(ref raddr);
                return true;
            } else {
                global::App.Logging.Logger.LogDebug(Support.StringTable.GetCachedString1075());
            }
            return false;
		}

        /// <summary>Replace selected fields - as delegates to calling protocol specific function.</summary>
        /// <param name="context">Request supplying source, destination and transaction ids.</param>
        /// <param name="rawUrl">Raw url.</param>
        /// <param name="s">Formatted string to replace fields in.</param>
		public static void AppendTrackingParams(ref RequestContext context, string rawUrl, ref string s) {
            // Each token is replaced by the matching context value, with the two ids written as
            // decimal strings; tokens absent from s leave it unchanged.
            ReplaceToken(ref s, Support.StringTable.GetCachedString1076(), rawUrl);
            ReplaceToken(ref s, Support.StringTable.GetCachedString1077(), context.src);
            ReplaceToken(ref s, Support.StringTable.GetCachedString1078(), context.dst);
			ReplaceToken(ref s, Support.StringTable.GetCachedString1079(), context.appTrnId.ToString());
            ReplaceToken(ref s, Support.StringTable.GetCachedString1080(), context.ptparams);
            ReplaceToken(ref s, Support.StringTable.GetCachedString1081(), context.IchTransactionId.ToString());
		}

        /// <summary>Dynamically registered services.</summary>
        /// <returns>The registration table.</returns>
		public static Dictionary<string, Registrant> GetDynamicRegistrants() {
            // Returns the live shared table itself, not a copy, and without taking its lock;
            // SnapshotRegistrants is the copying variant.
            return _dDynamicRegistrants;
        }


		/// <summary>Read content, url and virtual directory filters from configuration.</summary>
        public static void LoadContentFilters() {
            // Runs once per process because the flag is set after the first pass, so later
            // configuration changes are not picked up. Keys are selected by prefix, and a fixed
            // count of leading characters (13, 9 and 11) is dropped to form each table key.
            // Virtual directory keys also gain a leading URL separator so they compare against raw
            // URLs. Dictionary.Add throws if two keys reduce to the same table key.
            if (! _contentFiltersRead) {
                foreach (string key in global::App.Logging.Config.access.GetValues().AllKeys) {
                    if (key.StartsWith(Support.StringTable.GetCachedString1082())) {
                        _dContentMatch.Add(key.Substring(13), global::App.Logging.Config.access.GetString(key, Support.StringTable.GetEmpty()));
                    }
                    if (key.StartsWith(Support.StringTable.GetCachedString1083())) {
                        _dUrlMatch.Add(key.Substring(9), global::App.Logging.Config.access.GetString(key, Support.StringTable.GetEmpty()));
                    }
                    if (key.StartsWith(Support.StringTable.GetCachedString1084())) {
                        _dVirtualDirMatch.Add(Support.StringTable.GetUrlSeparator() + key.Substring(11), global::App.Logging.Config.access.GetString(key, Support.StringTable.GetEmpty()));
                    }
                }
                _contentFiltersRead = true;
            }
		}

        /// <summary>Return destination address for incoming unit.</summary>
        /// <param name="d">Dictionary of IncomingContent:ExpectedContent, HanderAddr.</param>
        /// <param name="c">Content for which to find handler.</param>
        /// <returns>Destination address for handler or empty if not found.</returns>
		public string MatchContentFilter(Dictionary<string, string> d, string c, out string fheader) {
            // Returns the value of the first entry, in dictionary enumeration order, whose key
            // occurs anywhere in c, or empty when none does. When that value passes the marker
            // test, it is split at its first ':' into a lowercased, trimmed header and the address
            // after it. For example, "File :a/b" gives header "file" and address "a/b"; otherwise
            // fheader keeps its default.
            string retAddr = Support.StringTable.GetEmpty();
            fheader = Support.StringTable.GetCachedText473();
            foreach (KeyValuePair<string, string> kvp in d) {
                if (c.Contains(kvp.Key)) {
                    retAddr = kvp.Value;
                    if (kvp.Value.Contains(Support.StringTable.GetCachedText683())) {
                        fheader = kvp.Value.Substring(0, kvp.Value.IndexOf(':')).ToLower().Trim();
                        retAddr = kvp.Value.Substring(kvp.Value.IndexOf(':') + 1);
                    }
                    return retAddr;
                }
            }
            return retAddr;
		}

        /// <summary>
        /// Splits an optional header from target as MatchContentFilter does, remaps common names,
        /// then appends the part of url after vdir. The default header yields a filesystem path;
        /// any other header yields a URL-style address.
        /// </summary>
        private string MapAddress(string url, string vdir, string target, out string header) {
            header = Support.StringTable.GetCachedText473();
            if (target.Contains(Support.StringTable.GetCachedText683())) {
                header = target.Substring(0, target.IndexOf(':')).ToLower().Trim();
                target = target.Substring(target.IndexOf(':') + 1);
            }
            if (string.IsNullOrEmpty(target)) {
            } else {
                RemapCommonNames(ref target);
            }
            if (header == Support.StringTable.GetCachedText473()) {
                // Any '..' segment in the remainder, split on '/' or '\\', makes the whole mapping
                // empty. For example, url "/docs/../x" with vdir "/docs" gives segments "", "..",
                // "x" and returns empty.
                if (Array.IndexOf(url.Substring(vdir.Length).Split('/', '\\'), "..") >= 0) {
                    return Support.StringTable.GetEmpty();
                }
                // Targets beginning with the given prefix, or whose second character equals the
                // marker, take the remainder directly; others are placed under the current working
                // directory. For example, url "/docs/a/b.txt" with vdir "/docs" appends
                // "/a/b.txt", converted to file separators.
                if (target.StartsWith(Support.StringTable.GetCachedString1085()) || (target.Length > 1 && target.Substring(1, 1) == Support.StringTable.GetCachedText683())) {
                    target = target + url.Substring(vdir.Length).Replace(Support.StringTable.GetUrlSeparator(), Support.StringTable.GetFileSeparator());
                } else {
                    target = (System.Environment.CurrentDirectory + global::App.Logging.PlatformInfo.GetDirectorySeparator() + target + url.Substring(vdir.Length)).Replace(Support.StringTable.GetUrlSeparator(), global::App.Logging.PlatformInfo.GetDirectorySeparator());
                }
                target = global::App.Logging.PlatformInfo.NormalizeSeparators(target);
            } else {
                // Non-default headers keep URL form, so file separators in the remainder become
                // URL separators.
                target = target + url.Substring(vdir.Length).Replace(Support.StringTable.GetFileSeparator(), Support.StringTable.GetUrlSeparator());
            }
            return target;
        }
        /// <summary>Return destination address for incoming Uri.</summary>
		public string MapVirtualDirectory(string url, out string header) {
            // Depends on LoadContentFilters having filled the table; until then nothing matches
            // and both the address and header come back empty.
            string addr = Support.StringTable.GetEmpty();
            header = Support.StringTable.GetEmpty();
            string vdir = Support.StringTable.GetEmpty();
            int pos = -1;
            foreach (KeyValuePair<string, string> kvp in _dVirtualDirMatch) {
                vdir = kvp.Key;
                pos = vdir.IndexOf('*');
				if (pos >= 0) {
					vdir = vdir.Substring(0, pos); // Ignore wildcards for now. Just use for matching.
				}
                // The first entry in enumeration order whose key, cut at '*', prefixes url wins.
                // Overlapping prefixes such as "/a" and "/ab" are therefore decided by that order,
                // not by length.
                if (url.StartsWith(vdir) || pos == 0) {
                    addr = MapAddress(url, vdir, kvp.Value, out header);
                    return addr;
                }
            }
            return addr;
        }

        /// <summary>
        /// Replaces every occurrence of token; a null s throws on the Contains call.
        /// </summary>
        protected static void ReplaceToken(ref string s, string token, string value) {
            if (s.Contains(token)) {
                s = s.Replace(token, value);
            }
        }

        private bool _isForMe;
        /// <summary>Request is for me flag.</summary>
        public bool IsForMe() {
            return _isForMe;
        }

        /// <summary>Request is for me flag.</summary>
        public void SetIsForMe(bool isForMe) {
            _isForMe = isForMe;
        }

        /// <summary>Does request have a file part?</summary>
        /// <returns>True if RawUrl has path/file part.</returns>
		public bool HasFile() {
            // _ich_dfile comes from the field getter and may be null, hence its extra check.
            if (_file.Length > 0 || _ich_dfile != null && _ich_dfile.Length > 0) {
                return true;
            }
            return false;
        }

        /// <summary>Does request have destination part?</summary>
        /// <returns>True if there is a destination part.</returns>
        public bool HasDestination() {
            if (dst.Length > 0) {
                return true;
            }
            return false;
        }

        /// <summary>Parse out file name from RawUrl.</summary>
        /// <param name="file">Extracted file name.</param>
        /// <returns>RawUrl without file portion.</returns>
		public string SplitUrlQuery(string url, out string file) {
            // Splits at the first occurrence of the separator string: file receives everything
            // after that position plus one character, and the return value is everything before
            // it. Without a separator, url comes back whole and file is empty.
            int pos = url.IndexOf(Support.StringTable.GetCachedString1086());
            if (pos >= 0) {
                file = url.Substring(pos + 1);
                return url.Substring(0, pos);
            }
            file = Support.StringTable.GetEmpty();
            return url;
        }

        /// <summary>Parse out file name from RawUrl.</summary>
        /// <param name="file">Extracted file name.</param>
        /// <returns>Url without file portion.</returns>
		public string SplitFileQuery(out string file) {
            // Applies the split to the mapped local file path set by the constructor rather than
            // to the raw URL.
            return SplitUrlQuery(_file, out file);
        }

        /// <summary>Parse out file name from RawUrl.</summary>
        /// <param name="file">Extracted file name.</param>
        /// <returns>RawUrl without file portion.</returns>
		public string SplitRawUrlQuery(out string file) {
            return SplitUrlQuery(RawUrl, out file);
        }

        private string _file;
        private string _ich_dfile;
        /// <summary>
        /// Both this and GetDefaultFileName return the default file read from the request fields;
        /// it stays empty unless ReadRequestFields ran.
        /// </summary>
        public string GetDefaultFile() {
            return _ich_dfile;
        }

        /// <summary>Default file name.</summary>
        public string GetDefaultFileName() {
            return _ich_dfile;
        }

        /// <summary>Determines if request is for me.</summary>
        /// <returns>True if request is for me.</returns>
        public bool HasRoutingTarget() {
            // True when the request has somewhere to go: a resolved remote address, local
            // handling, or a mapped file.
            if (!string.IsNullOrEmpty(newdestip) || IsForMe() || HasFile()) {
                return true;
            }
            return false;
        }

        /// <summary>Return raw url.</summary>
        /// <returns>Raw unparsed url.</returns>
        public string GetRawUrlString() {
            return RawUrl.ToString();
        }

        private string _sfunc;
        /// <summary>
        /// When read from the request, _sfunc is lowercased with one token stripped; the first
        /// constructor stores it as given.
        /// </summary>
        public string GetScriptFunction() {
            return _sfunc;
        }

        /// <summary>Return specific user argument.</summary>
        /// <param name="argname">User argument name.</param>
        /// <param name="defaultVal">Default value if scalar doesn't exist.</param>
        /// <returns>String from user argument.</returns>
        public string GetFieldOrDefault(string argname, string defaultVal) {
            // Null and empty results from the getter both fall back to defaultVal.
            var value = Support.StringTable.GetEmpty();
            ReadProtocolField(argname, ref value);
            if (!string.IsNullOrEmpty(value)) {
                return value;
            }
            return defaultVal;
        }

        /// <summary>Return specific user argument.</summary>
        /// <param name="argname">User argument name.</param>
        /// <param name="destination">Receiving string.</param>
        public void ReadProtocolField(string argname, ref string destination) {
            GetProtocolField(RefObj, argname, ref destination);
        }

        private void GetProtocolField(object obj, string field, ref string destination) {
            // The getter is called with an empty default, so the destination's previous value is
            // always replaced by its result and never acts as a fallback.
            destination = _interfaceGetProtocolFieldValue(obj, field, Support.StringTable.GetEmpty());
        }

        private bool _fieldsRead = false;
        private bool _routingEnabled = false;
        private bool _rawEnabled = false;
        /// <summary>
        /// Pulls addressing, protocol, transaction and user fields from the request through the
        /// getter and marks them read, so the constructor does not read them twice.
        /// </summary>
        private void ReadRequestFields(object obj) {
            string protocol = Support.StringTable.GetEmpty();
            string httpProtocol = Support.StringTable.GetDefaultProtocolName();
            GetProtocolField(obj, Support.StringTable.GetCachedString1087(),  ref src);
            GetProtocolField(obj, Support.StringTable.GetCachedString1088(), ref dst);
            GetProtocolField(obj, Support.StringTable.GetCachedString1089(), ref verb);
            GetProtocolField(obj, Support.StringTable.GetCachedString1090(), ref ptparams);
            GetProtocolField(obj, Support.StringTable.GetCachedString1091(), ref _ich_dfile);
            GetProtocolField(obj, Support.StringTable.GetCachedString1092(), ref httpProtocol);
            // Four protocol names select synchronous and four asynchronous handling; any other
            // value leaves is_sync as it was, which after ResetState is true.
            string lprot = httpProtocol.ToLower();
            if (lprot == Support.StringTable.GetSyncProtocolName1()) {
                is_sync = true;
            } else if (lprot == Support.StringTable.GetCachedText431()) {
                is_sync = true;
            } else if (lprot == Support.StringTable.GetSyncProtocolName2()) {
                is_sync = true;
            } else if (lprot == Support.StringTable.GetDefaultProtocolName()) {
                is_sync = true;
            } else if (lprot == Support.StringTable.GetAsyncProtocolName1()) {
                is_sync = false;
            } else if (lprot == Support.StringTable.GetCachedText430()) {
                is_sync = false;
            } else if (lprot == Support.StringTable.GetAsyncProtocolName2()) {
                is_sync = false;
            } else if (lprot == Support.StringTable.GetAsyncProtocolName3()) {
                is_sync = false;
            }
            protocol = Support.StringTable.GetAsyncProtocolName1();
            GetProtocolField(obj, Support.StringTable.GetCachedString1093(), ref protocol);
            // When the field is missing or not an integer, TryParse leaves appTrnId at 0.
            int.TryParse(protocol, out appTrnId);
            GetProtocolField(obj, Support.StringTable.GetCachedString1094(), ref userid);
            GetProtocolField(obj, Support.StringTable.GetCachedString1095(), ref se_uid);
            GetProtocolField(obj, Support.StringTable.GetCachedString1096(), ref SessionId);
            _sfunc = Support.StringTable.GetEmpty();
            GetProtocolField(obj, Support.StringTable.GetCachedString1097(), ref _sfunc);
            // The script function is lowercased and every occurrence of one token is removed.
            _sfunc = _sfunc.ToLower();
            _sfunc = _sfunc.Replace(Support.StringTable.GetCachedString929(), Support.StringTable.GetEmpty());
            _fieldsRead = true;
        }

        /// <summary>Common structure between HTTP requests.</summary>
        /// <param name="myName">Name of this service.</param>
        /// <param name="rawUrl">Url of original request.</param>
        /// <param name="obj">Reference object.</param>
        /// <param name="getter">Reference to interface instance for getting http fields.</param>
        /// <param name="ichId">Transaction id.</param>
		public RequestContext(string myName, string rawUrl, object obj, RequestContext.ProtocolFieldGetter getter, int ichId, bool pIsForMe, ref ConnectionContext connection) {
            // Builds the context in stages: decide whether the request is local, read the method,
            // resolve a routed destination, map URL paths to files or addresses, then fill
            // placeholders in the final address. RawUrl is assigned before ResetState, which
            // leaves it alone.
            string originalProtocol = Support.StringTable.GetEmpty();
            RawUrl = rawUrl;
            ResetState();
            _interfaceGetProtocolFieldValue = getter;
            RefObj          = obj;

            global::App.Logging.Logger.LogDebug(Support.StringTable.GetCachedString1099() + RawUrl);
            // URLs with this leading prefix carry addressing fields, which are read now. The
            // request is local when dst names this service, equals one of two fixed names, or is
            // empty.
            if (RawUrl.IndexOf(Support.StringTable.GetCachedString1100()) == 0) {
                _isForMe     = false;
                ReadRequestFields(obj);
                global::App.Logging.Logger.LogDebug(Support.StringTable.GetCachedString1101() + dst);
                if (dst == myName || dst == Support.StringTable.GetCachedString1102() || dst == Support.StringTable.GetCachedString1103() || dst.Length == 0) {
                    _isForMe = true;
                    global::App.Logging.Logger.LogDebug(Support.StringTable.GetCachedString1104() + _isForMe.ToString().ToLower());
                }
            } else {
                // Other URLs have no fields read yet, so dst stays empty. They are local when they
                // begin with a second prefix; in raw mode, when they begin with the configured raw
                // prefix; otherwise, when they equal one of two exact URLs.
                if (RawUrl.IndexOf(Support.StringTable.GetCachedString1105()) == 0) {
                    _isForMe = true;
                } else {
                    if (_rawEnabled) {
                        if (RawUrl.IndexOf(_rawBeginsWith) == 0) {
                            _isForMe = true;
                        }
                    } else {
                        if (RawUrl == Support.StringTable.GetCachedString1106()) {
                            _isForMe = true;
                        }
                        if (RawUrl == Support.StringTable.GetCachedString1107()) {
                            _isForMe = true;
                        }
                    }
                }
            }
            // Read directly through the getter; originalProtocol keeps this value for the
            // placeholder substitution below even if newHttpMethod is overridden.
            httpMethod = _interfaceGetProtocolFieldValue(obj, Support.StringTable.GetCachedString819(), Support.StringTable.GetEmpty());
            originalProtocol = httpMethod;
            newHttpMethod = httpMethod;
            IchTransactionId = ichId;
            // Routing applies only to non-local requests with a destination, which only the prefix
            // path above can produce since only ReadRequestFields sets dst. A per-destination
            // configuration key can override the outgoing method, and an unresolved address leaves
            // newdestip empty.
            if (dst.Length > 0 && _isForMe == false && _routingEnabled) {
                newHttpMethod = global::App.Logging.Config.access.GetString(dst + Support.StringTable.GetCachedString1108(), httpMethod);
                var addr = Support.StringTable.GetEmpty();
                if (TryResolveAddress(dst, ref addr)) {
                    newdestip = addr;
                } else {
                    newdestip = Support.StringTable.GetEmpty();
                }
            }
            // Requests without a destination whose URL starts with a separator are mapped: first
            // through an exact configuration key built from the path minus its leading separator,
            // then through virtual directories.
            if (dst.Length == 0 && RawUrl.StartsWith(Support.StringTable.GetUrlSeparator())) {
                if (RawUrl.Length >= 1) {
                    newdestip = global::App.Logging.Config.access.GetString(Support.StringTable.GetCachedString1109() + RawUrl.Substring(1), Support.StringTable.GetEmpty());
                    string header = Support.StringTable.GetEmpty();
                    string met    = Support.StringTable.GetEmpty();
                    if (newdestip.Length > 0) {
                        // url and vdir are the same string here, so no remainder is appended and
                        // the configured target is mapped as a whole.
                        met = MapAddress(RawUrl.Substring(1), RawUrl.Substring(1), newdestip, out header);
                        if (met.Length > 0) {
                            // The default header means a local file: the request becomes local and
                            // _file holds the path. The other recognized header yields a remote
                            // address with URL separators, and any other header leaves the
                            // configured value in newdestip.
                            if (header == Support.StringTable.GetCachedText473()) {
                                _file      = global::App.Logging.PlatformInfo.NormalizeSeparators(met);
                                _isForMe   = true;
                            } else {
                                if (header == Support.StringTable.GetCachedString1110()) {
                                    // replace dir chars in newdestip
                                    newdestip = met.Replace(Support.StringTable.GetFileSeparator(), Support.StringTable.GetUrlSeparator());
                                }
                            }
                        }
                    }
                }
                // Virtual directories are tried only when the exact key produced no address.
                if (newdestip.Length == 0) {
                    string header = Support.StringTable.GetEmpty();
                    string met    = Support.StringTable.GetEmpty();
                    met = MapVirtualDirectory(RawUrl, out header);
                    if (met.Length > 0) {
                        if (header == Support.StringTable.GetCachedText473()) {
                            _file      = global::App.Logging.PlatformInfo.NormalizeSeparators(met);
                            _isForMe   = true;
                        } else {
                            if (header == Support.StringTable.GetCachedString1110()) {
                                newdestip  = met;
                            }
                        }
                    }
                }
            }
            // Local requests from the non-prefix path have not read their fields yet; reading them
            // here lets the placeholders below use src, dst and the rest.
            if (! _fieldsRead && _isForMe) {
                ReadRequestFields(obj);
            }
            // Placeholders in the final address are filled with request values; ichId is the
            // constructor argument, also stored as IchTransactionId.
            if (newdestip.Length > 0) {
                var ruu = RawUrl;
                ReplaceToken(ref newdestip, Support.StringTable.GetCachedString1076(), ruu);
				ReplaceToken(ref newdestip, Support.StringTable.GetCachedString1077(), src);
				ReplaceToken(ref newdestip, Support.StringTable.GetCachedString1078(), dst);
                ReplaceToken(ref newdestip, Support.StringTable.GetCachedString1079(), appTrnId.ToString());
                ReplaceToken(ref newdestip, Support.StringTable.GetCachedString1111(), is_sync.ToString().ToLower());	// sync is loaded after raw url
                ReplaceToken(ref newdestip, Support.StringTable.GetCachedString1112(), originalProtocol);
                ReplaceToken(ref newdestip, Support.StringTable.GetCachedString1080(), ptparams);
                ReplaceToken(ref newdestip, Support.StringTable.GetCachedString1081(), ichId.ToString());
            }
        }

        /// <summary>
        /// One-line summary of the main request fields for logging, ending with the raw URL.
        /// </summary>
        public string BuildLogString() {
            return Support.StringTable.GetCachedString1113() + httpMethod + Support.StringTable.GetCachedString1114() + IchTransactionId.ToString() + Support.StringTable.GetCachedString1115() + src + Support.StringTable.GetCachedString1116() + dst + Support.StringTable.GetCachedString1117() + appTrnId.ToString() + Support.StringTable.GetCachedString1118() + is_sync.ToString().ToLower() + Support.StringTable.GetCachedString1119() + userid + Support.StringTable.GetCachedString1120() + se_uid + Support.StringTable.GetCachedString1121() + RawUrl;
        }
    }
}
