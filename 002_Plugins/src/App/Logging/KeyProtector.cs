using System;

namespace App.Logging
{
   public abstract class KeyProtector
   {
      /// <summary>
      /// Die geheime Schlüsselfolge
      /// </summary>
      protected byte[] _encryptedKey = new byte[0];

      public byte[] GetEncryptedKey()
      {
         return _encryptedKey;
      }

      public void SetEncryptedKey(byte[] b)
      {
         _encryptedKey = b;
      }

      /// <summary>
      /// Liefert das n-te Byte der Schlüsselfolge
      /// </summary>
      /// <param name="ab">Index in der Schlüsselfolge</param>
      /// <returns>n-tes Byte aus der Schlüsselfolge</returns>
      public abstract byte ReadKeyByte(int ab);

      public abstract ushort StoreKeyData(byte[] b);

      /// <summary>
      /// Liefert die Länge der Schlüsselfolge
      /// </summary>
      /// <returns></returns>
      public abstract int GetKeyLength();

      public abstract void LoadKeyData(byte[] c);
   }
}
