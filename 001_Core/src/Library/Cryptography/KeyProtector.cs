/*
 * Parses a protected key blob, picks a DES or simple decoder by its method code, then forwards
 * length and byte reads to that decoder. A non-null blob must be set first; otherwise the decoder
 * stays null.
 */
using System;

namespace Norvinia.Cryptography
{
    public class KeyProtector
    {
        private IKeyProtector _keyProtector = null;
        private KeyProtectorMethods _keyProtectorMethod;

        public KeyProtector()
        {
        }

        public void SetEncryptedData(byte[] encryptedKey)
        {
            if (encryptedKey != null)
            {
                // The two nibbles of byte 0 must add up to a multiple of 16. For example, 0xE2
                // gives 14 + 2 = 16, and the low nibble then selects the method.
                byte method = (byte)((encryptedKey[0] >> 4) & 0x0f);
                byte methodCheck = (byte)(encryptedKey[0] & 0x0f);

                if ((method + methodCheck) % 0x10 != 0)
                {
                    throw new ArgumentException(Strings.Cryptography_BufferDoesNotContainDataToProtect);
                }

                _keyProtectorMethod =  (KeyProtectorMethods)methodCheck;
                byte[] keyBytes = null;
                // Bytes 1 and 2 are skipped. Bytes 3 and 4 give the payload length in machine byte
                // order (little-endian 0x20, 0x00 is 32), and the payload is read from offset 5,
                // so a shorter blob makes Array.Copy throw.
                ushort length = BitConverter.ToUInt16(new byte[] { encryptedKey[3], encryptedKey[4] }, 0);
                keyBytes = new byte[length];
                Array.Copy(encryptedKey, 5, keyBytes, 0, length);

                switch (_keyProtectorMethod)
                {
                    case KeyProtectorMethods.DESAlgorithm:
                        _keyProtector = new KeyProtectorDES();
                        break;
                    case KeyProtectorMethods.SimpleAlgorithm:
                        _keyProtector = new KeyProtectorSimple();
                        break;
                    default:
                        throw new ArgumentException(Strings.Cryptography_BufferDoesNotContainDataToProtect);
                }

                _keyProtector.SetEncryptedData(keyBytes);
            }
        }

        public int GetLength()
        {
            return _keyProtector.GetKeyLength();
        }

        public byte DecryptByte(int index)
        {
            return _keyProtector.DecryptByte(index);
        }
    }
}
