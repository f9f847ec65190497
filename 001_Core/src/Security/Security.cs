/*
 * Keeps a secret in a file as hex text encrypted with CtrCipher. DeriveKey must run first: it
 * hashes a seed built from its two arguments and a table string with SHA-256, then keeps the first
 * 32 characters of the hex digest as the key and the next 32 as the IV. SaveSecret encrypts the
 * secret behind a prefix from StringTable.GetString320() and writes it out. LoadSecret reads the
 * file, decrypts it, and returns the secret only when that prefix is found.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using App.Logging;
using App.Text;
using Conversions;

namespace Protocol
{
    public class SecretStore
    {
        private SHA256 _shaM;
        private string _secret = StringTable.GetString2();
        /// <summary>
        /// The starting counter given to both encryption and decryption; both sides must use the
        /// same value, or the decrypted text will not match.
        /// </summary>
        private int counter = 12973;
        private string _asciiHexKey = StringTable.GetString2();
        private string _asciiHexIv = StringTable.GetString2();

        public SecretStore()
        {
        }


        /// <summary>
        /// Copies the UTF-16 code units as raw bytes, two per character, in the machine's byte
        /// order.
        /// </summary>
        private byte[] ToUnicodeBytes(string text)
        {
            byte[] bytes = new byte[text.Length * 2];
            Buffer.BlockCopy(text.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }


        public void DeriveKey(string first, string second)
        {
            if (_shaM == null)
                _shaM = new SHA256Managed();

            // first must have at least one character and second at least two, or Substring throws
            // ArgumentOutOfRangeException.
            byte[] seed = ToUnicodeBytes(first.Substring(1) + second.Substring(2) + StringTable.GetString319());
            string hash = BinaryText.BytesToHexString(_shaM.ComputeHash(seed));

            _asciiHexKey = hash.Substring(0, 32);
            _asciiHexIv = hash.Substring(32, 32);
        }

        private void EncryptSecret(string secret)
        {
            // Get Key and IV
            byte[] apiKeyKey = BinaryText.HexToBytes(_asciiHexKey);
            byte[] apiKeyIv = BinaryText.HexToBytes(_asciiHexIv);
            byte[] outArr = null;

            CtrCipher encryption = new CtrCipher();

            encryption.SetKey(apiKeyKey);
            encryption.SetIV(apiKeyIv);
            encryption.SetCounter((uint)counter);

            // Encryption Input
            byte[] patchBytes = BinaryText.ToUtf8Bytes(StringTable.GetString320() + secret);
            int outResult = encryption.Encrypt(patchBytes, patchBytes.Length, out outArr);

            _secret = BinaryText.FormatBytesSeparated(outArr, outArr.Length, StringTable.GetString191());

            Log.WriteLine(StringTable.GetString321() + outResult + StringTable.GetString322());

            encryption.Zero();
        }

        private string DecryptSecret()
        {
            if (_secret.Length == 0)
                return StringTable.GetString2();

            // Get Key and IV
            byte[] apiKeyKey = BinaryText.HexToBytes(_asciiHexKey);
            byte[] apiKeyIv = BinaryText.HexToBytes(_asciiHexIv);

            byte[] plainBytes = null;

            string str = StringTable.GetString2();

            CtrCipher encryption = new CtrCipher();

            encryption.SetKey(apiKeyKey);
            encryption.LoadIV(apiKeyIv);
            encryption.LoadCounter((uint) counter);

            byte[] secret = BinaryText.HexToBytes(_secret);

            encryption.Decrypt(secret, secret.Length, out plainBytes);
            str = BinaryText.DecodeUtf8(plainBytes);

            encryption.Clear();

            // A wrong key or a damaged file yields text that fails this check, so the method
            // returns StringTable.GetString2() in that case; on success, the first 8 characters
            // are stripped.
            if (str.Length > 8 && str.IndexOf(StringTable.GetString320()) == 0)
            {
                str = str.Substring(8);
                return str;
            }

            return StringTable.GetString2();
        }

        /// <summary>
        /// Returns false and writes nothing for an empty secret; otherwise it overwrites the file
        /// at path.
        /// </summary>
        public bool SaveSecret(string path, string secret)
        {
            if (secret.Length == 0)
                return false;

            EncryptSecret(secret);
            File.WriteAllText(path, _secret);
            return true;
        }

        public string LoadSecret(string path)
        {
            if (File.Exists(path))
            {
                _secret = File.ReadAllText(path);
                return DecryptSecret();
            }

            return StringTable.GetString2();
        }
    }
}
