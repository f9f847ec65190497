/*
 * Shared types for a firmware update tool: the prefix and suffix strings of a firmware file with
 * the reply expected for each, a selector between the two, and numeric result codes.
 */
namespace FwUpdate
{
	public struct PrefixSuffixParams
	{
		public string Prefix;     //prefix of firmware file
        public string PrefixRes;   //response to prefix
		public string Suffix;     //suffix of firmware file
		public string SuffixRes;   //response to suffix
	}

	
	public enum SuffixPrefix
	{
		SUFFIX,                   //suffix of firmware file
		PREFIX                    //prefix of firmware file
	}

	/// <summary>
	/// Codes 0 to 16 are general outcomes, with EC_OK as 0. Codes from 1001 upward are
	/// finer-grained codes named after individual steps of the upgrade exchange.
	/// </summary>
	public enum ErrReason
	{
		EC_OK = 0,
		EC_FW_FILE_MISSING = 1,
		EC_FW_FILE_CRC = 2,
		EC_SERIAL_PORT_OPEN = 3,
		EC_PREPARE_UPGRADE = 4,
		EC_ERASEFLASH = 5,
		EC_WRITE_FW = 6,
		EC_COMPLETE_FW = 7,
		EC_WRONG_ARGUMENTS = 8,
		EC_HELP = 9,
		EC_COMPATIBILITY = 10,
		EC_DLL_MISSING = 11,
		EC_INVALID_FW_FILE = 12,
		EC_RECOVERY_NOT_NEEDED = 13,
		EC_PREFIX_HANDLING = 14,
		EC_SUFFIX_HANDLING = 15,
		EC_BLOCK_SIZE_HANDLING = 16,

		EC_PREPARE_UPGRADE_PORT_9600 = 1001,
		EC_PREPARE_UPGRADE_START_CMD = 1002,
		EC_PREPARE_UPGRADE_START_RESP = 1003,
		EC_PREPARE_UPGRADE_PORT_38400 = 1004,
		EC_PREPARE_UPGRADE_0x05_CMD = 1005,
		EC_PREPARE_UPGRADE_0x05_RESP = 1006,
		EC_PREPARE_UPGRADE_0x48_CMD = 1007,
		EC_PREPARE_UPGRADE_0x48_RESP = 1008,
		EC_WRITE_SEQ = 1009,
		EC_WRITE_SEQ_RESP = 1010,
		EC_BLOCK_COUNT = 1011,
		EC_BLOCK_WRITE = 1012,
		EC_BLOCK_WRITE_RESP = 1013,
		EC_FILE_READ = 1014,
		EC_END = 1015,
		EC_END_RESP = 1016
	}

}
