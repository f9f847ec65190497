using System.IO;
using App.Logging;

namespace Protocol
{
    /// <summary>
    /// KeyFile under the names FirmwareFlasher uses to read an encrypted firmware file:
    /// options 1-3 are the file id, the compression and the passive file id; the module type is the file id read.
    /// </summary>
    public class HexFileLoader : KeyFile
    {
        public void SetOption1(bool value)
        {
            SetUseFileId(value);
        }

        public void SetOption2(bool value)
        {
            SetDataCompressed(value);
        }

        public void SetOption3(bool value)
        {
            SetPassiveFileId(value);
        }

        public void Load(string source, ref MemoryStream ms, bool useProtectedKey)
        {
            DecryptFileToStream(source, ref ms, useProtectedKey);
        }

        public string GetModuleType()
        {
            return GetFileIdText();
        }
    }
}
