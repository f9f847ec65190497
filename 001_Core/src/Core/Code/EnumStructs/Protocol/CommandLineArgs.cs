/*
 * Constant key names for command-line options, held in a struct with no instance fields and read
 * as CommandLineArgs.NAME. The PREFIX, PREFIX_RES, SUFFIX and SUFFIX_RES keys match the four
 * AffixSet fields.
 */
namespace Protocol
{
    public struct CommandLineArgs
    {
        public const string FW_FILE_NAME = "fwfile";
        public const string CONNECTION = "connection";
        public const string LOG_FILE = "logfile";
        public const string EXIT_APP_IMMEDIATELY = "exit";
        public const string FORCE_FLASHING = "forceflash";
        public const string TRACE_MODE = "trace";
        public const string TRACE_FILTER = "tracefilter";
        public const string CMD = "cmd";
        public const string EXTRACT_FILE_ID = "id";
        public const string EXTRACT_DIR = "outdir";
        public const string EXTRACT_FILENAME = "outfile";
        public const string OEM_FLASH_SPEED = "oemflashspeed";
        public const string SELECTOR = "selector";

        /// <summary>
        /// Const strings are copied into calling assemblies at compile time, so changing one needs
        /// those assemblies rebuilt.
        /// </summary>
        public const string PREFIX = "prefix";
        public const string PREFIX_RES = "prefix_res";
        public const string SUFFIX = "suffix";
        public const string SUFFIX_RES = "suffix_res";

        public const string BLOCK_SIZE = "blocksize";
    }
}
