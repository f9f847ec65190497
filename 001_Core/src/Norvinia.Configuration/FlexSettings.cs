/*
 * Builds a merged key/value settings store from either a caller-supplied NameValueCollection or a
 * configuration file (an XML section or JSON), follows file-to-file references a bounded number of
 * times, and answers lookups with environment-variable overrides and token expansion. SetFirstNvc
 * or SetFirstNvcFromFileSystem records the first-level values and then runs RefreshEnvironment.
 * That method builds appliedNVC, the collection every lookup reads, and filteredNVC, which maps
 * each key to where it came from. Refresh redoes the merge, and the first lookup triggers it when
 * no setter ran. Get puts an environment variable over the stored value, expands reserved tokens
 * through CommonEscapes and can replace a prefixed value with a file's text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Collections.Specialized;
using System.Xml;
using System.Xml.XPath;
using System.Diagnostics;
using Norvinia.Conversions;

namespace Norvinia.Configuration
{
    /// <summary>
    /// Delegate to handle info messages
    /// </summary>
    public delegate void InfoHandler(string infoMessage);

    /// <summary>
    /// This class provides to the application code the getSetting methods, which precedence is as follows:
    /// 1. Environment variable, 
    /// 2. config file setting (can be redefined forward) 
    /// 3. default config file (app.config for dotNet apps, and ap.exe.config for other apps)
    /// </summary>
    public class FlexSettings
    {
        #region "internal typedefs"
        /// <summary>
        /// Names the XML element that holds settings (section) and the attributes read from each
        /// child element for key and value; the constructor gives appSettings, key and value. The
        /// XML loader uses section both in an XPath selection and in a tag-name search.
        /// </summary>
        public class SettingsXMLStruct
        {
            public String section;
            public String keyName;
            public String valueName;

            public SettingsXMLStruct()
            {
                section = "appSettings";
                keyName = "key";
                valueName = "value";
            }
        }

        /// <summary>
        /// Tells Refresh where to rebuild from: Configuration re-merges the stored first
        /// collection, FileSystem reloads localFileSystemFile1 from disk.
        /// </summary>
        private enum firstType
        {
            Configuration = 0,
            FileSystem = 1
        }

        #endregion "internal typedefs"

        /// <summary>
        /// Set by SetFirstNvc when the passed collection holds JSON_ENDKEY or JSON_FILESYSTEM_KEY;
        /// nothing in this class sets them back to false.
        /// </summary>
        private bool hasJsonEnd, hasJsonFilesystem;
        /// <summary>
        /// firstNVC is the first-level input and appliedNVC the merged result that lookups read.
        /// filteredNVC holds the same keys mapped to their source: a file path, or
        /// DEFAULT_CONFIG_PLACEHOLDER for keys taken from a passed collection.
        /// </summary>
        private System.Collections.Specialized.NameValueCollection firstNVC, appliedNVC, filteredNVC;

        /// <summary>
        /// The collection given to SetFirstNvc; the JSON loader reads DEFAULT_JSON_FILESYSTEM_KEY
        /// from it to override which root node of a JSON file is used.
        /// </summary>
        private System.Collections.Specialized.NameValueCollection localExternalConfig = null;
        /// <summary>
        /// Becomes true at the end of RefreshEnvironment even when nothing loaded, so IsDefined and
        /// Get refresh lazily only once. A failed load is not retried until Refresh is called.
        /// </summary>
        private bool firstInitialized;
        /// <summary>
        /// Path most recently handed to the file loader, overwritten by each load. Both nested-file
        /// walks stop following a reference equal to it, which ends a file that names itself.
        /// </summary>
        private string localFile1 = string.Empty;
        /// <summary>
        /// Merge rule for chained files: true keeps the first value seen for a key, false lets
        /// later files overwrite it. Any processed collection can change it through
        /// CONFIURATIONDESCRIPTION_PARAMETER, and the change persists for later refreshes.
        /// </summary>
        private bool localFilesAreParsed = true;
        /// <summary>
        /// File reloaded by Refresh in FileSystem mode; empty means the constructor file or the
        /// default config search.
        /// </summary>
        private string localFileSystemFile1 = string.Empty;
        private string localFileSystemFile2 = string.Empty;
        /// <summary>
        /// Starts as FileSystem, so a lookup on an instance that no setter has touched loads
        /// localFileSystemFile1. That path is empty, so the load falls to the constructor file or
        /// the default config file.
        /// </summary>
        private firstType localFirstSource = firstType.FileSystem;

        /// <summary>
        /// Parallel lists filled by ProcessNestedFiles(string). Entry i here holds the values of
        /// the i-th chained file, and entry i of localSettings holds that file's key-to-source map;
        /// RefreshEnvironment reads both with one index.
        /// </summary>
        private List<NameValueCollection> localFirstNVC = new List<NameValueCollection>(3); // maximum 3 excp followup sons
        private List<NameValueCollection> localSettings = new List<NameValueCollection>(3);
        /// <summary>
        /// Replaced by the struct given to the three-argument setters; nested file loads reuse it.
        /// </summary>
        private SettingsXMLStruct m_sxs = new SettingsXMLStruct();
        /// <summary>
        /// File from the constructor, used whenever the loader is asked for an empty or null path.
        /// </summary>
        private string m_localfile = string.Empty;


        /// <summary>
        /// Only stores the path; nothing is read until a setter runs or the first lookup triggers
        /// Refresh.
        /// </summary>
        public FlexSettings(string externalExtraConfigFile)
        {
            m_localfile = externalExtraConfigFile;
        }

        #region "public members"

        public NameValueCollection SettingCollection
        {
            get
            {
                // Returns a fresh copy of appliedNVC, empty when nothing has been applied. It does
                // not trigger a refresh and shows raw values without environment overrides or
                // token expansion, and edits to the copy do not reach the store.
                NameValueCollection tmpSettings = new NameValueCollection();

                if (appliedNVC != null)
                {
                    tmpSettings.Add(appliedNVC);
                }

                return tmpSettings;
            }
        }

        /// <summary>
        /// Initializes the settings in Configuration mode which means that the first values are taken from
        /// the passed collection instead of a file
        /// </summary>
        /// <param name="nvc"></param>
        public void SetFirstNvc(NameValueCollection nvc, SettingsXMLStruct sxs, bool parse)
        {
            // Switches to Configuration mode: the passed collection becomes the first level, sxs
            // and parse replace the stored struct and merge rule, and the merge runs at once. A
            // null collection throws at AllKeys after the first fields are already set.
            localExternalConfig = nvc;
            localFilesAreParsed = parse;

            m_sxs = sxs;

            localFirstSource = firstType.Configuration;

            // Kept by reference, but RefreshEnvironment merges into a copy made by
            // ProcessNestedFiles, so the key removals done while merging do not edit the caller's
            // collection.
            firstNVC = nvc; // must be initialized to refresh settings enviroment

            // Every passed key is marked with DEFAULT_CONFIG_PLACEHOLDER as its source; a
            // MAINCONFIGFILE redirect during the merge replaces this whole map with the loaded
            // file's map.
            filteredNVC = new NameValueCollection();

            foreach (string k in nvc.AllKeys)
            {
                if (k == DefaultSettings.JSON_ENDKEY)
                {
                    hasJsonEnd = true;
                }

                if (k == DefaultSettings.JSON_FILESYSTEM_KEY)
                {
                    hasJsonFilesystem = true;
                }

                filteredNVC.Add(k, DefaultSettings.DEFAULT_CONFIG_PLACEHOLDER);
            }

            RefreshEnvironment();
        }

        /// <summary>
        /// Reuses the struct and merge rule currently stored.
        /// </summary>
        public void SetFirstNvc(NameValueCollection nvc)
        {
            SetFirstNvc(nvc, m_sxs, localFilesAreParsed);
        }

        /// <summary>
        /// Initializes the settings in FileSystem mode which means that values will not be read from
        /// a passed collection but read first from a external config file (a accepts the multiconfig
        /// strategy with hierarchy)
        /// </summary>
        /// <param name="configFile1st"></param>
        public void SetFirstNvcFromFileSystem(string configFile1st, SettingsXMLStruct sxs, bool parse)
        {
            // Switches to FileSystem mode and loads configFile1st; an empty name selects the
            // constructor file or the default config file. The loader returns the values and,
            // through its out parameter, the key-to-file map. If nothing loads, firstNVC is null,
            // the merge leaves appliedNVC null, and lookups return their defaults.
            localFilesAreParsed = parse;
            m_sxs = sxs;

            localFileSystemFile1 = configFile1st;
            // self initialize at begin
            localFirstSource = firstType.FileSystem;

            firstNVC = ProcessFilesInMemory(sxs, configFile1st, out filteredNVC);

            RefreshEnvironment();
        }

        /// <summary>
        /// Used by Refresh; it takes the stored struct and merge rule, which a loaded file may have
        /// changed through CONFIURATIONDESCRIPTION_PARAMETER.
        /// </summary>
        public void SetFirstNvcFromFileSystem(string configFile1st)
        {
            SetFirstNvcFromFileSystem(configFile1st, m_sxs, localFilesAreParsed);
        }

        public bool IsSettingDefined(string key)
        {
            return IsDefined(key);
        }

        public bool IsDefined(string key)
        {
            // The first lookup builds the settings.
            if (!firstInitialized)
            {
                RefreshSettings();
            }

            // A key counts as defined when the environment variable CONFIG_PREFIX plus the key
            // exists or appliedNVC holds it. This applies only once some settings were applied:
            // with appliedNVC null, even a set environment variable gives false.
            if (appliedNVC != null)
            {
                if (Environment.GetEnvironmentVariable(DefaultSettings.CONFIG_PREFIX + key) != null)
                {
                    return true;
                }

                if (appliedNVC[key] != null)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Expands reserved tokens in a setting value. The fixed tokens from DefaultSettings are
        /// replaced first, in this order, with constants from StringValues. Then the tokens that
        /// need the environment are replaced with special folders, the production path, the LANCOM
        /// setting, the process directory, a base directory and the user application-data folder.
        /// Each Replace works on the whole current string, so text produced by an earlier step is
        /// seen by the later ones.
        /// </summary>
        public string CommonEscapes(string a)
        {
            // Environment replacements forwarded

            a = a.Replace(DefaultSettings.OSEOL_RESERVED_STRINGCODE, StringValues.EMPTY_STRING);
            a = a.Replace(DefaultSettings.OSNL_RESERVED_STRINGCODE, StringValues.EMPTY_STRING);
            a = a.Replace(DefaultSettings.OSCR_RESERVED_STRINGCODE, StringValues.EMPTY_STRING);

            a = a.Replace(DefaultSettings.OSTAB_RESERVED_STRINGCODE, StringValues.TAB);
            a = a.Replace(DefaultSettings.OSTAB_RESERVED_STRINGCODE1, StringValues.TAB);
            a = a.Replace(DefaultSettings.OSTAB_RESERVED_STRINGCODE2, StringValues.TAB);

            a = a.Replace(DefaultSettings.OSOR_RESERVED_STRINGCODE, StringValues.OR_S);
            a = a.Replace(DefaultSettings.OSOR_RESERVED_STRINGCODE1, StringValues.OR_S);
            a = a.Replace(DefaultSettings.OSOR_RESERVED_STRINGCODE2, StringValues.OR_S);

            a = a.Replace(DefaultSettings.OSSPACE_RESERVED_STRINGCODE, StringValues.BL);

            a = a.Replace(DefaultSettings.OSNULL_RESERVED_STRINGCODE, StringValues.NU);
            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE1, StringValues.DL);
            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE2, StringValues.DL);
            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE3, StringValues.TL);
            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE4, StringValues.CD);

            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE5, StringValues.OR_BA);

            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE6, StringValues.WI);
            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE7, StringValues.LI);
            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE8, StringValues.LX);
            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE9, StringValues.LX86);

            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE10, StringValues.MACOSX);

            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE11, StringValues.WIN);
            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE12, StringValues.WIN);
            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE13, StringValues.WIN);

            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE14, StringValues.WIN);
            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE15, StringValues.DESK);
            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE16, StringValues.DESK);
            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE23, StringValues.DESK);
            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE24, StringValues.DESK);
            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE25, StringValues.WIN);
            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE26, StringValues.DESK);
            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE27, StringValues.RESERVED_VALUE1);
            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE28, StringValues.RESERVED_VALUE2);
            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE29, StringValues.RESERVED_VALUE3);
            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE30, StringValues.RESERVED_VALUE4);
            a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE31, StringValues.RESERVED_VALUE5);

            // Any exception from the environment lookups below ends this block and keeps the
            // replacements made so far; the application-data step runs in its own try afterward.
            try
            {
                string commondatadomain = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string commonprogramsdomain = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                string programsdomain = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

                a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE17, commonprogramsdomain);
                a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE18, commonprogramsdomain);
                a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE19, commondatadomain);
                a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE20, commondatadomain);
                a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE21, programsdomain);
                a = a.Replace(DefaultSettings.OSENV_RESERVED_STRINGCODE22, programsdomain);


                // Read without escapes because GetSetting would run CommonEscapes on it again. A
                // non-empty PRODUCTIONENV_ENVIRONMENT environment variable takes precedence over
                // it.
                string processModulePath = GetNonEscapedSetting(DefaultSettings.PRODUCTIONENV_KEY,
                    DefaultSettings.EMPTY_STRING);

                string env_processModulePath = Environment.GetEnvironmentVariable(
                    DefaultSettings.PRODUCTIONENV_ENVIRONMENT);

                if ((env_processModulePath != null) && (env_processModulePath.Length > 0))
                {
                    processModulePath = env_processModulePath;
                }

                if (a.IndexOf(DefaultSettings.OSLANCOM_RESERVED_PREFIX_STRINGCODE) > -1)
                {
                    // Goes through GetSetting, so the LANCOM value is itself escaped and can be
                    // overridden by its environment variable; DOT_LITERAL is used when the key is
                    // undefined.
                    string locom = GetSetting(DefaultSettings.LANCOM_KEY, DefaultSettings.DOT_LITERAL);

                    a = a.Replace(DefaultSettings.OSLANCOM_RESERVED_PREFIX_STRINGCODE, locom);
                }

                // These three replacements run only when a production path is known and the
                // OSWHTEB token appears in the value.
                if ((processModulePath.Length > 0)
                    && (a.IndexOf(DefaultSettings.OSWHTEB_RESERVED_PREFIX_STRINGCODE) >= 0))
                {
                    // The OSWH token becomes the text before the first underscore, so 'abc_def_1'
                    // gives 'abc'. A path that starts with an underscore or has none leaves that
                    // token in place.
                    if (processModulePath.IndexOf('_') > 0)
                    {
                        a = a.Replace(DefaultSettings.OSWH_RESERVED_PREFIX_STRINGCODE,
                            processModulePath.Split('_')[0]);
                    }


                    // OSWHT gets the production path with the NULWB token removed, and OSWHE gets
                    // the full path.
                    a = a.Replace(DefaultSettings.OSWHT_RESERVED_PREFIX_STRINGCODE,
                        processModulePath.Replace(DefaultSettings.NULWB_RESERVED_PREFIX_STRINGCODE,
                            DefaultSettings.EMPTY_STRING));

                    a = a.Replace(DefaultSettings.OSWHE_RESERVED_PREFIX_STRINGCODE, processModulePath);
                }

                // With no production path the OSPE token stays in the value.
                if (a.IndexOf(DefaultSettings.OSPE_RESERVED_PREFIX_STRINGCODE) >= 0)
                {
                    if (processModulePath.Length > 0)
                    {
                        a = a.Replace(DefaultSettings.OSPE_RESERVED_PREFIX_STRINGCODE, processModulePath);
                    }
                }

                // OSDN becomes the directory of the running process's main module file.
                if (a.IndexOf(DefaultSettings.OSDN_RESERVED_PREFIX_STRINGCODE) >= 0)
                {
                    var assemblyDirectoryName = Path.GetDirectoryName(
                        Process.GetCurrentProcess().MainModule.FileName);

                    assemblyDirectoryName = Path.Combine(DefaultSettings.EMPTY_STRING, assemblyDirectoryName);

                    if (assemblyDirectoryName.Length > 0)
                    {
                        a = a.Replace(DefaultSettings.OSDN_RESERVED_PREFIX_STRINGCODE, assemblyDirectoryName);
                    }
                }

                // OSRD resolves to the BASEDIRECTORY_ENVIRONMENT setting, else RD_VARIABLE, else
                // the current directory. Both settings go through GetSetting, so environment
                // overrides apply to them.
                if (a.IndexOf(DefaultSettings.OSRD_RESERVED_PREFIX_STRINGCODE) >= 0)
                {
                    string p1 = DefaultSettings.EMPTY_STRING;

                    p1 = GetSetting(DefaultSettings.BASEDIRECTORY_ENVIRONMENT, DefaultSettings.EMPTY_STRING);
                    if (p1.Length == 0)
                    {
                        p1 = GetSetting(DefaultSettings.RD_VARIABLE, DefaultSettings.EMPTY_STRING);
                    }

                    p1 = OSExpert.AutoReplacePathCharsToRunningOS(p1);

                    if (p1.Length == 0)
                    {
                        p1 = Directory.GetCurrentDirectory();
                    }

                    if (p1.Length > 0)
                    {
                        a = a.Replace(DefaultSettings.OSRD_RESERVED_PREFIX_STRINGCODE, p1);
                        // Converts separators in the whole value, not only in the inserted
                        // directory.
                        a = OSExpert.AutoReplacePathCharsToRunningOS(a);
                    }
                }
            }
            catch (Exception)
            {
                // some environment errors
            }

            try
            {
                // OSUSERDIR becomes the user's application-data folder; a failure here leaves the
                // token in the value.
                string p2 = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString();
                a = a.Replace(DefaultSettings.OSUSERDIR_RESERVED_PREFIX_STRINGCODE, p2);
            }
            catch (Exception)
            {
                // some platform might not have application data defined
            }


            return a;
        }

        public string GetNonEscapedSetting(string key, string defaultValue)
        {
            return GetNonEscaped(key, defaultValue);
        }

        /// <summary>
        /// Returns the stored value with no token expansion and no file loading. When the key is
        /// defined only through its environment variable, appliedNVC has no entry and defaultValue
        /// is returned, not the variable's value.
        /// </summary>
        public string GetNonEscaped(string key, string defaultValue)
        {
            if (IsDefined(key))
            {
                if (appliedNVC != null)
                {
                    return appliedNVC[key] ?? defaultValue;
                }
            }

            return defaultValue;
        }


        public string GetSetting(string key, string defaultValue)
        {
            return Get(key, defaultValue);
        }

        public string Get(string key, string defaultValue)
        {
            // Resolves a key through alternatives, the stored value, the environment override,
            // token expansion and file inclusion, in that order; an unloaded store is refreshed
            // first.
            string i = key;

            string gs = defaultValue;

            if (!firstInitialized)
            {
                RefreshSettings();
            }


            // A key containing '|' lists alternatives tried left to right, and the first one that
            // IsSettingDefined accepts is read. With 'A|B' and only B defined, B is read.
            if (i.IndexOf('|') >= 0)
            {
                bool found = false;

                string[] k = i.Split('|', StringSplitOptions.None);

                for (int j = 0; ((j < k.Length) && (!found)); j++)
                {
                    if ((IsSettingDefined(k[j])) && (!found))
                    {
                        found = true;
                        i = k[j];
                    }
                }

                if (!found)
                {
                    key = k[0];
                }
            }

            gs = defaultValue;

            if (appliedNVC != null)
            {
                // The stored value is escaped here, and again below together with the other cases.
                var t = appliedNVC[i];

                if (t != null)
                {
                    gs = CommonEscapes(t);
                }

                // The environment variable CONFIG_PREFIX plus the key overrides the stored value
                // even for keys absent from the file, but only when settings were applied at all.
                var envVar = Environment.GetEnvironmentVariable(
                    DefaultSettings.CONFIG_PREFIX + i);

                if (envVar != null)
                {
                    gs = envVar;
                }
            }

            // Runs on the default and on environment values as well, so tokens in those are
            // expanded too.
            gs = CommonEscapes(gs);

            // A value that begins with FILESYSTEM_PREFIX is taken as a path after its first two
            // characters and is replaced by that file's text. A missing file leaves the prefixed
            // string as the result.
            if (gs.IndexOf(DefaultSettings.FILESYSTEM_PREFIX) == 0)
            {
                if (File.Exists(gs.Substring(2)))
                {
                    gs = File.ReadAllText(gs.Substring(2));
                }
            }

            return gs;
        }


        public bool GetBooleanSetting(string key, bool defaultValue)
        {
            return GetBool(key, defaultValue);
        }

        public bool GetBool(string key, bool defaultValue)
        {
            bool retVal = defaultValue;

            // The default travels as bool.ToString text ('True' or 'False'), so an undefined key
            // parses back to it; text that TryParseBoolean rejects also yields defaultValue.
            String value = Get(key, defaultValue.ToString());

            if (TypeConverter.TryParseBoolean(value, out retVal))
            {
                return retVal;
            }

            return defaultValue;
        }

        public void RefreshSettings()
        {
            Refresh();
        }

        public void Refresh()
        {
            // Configuration mode re-merges the stored collection without re-reading it, though the
            // files it references are loaded again. FileSystem mode also reloads the first file
            // from disk.
            if (localFirstSource == firstType.Configuration)
            {
                RefreshEnvironment();
            }
            else if (localFirstSource == firstType.FileSystem)
            {
                SetFirstNvcFromFileSystem(localFileSystemFile1);
            }
        }

        /// <summary>
        /// Refreshes the actual enviroment based on new first , use 
        /// </summary>
        private void RefreshEnvironment()
        {
            // ProcessNestedFiles(string) appends to these lists, so they are emptied before each
            // rebuild.
            localFirstNVC.Clear();
            localSettings.Clear();

            // Follows MAINCONFIGFILE_PARAMETER redirections. A redirect replaces both the values
            // and filteredNVC with those of the loaded file.
            appliedNVC = ProcessNestedFiles(firstNVC, ref filteredNVC);

            if (appliedNVC != null)
            {
                // Applies and removes the merge-rule key before the chain is read.
                ProcessInformationalSettings(ref appliedNVC);

                string configFile = string.Empty;

                // CONFIGFILE_PARAMETER names the first file of a secondary chain; it is removed so
                // that it does not show as a setting.
                if (!string.IsNullOrEmpty(appliedNVC[DefaultSettings.CONFIGFILE_PARAMETER]))
                {
                    configFile = appliedNVC[DefaultSettings.CONFIGFILE_PARAMETER];

                    appliedNVC.Remove(DefaultSettings.CONFIGFILE_PARAMETER);

                    ProcessNestedFiles(configFile);
                }
                else if (localFirstSource == firstType.Configuration)
                {
                    // Without a chain key in Configuration mode, localFile1 is set to the
                    // placeholder and an empty name is passed. The loader turns an empty name into
                    // the constructor file or the default config file, so that file can be layered
                    // under the passed collection.
                    localFile1 = DefaultSettings.DEFAULT_CONFIG_PLACEHOLDER;

                    ProcessNestedFiles(configFile);
                }

                // Merges each chained file in chain order. A key missing from appliedNVC is added
                // with its value and source, and a key already present is overwritten only when
                // localFilesAreParsed is false. Example: applied A=1 and a chained file with A=2,
                // B=3 give A=1, B=3 when the rule is true, and A=2, B=3 when it is false. c stays
                // equal to i, so localSettings is indexed in step.
                int c = 0;

                for (int i = 0; i < localFirstNVC.Count; i++)
                {
                    foreach (string j in localFirstNVC[i].AllKeys)
                    {
                        if (appliedNVC[j] != null)
                        {
                            // primary overrules secondary if not (!parse)
                            if (!localFilesAreParsed)
                            {
                                appliedNVC.Set(j, localFirstNVC[i][j]);
                                filteredNVC.Set(j, localSettings[c][j]);
                            }
                        }
                        else
                        {
                            appliedNVC.Add(j, localFirstNVC[i][j]);
                            filteredNVC.Add(j, localSettings[c][j]);
                        }
                    }

                    c += 1;
                }
            }

            firstInitialized = true;
        }

        /// <summary>
        /// True when the name starts with WIN_DRIVE_INFILENAME; both nested-file walks refuse to
        /// load such names.
        /// </summary>
        private static bool IsPotentialPath(string fname)
        {
            bool rting = false;

            if (fname.StartsWith(DefaultSettings.WIN_DRIVE_INFILENAME))
                rting = true;

            return rting;
        }

        /// <summary>
        /// This parses a NameValueCollection (from any kind of configuration file, to extract
        /// and remove from it a special parameter referring eventually config file names recursively 
        /// </summary>
        /// <param name="configCollection"></param>
        /// <returns></returns>
        private NameValueCollection ProcessNestedFiles(NameValueCollection configCollection, ref NameValueCollection htfilter)
        {
            // Follows MAINCONFIGFILE_PARAMETER, which replaces the whole collection with another
            // file's content, at most three times, and works on a copy so that removals never
            // touch the input. A reference equal to localFile1 is removed instead of loaded. A
            // potential-path name or a failed load returns null, which leaves RefreshEnvironment
            // with no applied settings. Example: the input names B, B names C, C names D; B, C and
            // D are loaded and D's reference stays in the result.
            NameValueCollection retVal = null;

            if (configCollection != null)
            {
                retVal = new NameValueCollection(configCollection);
                int i = 3; // limited nested files
                string orig = string.Empty;

                while ((retVal != null) && (!String.IsNullOrEmpty(retVal[DefaultSettings.MAINCONFIGFILE_PARAMETER]))
                       && (i > 0))
                {
                    i--;

                    orig = retVal[DefaultSettings.MAINCONFIGFILE_PARAMETER];

                    if (String.Compare(orig, localFile1) != 0)
                    {
                        if (IsPotentialPath(orig)) return null;

                        retVal = ProcessFilesInMemory(m_sxs, orig, out htfilter);
                    }
                    else
                        retVal.Remove(DefaultSettings.MAINCONFIGFILE_PARAMETER);
                }


            }

            return retVal;
        }

        /// <summary>
        /// This parses the first settings collection (from any kind of configuration file, to extract
        /// and remove from it a special parameter referring eventually additional config file names 
        /// The procedure parses and synthesizes a chain of settings classes in localSettings
        /// </summary>
        private void ProcessNestedFiles(string configFile)
        {
            // Walks the chain started by CONFIGFILE_PARAMETER, loading at most three files. Each
            // file is resolved through its own redirections, its CONFIGFILE value names the next
            // file and is removed, and its merge-rule key is applied. Its values and source map
            // are then appended in chain order. The walk ends on a null name, on a name equal to
            // the file just loaded, on a potential-path name, on a failed load or at the limit.
            NameValueCollection auxconfig = new NameValueCollection();

            int i = 3; // limited nested files

            string orig = configFile;

            while ((orig != null) && (string.Compare(orig, localFile1) != 0) && (i > 0))
            {
                i--;


                NameValueCollection htfilter;

                // A potential-path name ends the walk without loading anything.
                if (IsPotentialPath(orig))
                {
                    auxconfig = null;

                    htfilter = null;
                }
                else
                {
                    auxconfig = ProcessFilesInMemory(m_sxs, orig, out htfilter);
                }


                if (auxconfig != null)
                {
                    // Redirections inside the chained file are followed before its CONFIGFILE
                    // value is read, so the next link comes from the file the redirect reached.
                    auxconfig = ProcessNestedFiles(auxconfig, ref htfilter);

                    if ((auxconfig != null) && (!string.IsNullOrEmpty(auxconfig[DefaultSettings.CONFIGFILE_PARAMETER])))
                    {
                        orig = auxconfig[DefaultSettings.CONFIGFILE_PARAMETER];

                        auxconfig.Remove(DefaultSettings.CONFIGFILE_PARAMETER);
                    }
                    else
                    {
                        orig = null;
                    }

                    // Runs for each file before RefreshEnvironment merges anything, so the last
                    // file in the chain that carries the merge-rule key decides the rule for the
                    // whole merge.
                    ProcessInformationalSettings(ref auxconfig);

                    localFirstNVC.Add(auxconfig);
                    localSettings.Add(htfilter);
                }
                else
                {
                    orig = null;
                }
            }
        }

        private void ProcessInformationalSettings(ref NameValueCollection settings)
        {
            // Reads CONFIURATIONDESCRIPTION_PARAMETER with Convert.ToBoolean, which accepts 'true'
            // or 'false' in any letter case; a valid value becomes the shared merge rule and the
            // key is removed. An invalid value throws, the exception is swallowed, and both the
            // rule and the key stay unchanged.
            bool localFilesIteratedAreParsed = localFilesAreParsed;

            try
            {
                if (!string.IsNullOrEmpty(settings[DefaultSettings.CONFIURATIONDESCRIPTION_PARAMETER]))
                {
                    localFilesIteratedAreParsed
                        = Convert.ToBoolean(
                            settings[DefaultSettings.CONFIURATIONDESCRIPTION_PARAMETER]);

                    if (localFilesIteratedAreParsed != localFilesAreParsed)
                    {
                        localFilesAreParsed = localFilesIteratedAreParsed; // reapply status
                    }

                    settings.Remove(DefaultSettings.CONFIURATIONDESCRIPTION_PARAMETER);
                }
            }
            catch (Exception)
            {
            }
        }

        private void InvokeDebugPointMessage(string msg)
        {
        }

        /// <summary>
        /// Lets go to analyze nested files if any flag exist in the first filesystem file to be read in this
        /// init, if no file argument is given in the initalization call the default config file of the
        /// executing assembly is looked up
        /// </summary>
        /// <param name="sxs"></param>
        /// <param name="externalAssemblyConfigFile"></param>
        /// <param name="htfilter"></param>
        /// <returns></returns>
        private NameValueCollection ProcessFilesInMemory(SettingsXMLStruct sxs,
            string externalAssemblyConfigFile, out NameValueCollection htfilter)
        {
            // Loads one file into a collection and sets htfilter to a map from each loaded key to
            // the path. An empty path becomes the constructor file; if there is none, the default
            // config search runs and the method calls itself with the chosen file. Names
            // containing JSON_EXTENSION are read as JSON and other names as XML; then values from
            // a filter JSON file beside the assembly are added or override. Missing or unreadable
            // files give null.
            NameValueCollection rting = null;

            htfilter = null;

            // Records the path as given, before the constructor-file substitution below; the
            // nested walks compare against it.
            localFile1 = externalAssemblyConfigFile;

            bool isDefaultConfig = false;

            isDefaultConfig = string.IsNullOrEmpty(externalAssemblyConfigFile);

            // The constructor file stands in for an empty path, so the default search runs only
            // when neither was given.
            if (isDefaultConfig && (!string.IsNullOrEmpty(m_localfile)))
            {
                isDefaultConfig = false;
                externalAssemblyConfigFile = m_localfile;
            }

            // The default search tries, in order: the default file name with APP_CONFIG_NAME
            // swapped for APP_CONFIG_EXE_SUFIX, relative to the current directory; then
            // APP_CONFIG_EXE_COMPLETE_NAME in the current directory; then the swapped name at its
            // full default path; then APP_CONFIG_EXE_COMPLETE_NAME in the assembly directory. If
            // none of these exists, the unswapped default path is kept.
            if (isDefaultConfig)
            {
                // We may load config default files when this method is invoke with null/empty argument
                string callingConfigFile = OSExpert.GetDefaultConfigFile();

                string netfileName = callingConfigFile;

                string fberwer = callingConfigFile.Replace(Path.GetFileName(callingConfigFile),
                    Path.GetFileName(callingConfigFile).Replace(
                        DefaultSettings.APP_CONFIG_NAME, DefaultSettings.APP_CONFIG_EXE_SUFIX));

                string beberwer = Path.GetFileName(callingConfigFile).Replace(
                    DefaultSettings.APP_CONFIG_NAME, DefaultSettings.APP_CONFIG_EXE_SUFIX);

                InvokeDebugPointMessage(DefaultSettings.ENTERED_EXTERNALASM_IS_NULL_INITPROCESSFILESMEM + Directory.GetCurrentDirectory());
                InvokeDebugPointMessage(DefaultSettings.DEBUGCALL_TO_GETDEFCONFIG + fberwer);
                InvokeDebugPointMessage(DefaultSettings.BEBUGCALL_TO_GETDEFCONFIG + beberwer);

                if (File.Exists(beberwer))
                {
                    InvokeDebugPointMessage(DefaultSettings.EXECUTING_DOT_EXE_CONFIG_HIERARCHY + beberwer);

                    callingConfigFile = beberwer;
                }
                else if (File.Exists(DefaultSettings.APP_CONFIG_EXE_COMPLETE_NAME))
                {
                    InvokeDebugPointMessage(DefaultSettings.EXECUTING_DOT_EXE_CONFIG_HIERARCHY_STANDALONE);

                    callingConfigFile = DefaultSettings.APP_CONFIG_EXE_COMPLETE_NAME;
                }
                else if (File.Exists(fberwer))
                {
                    InvokeDebugPointMessage(DefaultSettings.EXECUTING_DOT_CONFIG_HIERARCHY_ASSEMBLY + fberwer);

                    callingConfigFile = fberwer;
                }
                else
                {
                    string absoluteSameAppConfigExe =
                        OSExpert.GetDefaultConfigFile(DefaultSettings.APP_CONFIG_EXE_COMPLETE_NAME);

                    if (File.Exists(absoluteSameAppConfigExe))
                    {
                        InvokeDebugPointMessage(DefaultSettings.ABSOLUTE_EXE_CONFIG_SAME_EXECUTING_ASSEMBLY +
                                                absoluteSameAppConfigExe);

                        callingConfigFile = absoluteSameAppConfigExe;
                    }
                }

                InvokeDebugPointMessage(DefaultSettings.TOTAL_FINAL_CALLING_CONFIG_FILE + callingConfigFile);
                InvokeDebugPointMessage(DefaultSettings.CALLING_SXS +
                                        (sxs == null
                                            ? DefaultSettings.NULL_SECTION_XML_STRUCT
                                            : DefaultSettings.HAS_SECTION_XML_STRUCT));
                InvokeDebugPointMessage(DefaultSettings.HTFILTER +
                                        (htfilter == null
                                            ? DefaultSettings.NULL_SECTION_XML_STRUCT
                                            : DefaultSettings.HAS_SECTION_XML_STRUCT));

                // If the chosen file's name contains DOT_CONFIG_LITERAL or DOT_APPCONFIG_LITERAL
                // after the first character, and its text contains all three markers
                // RUNTIME_XML_NODE, LOCALSERVER_XML and MONITORIZED_XML, the unswapped default
                // path is used instead.
                if (File.Exists(callingConfigFile)
                    && (callingConfigFile.IndexOf(DefaultSettings.DOT_CONFIG_LITERAL) > 0
                        || (callingConfigFile.IndexOf(DefaultSettings.DOT_APPCONFIG_LITERAL) > 0)))
                {
                    string ybbmq = File.ReadAllText(callingConfigFile);

                    if (ybbmq.IndexOf(DefaultSettings.RUNTIME_XML_NODE) > -1
                        && ybbmq.IndexOf(DefaultSettings.LOCALSERVER_XML) > -1
                        && ybbmq.IndexOf(DefaultSettings.MONITORIZED_XML) > -1)
                    {
                        // Overlapping with client
                        callingConfigFile = netfileName;

                        InvokeDebugPointMessage(DefaultSettings.RETRYING_CLIENT_OVERLAP + callingConfigFile);
                    }
                }


                // The recursive call gets a non-empty name, so it takes the branch below, and it
                // also overwrites localFile1 with the chosen file.
                rting = ProcessFilesInMemory(sxs, callingConfigFile, out htfilter);
            }
            else
            {
                InvokeDebugPointMessage(DefaultSettings.ENTERED_EXTERNALASM + externalAssemblyConfigFile);

                bool hasEntered = false;

                // JSON is chosen when the first occurrence of JSON_EXTENSION is at index 4 or
                // later.
                if (externalAssemblyConfigFile.IndexOf(DefaultSettings.JSON_EXTENSION) > 3)
                {
                    InvokeDebugPointMessage(DefaultSettings.LOADING_JSON_FILE);

                    if (File.Exists(externalAssemblyConfigFile))
                    {
                        InvokeDebugPointMessage(DefaultSettings.EXECUTING_LOADING_JSON_FILE +
                                                externalAssemblyConfigFile);

                        try
                        {
                            Hashtable htsubset = null;

                            System.Collections.Hashtable ht =
                                (System.Collections.Hashtable)FlexJsonReader.JsonDecode(
                                    System.IO.File.ReadAllText(externalAssemblyConfigFile));

                            try
                            {
                                // Root node selection, where the last applicable source wins:
                                // DEFAULT_JSON_CONFIG_BOX; then the file's own
                                // DEFAULT_JSON_FILESYSTEM_KEY value; then the same key in the
                                // collection passed to SetFirstNvc; then the environment variable
                                // CONFIG_PREFIX plus JSON_FILESYSTEM_KEY when it is non-empty.
                                string configNodeName = DefaultSettings.DEFAULT_JSON_CONFIG_BOX;

                                if (ht[DefaultSettings.DEFAULT_JSON_FILESYSTEM_KEY] != null)
                                {
                                    configNodeName =
                                        (string)ht[
                                            DefaultSettings.DEFAULT_JSON_FILESYSTEM_KEY];
                                }

                                InvokeDebugPointMessage(DefaultSettings.INITIAL_JSON_ROOT_NODE_NAME +
                                                        externalAssemblyConfigFile +
                                                        DefaultSettings.ROOT_NODE_NAME_DUMP + configNodeName);

                                if (localExternalConfig != null)
                                {
                                    if (localExternalConfig[DefaultSettings.DEFAULT_JSON_FILESYSTEM_KEY] != null)
                                    {
                                        configNodeName = localExternalConfig[DefaultSettings.DEFAULT_JSON_FILESYSTEM_KEY];
                                    }
                                }

                                string env_rootNodepath =
                                    Environment.GetEnvironmentVariable(
                                        DefaultSettings.CONFIG_PREFIX + DefaultSettings.JSON_FILESYSTEM_KEY);

                                if (!string.IsNullOrEmpty(env_rootNodepath))
                                {
                                    configNodeName = env_rootNodepath;
                                }

                                // The DEFAULT_JSON_CONFIG_BOX node is kept as a fallback set that
                                // is read after the chosen node.
                                if (ht[DefaultSettings.DEFAULT_JSON_CONFIG_BOX] != null)
                                {
                                    htsubset = (System.Collections.Hashtable)ht[
                                        (string)DefaultSettings.DEFAULT_JSON_CONFIG_BOX];
                                }

                                // If the chosen node exists, its object replaces ht; otherwise the
                                // top level of the file is used as the settings. A node that is
                                // not an object makes the cast throw, the error is written to the
                                // console, and ht stays at the top level.
                                if (ht[configNodeName] != null)
                                {
                                    System.Collections.Hashtable htssub =
                                        (System.Collections.Hashtable)ht[(string)configNodeName];

                                    if (htssub != null)
                                    {
                                        ht = htssub;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(DefaultSettings.ERROR_ON_JSON_ROOT_NODE_NAME +
                                                  externalAssemblyConfigFile + DefaultSettings.ROOT_NODE_NAME_ERROR +
                                                  e.Message);
                            }

                            if (rting == null)
                            {
                                rting = new NameValueCollection();
                            }

                            foreach (System.Collections.DictionaryEntry z in ht)
                            {
                                try
                                {
                                    string varname = (string)z.Key;
                                    // Values are stored as their ToString text; an entry that
                                    // fails is written to the console and skipped.
                                    string vvar = z.Value.ToString();

                                    InvokeDebugPointMessage(DefaultSettings.PARSED_VAR_IN_ROOT_NODE_NAME +
                                                            externalAssemblyConfigFile + DefaultSettings.ROOT_NODE_NAME +
                                                            varname + DefaultSettings.ROOT_NODE_VALUE + vvar);

                                    if (rting[varname] == null)
                                    {
                                        hasEntered = true;

                                        rting.Add(varname, vvar);
                                    }
                                    else
                                    {
                                        // Warning runtime config overrriden hiding past (ROOT_NODE_HERARCHY_OVERRIDE)
                                        rting[varname] = vvar;
                                    }
                                }

                                catch (Exception e)
                                {
                                    Console.WriteLine(DefaultSettings.ROOT_NODE_ERROR_PARSING_VARIABLE + e.Message);
                                }
                            }

                            // Fallback values fill only the keys that the chosen node lacked, and
                            // a non-string value fails the cast and is skipped.
                            if (htsubset != null)
                            {
                                foreach (System.Collections.DictionaryEntry y in htsubset)
                                {
                                    try
                                    {
                                        string varname = (string)y.Key;
                                        string vvar = (string)y.Value;

                                        if (rting[varname] == null)
                                        {
                                            InvokeDebugPointMessage(DefaultSettings.PARSED_VAR_IN_ROOT_NODE_NAME +
                                                                    externalAssemblyConfigFile + "+root node name (" +
                                                                    DefaultSettings.DEFAULT_JSON_CONFIG_BOX
                                                                    + ") parsed variable:" + varname + "=" + vvar);
                                            hasEntered = true;
                                            rting.Add(varname, vvar);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // Ignore registers overriden
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Could not be openend
                        }
                    }
                }
                else
                {
                    InvokeDebugPointMessage(DefaultSettings.ENTERED_EXTERNALASM_NON_JSON + externalAssemblyConfigFile);

                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        // External resources referenced by the document are not resolved while it
                        // loads.
                        doc.XmlResolver = null;

                        // A missing XML file raises no error and leaves rting null; load or parse
                        // failures also give null.
                        if (File.Exists(externalAssemblyConfigFile))
                        {
                            InvokeDebugPointMessage(DefaultSettings.INIT_XML_TO_LOAD);

                            hasEntered = true;

                            doc.Load(externalAssemblyConfigFile);
                            rting = ProcessFilesInMemory(doc, sxs);
                        }
                    }
                    catch (Exception exp)
                    {
                        InvokeDebugPointMessage(DefaultSettings.ERROR_MEESAGE + exp.Message);
                        rting = null;
                        htfilter = null;
                        hasEntered = false;
                    }
                }

                InvokeDebugPointMessage(DefaultSettings.INIT_FILTER_PARSE_FLOW);

                // A JSON file named APPSETTINGS_ASM_FILTER_JSON in the assembly directory can set
                // or override each name in the comma-separated AVAILABLE_FLTER_SUBSETS list, using
                // only top-level string values. If loading gave null, the indexer throws and the
                // catch skips the name, so the filter cannot create settings by itself.
                string filterAssemblyahtFilename = Path.Combine(OSExpert.GetAsmDirectoryName(),
                    DefaultSettings.APPSETTINGS_ASM_FILTER_JSON);

                InvokeDebugPointMessage(DefaultSettings.TESTING_FILTER_FILE + filterAssemblyahtFilename);

                if (File.Exists(filterAssemblyahtFilename))
                {
                    try
                    {
                        InvokeDebugPointMessage("Entered File.Exists FILTER JSON:" + filterAssemblyahtFilename);

                        Hashtable httmp =
                            (System.Collections.Hashtable)FlexJsonReader.JsonDecode(
                                System.IO.File.ReadAllText(filterAssemblyahtFilename));

                        string[] availableFilters = DefaultSettings.AVAILABLE_FLTER_SUBSETS.Split(',');

                        foreach (string varname in availableFilters)
                        {
                            try
                            {
                                string vvar = (string)httmp[varname];

                                if (vvar != null)
                                {
                                    if (rting[varname] == null)
                                    {
                                        hasEntered = true;

                                        InvokeDebugPointMessage("appending new filter variable " + varname);
                                        rting.Add(varname, vvar);
                                    }
                                    else
                                    {
                                        InvokeDebugPointMessage("overrriden global variable by subfilter " + varname);
                                        rting[varname] = vvar;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // ignore registers overriden
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // ignore filterjson open error
                    }
                }

                InvokeDebugPointMessage("END READ FILTER JSON:");

                // The source map lists every final key, filter values included, against the path
                // actually loaded, which is the constructor file when it was substituted.
                if (hasEntered && (rting != null))
                {
                    InvokeDebugPointMessage(DefaultSettings.INIT_PROCESSING_POSTCONDITIONED_FILTER);

                    htfilter = new NameValueCollection();

                    if (htfilter == null)
                    {
                        InvokeDebugPointMessage(DefaultSettings.FILTER_LOADING_ERROR_HTVERIABLE_IS_NULL);
                    }

                    if (rting == null)
                    {
                        InvokeDebugPointMessage(DefaultSettings.FILTER_LOADING_ERROR_CONFIG_COLLECTION_NULL);
                    }

                    if (rting.AllKeys == null)
                    {
                        InvokeDebugPointMessage(DefaultSettings.FILTER_LOADING_ERROR_ALLKEYS);
                    }

                    foreach (string k in rting.AllKeys)
                    {
                        InvokeDebugPointMessage(DefaultSettings.LOADING_AND_FILTERING_VARIABLES + k);

                        htfilter.Add(k, externalAssemblyConfigFile);
                    }
                }


                InvokeDebugPointMessage(DefaultSettings.PREPARING_RETURN);
            }

            return rting;
        }

        private static NameValueCollection ProcessFilesInMemory(XmlDocument doc, SettingsXMLStruct sxs)
        {
            // Reads the settings section of one XML document: entries from an included file come
            // first, then key/value children, then the section node's own attributes. A missing
            // section node, or any error other than a failing include, returns null.
            NameValueCollection rting = new NameValueCollection();

            try
            {
                XmlNode myNode = doc.SelectSingleNode(DefaultSettings.APPCONFIG_XPATH_HOST + sxs.section);

                // CONFIGFILE_ATTRIBUTE is removed from the loaded document, so it does not become
                // a setting below. When it is non-empty, it names another XML file that is parsed
                // the same way; a failing include is written to the console and skipped.
                XmlAttribute attExtraconfig = (XmlAttribute)myNode.Attributes.RemoveNamedItem(
                    DefaultSettings.CONFIGFILE_ATTRIBUTE);

                NameValueCollection retvalaux = null;

                if ((attExtraconfig != null) && (attExtraconfig.Value != null) &&
                    (attExtraconfig.Value.Length > 0))
                {
                    string myFilename = attExtraconfig.Value;

                    XmlDocument newConfigFile = new XmlDocument();
                    newConfigFile.XmlResolver = null;

                    try
                    {
                        newConfigFile.Load(myFilename);

                        retvalaux = ProcessFilesInMemory(newConfigFile, sxs);

                        if (retvalaux != null)
                            rting.Add(retvalaux);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }

                // Searches every element named like the section anywhere in the document, not only
                // the node selected above, and takes each child that has both the key and the
                // value attribute. NameValueCollection.Add joins values for a repeated key with
                // commas, so a key in both the included and the local file reads as
                // 'included,local'.
                foreach (System.Xml.XmlElement node in doc.GetElementsByTagName(sxs.section))
                {
                    foreach (System.Xml.XmlNode item in node.ChildNodes)
                    {
                        if ((item.Attributes != null) && (item.Attributes[sxs.keyName] != null)
                            && (item.Attributes[sxs.valueName] != null))
                        {
                            rting.Add(item.Attributes[sxs.keyName].Value, item.Attributes[sxs.valueName].Value);
                        }
                    }
                }

                // The remaining attributes of the section node are added as settings too.
                foreach (System.Xml.XmlAttribute attr in myNode.Attributes)
                {
                    rting.Add(attr.Name, attr.Value);
                }
            }
            catch (Exception)
            {
                rting = null;
            }

            return rting;
        }

        #endregion "private members"

        #region "default parsing methods"

        /// <summary>
        /// Returns a ushort from its configuration setting value
        /// </summary>
        /// <param name="settingValue"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static ushort GetWithDefaultValue(string settingValue, ushort defaultValue)
        {
            // Convert.ToUInt16 gives 0 for null and throws for text that is not a number in
            // 0..65535, which keeps the default: '70000' returns defaultValue, while null returns
            // 0.
            ushort rv = defaultValue;

            try
            {
                rv = Convert.ToUInt16(settingValue);
            }
            catch (Exception)
            {
                // ignore redefine defaultValue
            }

            return rv;
        }


        /// <summary>
        /// Returns whether the key is defined in the settings collection
        /// </summary>
        /// <param name="settingsCollection"></param>
        /// <param name="parameterKey"></param>
        /// <returns></returns>
        public static bool IsDictionaryKeyDefined(Dictionary<string, string> settingsCollection, string parameterKey)
        {
            // Only presence counts, even when the stored value is null.
            return settingsCollection.TryGetValue(parameterKey, out string v);
        }

        public static string GetWithDefaultValue(Dictionary<string, string> settingsCollection, string parameterKey,
            string defaultValue)
        {
            // A present key with a null value returns null, not the default.
            if (!settingsCollection.TryGetValue(parameterKey, out string rting))
            {
                return defaultValue;
            }

            return rting;
        }

        /// <summary>
		/// Gets a bool parameter from its value using 
		/// </summary>
		/// <param name="settingsCollection"></param>
		/// <param name="parameterKey"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
        public static bool GetBoolWithDefaultValue(Dictionary<string, string> settingsCollection, string parameterKey,
            bool defaultValue)
        {
            if (settingsCollection.TryGetValue(parameterKey, out string settingValue))
            {
                // A present key always goes through FlexParseBoolean; defaultValue is used only
                // for a missing key, not for unparsable text.
                return TypeConverter.FlexParseBoolean(settingValue);
            }

            return defaultValue;
        }

        public static int GetIntWithDefaultValue(Dictionary<string, string> settingsCollection, string parameterKey,
            int defaultValue)
        {
            int rting = defaultValue;

            if (settingsCollection.TryGetValue(parameterKey, out string rtingString))
            {
                // Surrounding whitespace is trimmed before parsing, and a null stored value throws
                // at Trim. The reset is needed because an out argument is assigned by the call
                // even when it fails.
                if (!TypeConverter.TryParseInt(rtingString.Trim(), out rting))
                {
                    rting = defaultValue;
                }
            }

            return rting;
        }

        public static string GetRequiredKey(Dictionary<string, string> settingsCollection, string parameterKey)
        {
            if (!settingsCollection.TryGetValue(parameterKey, out string rting))
            {
                // A missing key throws a plain Exception whose message names the key.
                throw new Exception("Cannot find expected key : " + parameterKey + " in ConfigSetting Collection.");
            }

            return rting;
        }

        #endregion "getsetting methods"
    }
}
