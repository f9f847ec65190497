/*
 * Decodes a DES-encrypted key whose DES key, IV and plain length come before the ciphertext. Bytes
 * come by index from a forward-only CryptoStream: reading forward is cheap, while going back
 * rebuilds the decryptor and reads again from the start.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Norvinia.Cryptography
{
    public class KeyProtectorDES : IKeyProtector
    {
        private KeyProtectorData _keyProtectorData;

        private int _currentIndex = 0;
        private MemoryStream _ms;
        private CryptoStream _cs;

        public KeyProtectorDES()
        {
            // The random key and IV only fill the fields until SetEncryptedData replaces them.
            var desKeyDummy = DES.Create();
            _keyProtectorData.IV = desKeyDummy.IV;
            _keyProtectorData.key = desKeyDummy.Key;
        }

        public override byte DecryptByte(int index)
        {
            byte result = 0x00;
            // _currentIndex counts the bytes already consumed. After reading index 5 it is 6, so
            // asking for 3 resets and reads bytes 0 to 3, returning the fourth; asking for 5 again
            // also resets.
            if (_currentIndex > index)
            {
                ResetDecryptor();
            }

            while (_currentIndex <= index)
            {
                result = GetNext();
                _currentIndex++;
            }

            return result;
        }

        public byte GetNext()
        {
            byte[] length = new byte[1];
            _cs.Read(length, 0, 1);

            return length[0];
        }

        private void ResetDecryptor()
        {
            if (_ms != null)
            {
                _ms.Close();
            }

            if (_cs != null)
            {
                _cs.Close();
            }

            _currentIndex = 0;
            _ms = new MemoryStream(_encryptedKey);
            var des = DES.Create();
            _cs = new CryptoStream(_ms, des.CreateDecryptor(_keyProtectorData.key, _keyProtectorData.IV), CryptoStreamMode.Read);
        }

        public override int GetKeyLength()
        {
            return _keyProtectorData.length;
        }

        public override void SetEncryptedData(byte[] data)
        {
            // Payload layout: bytes 0-7 are the DES key, bytes 8-15 the IV, byte 16 the plain key
            // length (at most 255), and the ciphertext runs from byte 17 on.
            _keyProtectorData.key = new byte[8];
            Array.Copy(data, 0, _keyProtectorData.key, 0, 8);

            _keyProtectorData.IV = new byte[8];
            Array.Copy(data, 8, _keyProtectorData.IV, 0, 8);

            _keyProtectorData.length = data[16];
            _encryptedKey = new byte[data.Length - 17];
            Array.Copy(data, 17, _encryptedKey, 0, data.Length - 17);

            ResetDecryptor();
        }
    }
}
