/*
 * Base for key protectors: load an encoded key, then read its length and its bytes by index.
 */
namespace Norvinia.Cryptography
{
    public abstract class IKeyProtector
    {
        protected byte[] _encryptedKey = new byte[0];
        
        public abstract void SetEncryptedData(byte[] data);
        public abstract byte DecryptByte(int index);        
        public abstract int GetKeyLength();
    }
}
