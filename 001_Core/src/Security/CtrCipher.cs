using App.Logging;

namespace Protocol
{
    /// <summary>
    /// AES counter-mode cipher under the names SecretStore uses;
    /// the work is done by App.Logging.AesStreamCipher. The one key
    /// serves as crypto key and as counter (auxiliary) key.
    /// </summary>
    public class CtrCipher : AesStreamCipher
    {
        public void SetKey(byte[] key)
        {
            SetCryptoKey(key);
            SetEncryptAuxKey(key);
            SetDecryptAuxKey(key);
        }

        public void SetCounter(uint counter)
        {
            StartEncryption(counter);
        }

        public void LoadIV(byte[] iv)
        {
            SetIV(iv);
        }

        public void LoadCounter(uint counter)
        {
            StartDecryption(counter);
        }

        public void Zero()
        {
            EndEncryption();
        }

        public void Clear()
        {
            EndDecryption();
        }
    }
}
