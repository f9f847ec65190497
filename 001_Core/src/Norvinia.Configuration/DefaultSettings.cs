namespace Norvinia.Configuration
{
    /// <summary>
    /// Names, file names and reserved tokens that FlexSettings and OSExpert work with.
    /// </summary>
    public static class DefaultSettings
    {
        // Settings files
        public const string APP_CONFIG_NAME = ".config";
        public const string APP_CONFIG_EXE_SUFIX = ".config";
        public const string APP_CONFIG_EXE_COMPLETE_NAME = "PatchR.exe.config";
        public const string APPCONFIG_XPATH_HOST = "/configuration/";
        public const string APPSETTINGS_ASM_FILTER_JSON = "appsettings.filter.json";
        public const string AVAILABLE_FLTER_SUBSETS = "trace,tracefilter,logfile";
        public const string CONFIGFILE_ATTRIBUTE = "file";
        public const string CONFIGFILE_PARAMETER = "configfile";
        public const string MAINCONFIGFILE_PARAMETER = "mainconfigfile";
        public const string CONFIURATIONDESCRIPTION_PARAMETER = "configparse";
        public const string CONFIG_PREFIX = "PATCHR_";
        public const string DEFAULT_CONFIG_PLACEHOLDER = "(command line)";
        public const string DEFAULT_JSON_CONFIG_BOX = "appSettings";
        public const string DEFAULT_JSON_FILESYSTEM_KEY = "configNode";
        public const string JSON_FILESYSTEM_KEY = "jsonnode";
        public const string JSON_ENDKEY = "jsonend";
        public const string JSON_EXTENSION = ".json";
        public const string DOT_CONFIG_LITERAL = ".config";
        public const string DOT_APPCONFIG_LITERAL = ".appconfig";
        public const string DOT_LITERAL = ".";
        public const string DOT_EXE = ".exe";
        public const string EMPTY_STRING = "";
        public const string FILESYSTEM_PREFIX = "@@";
        public const string FILE_FULL_PREFIX = "file:\\";
        public const string FILE_SHORT_PREFIX = "file:";
        public const string WIN_DRIVE_INFILENAME = "\\\\";
        public const string RUNTIME_XML_NODE = "<runtime>";
        public const string LOCALSERVER_XML = "localServer";
        public const string MONITORIZED_XML = "monitorized";

        // Keys and environment variables
        public const string BASEDIRECTORY_ENVIRONMENT = "basedirectory";
        public const string RD_VARIABLE = "rootdir";
        public const string LANCOM_KEY = "lancom";
        public const string PRODUCTIONENV_KEY = "productionenv";
        public const string PRODUCTIONENV_ENVIRONMENT = "PATCHR_PRODUCTIONENV";

        // Platforms and paths (the same texts as EnvironmentInfo's)
        public const string ON_UNIX_OS = "Unix";
        public const string ON_MACOSX_OS = "MacOSX";
        public const string ON_WINDOWS_OS = "Windows";
        public const string UNIX_OS_STRING = "unix";
        public const string TRANSLATION_OSSLASH = "/";
        public const string TRANSLATION_OSBACKSLASH = "\\";

        // Reserved tokens replaced in setting values
        public const string OSEOL_RESERVED_STRINGCODE = "%EOL%";
        public const string OSNL_RESERVED_STRINGCODE = "%NL%";
        public const string OSCR_RESERVED_STRINGCODE = "%CR%";
        public const string OSTAB_RESERVED_STRINGCODE = "%TAB%";
        public const string OSTAB_RESERVED_STRINGCODE1 = "%TAB1%";
        public const string OSTAB_RESERVED_STRINGCODE2 = "%TAB2%";
        public const string OSOR_RESERVED_STRINGCODE = "%OR%";
        public const string OSOR_RESERVED_STRINGCODE1 = "%OR1%";
        public const string OSOR_RESERVED_STRINGCODE2 = "%OR2%";
        public const string OSSPACE_RESERVED_STRINGCODE = "%SPACE%";
        public const string OSNULL_RESERVED_STRINGCODE = "%NULL%";
        public const string OSENV_RESERVED_STRINGCODE1 = "%ENV1%";
        public const string OSENV_RESERVED_STRINGCODE2 = "%ENV2%";
        public const string OSENV_RESERVED_STRINGCODE3 = "%ENV3%";
        public const string OSENV_RESERVED_STRINGCODE4 = "%ENV4%";
        public const string OSENV_RESERVED_STRINGCODE5 = "%ENV5%";
        public const string OSENV_RESERVED_STRINGCODE6 = "%ENV6%";
        public const string OSENV_RESERVED_STRINGCODE7 = "%ENV7%";
        public const string OSENV_RESERVED_STRINGCODE8 = "%ENV8%";
        public const string OSENV_RESERVED_STRINGCODE9 = "%ENV9%";
        public const string OSENV_RESERVED_STRINGCODE10 = "%ENV10%";
        public const string OSENV_RESERVED_STRINGCODE11 = "%ENV11%";
        public const string OSENV_RESERVED_STRINGCODE12 = "%ENV12%";
        public const string OSENV_RESERVED_STRINGCODE13 = "%ENV13%";
        public const string OSENV_RESERVED_STRINGCODE14 = "%ENV14%";
        public const string OSENV_RESERVED_STRINGCODE15 = "%ENV15%";
        public const string OSENV_RESERVED_STRINGCODE16 = "%ENV16%";
        public const string OSENV_RESERVED_STRINGCODE17 = "%ENV17%";
        public const string OSENV_RESERVED_STRINGCODE18 = "%ENV18%";
        public const string OSENV_RESERVED_STRINGCODE19 = "%ENV19%";
        public const string OSENV_RESERVED_STRINGCODE20 = "%ENV20%";
        public const string OSENV_RESERVED_STRINGCODE21 = "%ENV21%";
        public const string OSENV_RESERVED_STRINGCODE22 = "%ENV22%";
        public const string OSENV_RESERVED_STRINGCODE23 = "%ENV23%";
        public const string OSENV_RESERVED_STRINGCODE24 = "%ENV24%";
        public const string OSENV_RESERVED_STRINGCODE25 = "%ENV25%";
        public const string OSENV_RESERVED_STRINGCODE26 = "%ENV26%";
        public const string OSENV_RESERVED_STRINGCODE27 = "%ENV27%";
        public const string OSENV_RESERVED_STRINGCODE28 = "%ENV28%";
        public const string OSENV_RESERVED_STRINGCODE29 = "%ENV29%";
        public const string OSENV_RESERVED_STRINGCODE30 = "%ENV30%";
        public const string OSENV_RESERVED_STRINGCODE31 = "%ENV31%";
        public const string OSLANCOM_RESERVED_PREFIX_STRINGCODE = "%LANCOM%";
        public const string OSWHTEB_RESERVED_PREFIX_STRINGCODE = "%WH";
        public const string OSWH_RESERVED_PREFIX_STRINGCODE = "%WH%";
        public const string OSWHT_RESERVED_PREFIX_STRINGCODE = "%WHT%";
        public const string OSWHE_RESERVED_PREFIX_STRINGCODE = "%WHE%";
        public const string NULWB_RESERVED_PREFIX_STRINGCODE = "_";
        public const string OSPE_RESERVED_PREFIX_STRINGCODE = "%PE%";
        public const string OSDN_RESERVED_PREFIX_STRINGCODE = "%DN%";
        public const string OSRD_RESERVED_PREFIX_STRINGCODE = "%RD%";
        public const string OSUSERDIR_RESERVED_PREFIX_STRINGCODE = "%USERDIR%";

        // Trace and console messages
        public const string ENTERED_EXTERNALASM = "Reading settings file: ";
        public const string ENTERED_EXTERNALASM_IS_NULL_INITPROCESSFILESMEM = "Looking for the default settings file from: ";
        public const string ENTERED_EXTERNALASM_NON_JSON = "Reading XML settings file: ";
        public const string DEBUGCALL_TO_GETDEFCONFIG = "Default settings file candidate: ";
        public const string BEBUGCALL_TO_GETDEFCONFIG = "Local settings file candidate: ";
        public const string EXECUTING_DOT_EXE_CONFIG_HIERARCHY = "Using local settings file: ";
        public const string EXECUTING_DOT_EXE_CONFIG_HIERARCHY_STANDALONE = "Using standalone settings file";
        public const string EXECUTING_DOT_CONFIG_HIERARCHY_ASSEMBLY = "Using settings file beside the program: ";
        public const string ABSOLUTE_EXE_CONFIG_SAME_EXECUTING_ASSEMBLY = "Using standalone settings file beside the program: ";
        public const string TOTAL_FINAL_CALLING_CONFIG_FILE = "Settings file: ";
        public const string CALLING_SXS = "Section structure: ";
        public const string NULL_SECTION_XML_STRUCT = "none";
        public const string HAS_SECTION_XML_STRUCT = "set";
        public const string HTFILTER = "Filter: ";
        public const string RETRYING_CLIENT_OVERLAP = "Settings file overlaps a client file, using: ";
        public const string LOADING_JSON_FILE = "Reading JSON settings file";
        public const string EXECUTING_LOADING_JSON_FILE = "Reading JSON settings file: ";
        public const string INITIAL_JSON_ROOT_NODE_NAME = "JSON settings file: ";
        public const string ROOT_NODE_NAME_DUMP = " root node: ";
        public const string ERROR_ON_JSON_ROOT_NODE_NAME = "Cannot select the root node of JSON settings file ";
        public const string ROOT_NODE_NAME_ERROR = ": ";
        public const string PARSED_VAR_IN_ROOT_NODE_NAME = "JSON settings file: ";
        public const string ROOT_NODE_NAME = " setting: ";
        public const string ROOT_NODE_VALUE = "=";
        public const string ROOT_NODE_ERROR_PARSING_VARIABLE = "Cannot read a JSON setting: ";
        public const string INIT_XML_TO_LOAD = "Loading XML settings";
        public const string ERROR_MEESAGE = "Settings file error: ";
        public const string INIT_FILTER_PARSE_FLOW = "Reading filter file";
        public const string TESTING_FILTER_FILE = "Filter file: ";
        public const string INIT_PROCESSING_POSTCONDITIONED_FILTER = "Recording where each setting comes from";
        public const string FILTER_LOADING_ERROR_HTVERIABLE_IS_NULL = "Filter collection missing";
        public const string FILTER_LOADING_ERROR_CONFIG_COLLECTION_NULL = "Settings collection missing";
        public const string FILTER_LOADING_ERROR_ALLKEYS = "Settings collection has no keys";
        public const string LOADING_AND_FILTERING_VARIABLES = "Setting read: ";
        public const string PREPARING_RETURN = "Settings file read";
    }
}
