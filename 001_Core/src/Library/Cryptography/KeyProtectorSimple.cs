/*
 * Decodes a key stored as interleaved bytes XORed with fixed constants.
 */
using System;

namespace Norvinia.Cryptography
{
    public class KeyProtectorSimple : IKeyProtector
    {
        public override void SetEncryptedData(byte[] data)
        {
            _encryptedKey = new byte[data.Length];
            Array.Copy(data, _encryptedKey, data.Length);
        }

        public override byte DecryptByte(int index)
        {
            // Indexes in the first half read odd offsets; the rest read even offsets backwards.
            // For length 8, indexes 0-3 read offsets 1, 3, 5, 7 and indexes 4-7 read 6, 4, 2, 0.
            if (index >= _encryptedKey.Length / 2)
            {
                return (byte)(_encryptedKey[(_encryptedKey.Length - 1 - index) * 2] ^ 0x65);
            }
            else
            {
                return (byte)(_encryptedKey[index * 2 + 1] ^ 0x36);
            }
        }

        public override int GetKeyLength()
        {
            return _encryptedKey.Length;
        }
    }
}
