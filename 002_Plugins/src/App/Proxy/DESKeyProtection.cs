using System;
using System.Collections.Generic;
using App.Logging;
using Support;
using ProtectorKeyData = App.Logging.CipherParams;
 
namespace App.Proxy
{
   public class DesKeyProtector : KeyProtector 
   {
      //Der struct des DESKeyProtektor
      private ProtectorKeyData _kpd;
      private int position = 0;
      private System.IO.MemoryStream _msDecrypt;
      private System.Security.Cryptography.CryptoStream _csDecrypt;

      public new ProtectorKeyData GetEncryptedKey()
      {
         return _kpd;
      }

      public void SetProtectorData(ProtectorKeyData value)
      {
         _kpd = value;
      }


      public DesKeyProtector() 
      {
         System.Security.Cryptography.DESCryptoServiceProvider myDes = new System.Security.Cryptography.DESCryptoServiceProvider();
         _kpd.IV = myDes.IV;
         _kpd.key = myDes.Key;
      }

      /// <summary>
      /// Liefert das n-te Byte der entschlüsselten Schlüsselfolge
      /// </summary>
      /// <param name="ab">Index in der Schlüsselfolge.</param>
      /// <returns>n-ter byte-Wert des entschluesselten Keys.</returns>
      public override byte ReadKeyByte(int ab)
      {
         byte Key = 0;
         if (position > ab) 
         {
            // Umschlagen, noch einmal von vorne lesen...
            // d.h. alle relevanten Streams verwerfen und neu aufbauen:
            RestartCryptoStream();
         }

         // bis zur angeforderten n-ten byte fuehre weitere Decrypts aus:
         while (position <= ab) 
         {
            // nächstes Byte aus dem CryptoStream lesen
            Key = ReadNextByte() ;
            position++;
         }
         return Key;
      }

      /// <summary>
      /// Verschlüsselt eine Schlüsselfolge und stellt das kodierte Ergebnis bereit
      /// </summary>
      /// <param name="b">Die Schlüsselfolge.</param>
      /// <returns>Länge der Schlüsselfolge in kodierter Fassung.</returns>
      public override ushort StoreKeyData(byte[] b)
      {
         byte[] retValue;
         retValue = EncryptBytes(b, _kpd.key, _kpd.IV);

         _encryptedKey = new byte[retValue.Length + 17];
         // Das Ergebnis beinhaltet auch die benötigte Länge des keys.
         // führe DES-Key und IV als die ersten 8+8 byte bereits hier zurück, um einfache 
         // Speichervorgänge zu vereinfachen...
         _kpd.key.CopyTo(_encryptedKey, 0);
         _kpd.IV.CopyTo(_encryptedKey, 8);

         // Restinformationen...
         _encryptedKey[16] = (byte)b.Length;
         Array.Copy(retValue, 0, this._encryptedKey, 17, retValue.Length);
         return (ushort)(_encryptedKey.Length);
      }
      
      /// <summary>
      /// Liest das nächste entschlüsselte Byte der Schlüsselfolge.
      /// </summary>
      /// <returns>Entschlüsseltes byte Zeichen.</returns>
      public byte ReadNextByte()
      {
         byte[] ergb = new byte[1];
         _csDecrypt.Read(ergb, 0, 1);
         return ergb[0];
      }

      #region CryptoStream-Verwaltung
      /// <summary>
      /// Stößt einen Neubau der Streams an...
      /// </summary>
      private void RestartCryptoStream()
      {
         // alte Streams ordentlich schließen:
         if (_msDecrypt != null) _msDecrypt.Close();
         if (_csDecrypt != null) _csDecrypt.Close();

         // Lesereihenfolge wieder an den Start zurücksetzen...
         position = 0;

         // bewusst die verschlüsselten Daten (_encryptedKey) im Stream halten, da nur diese
         // bei Bedarf erneut entschlüsselt werden.
         _msDecrypt = new System.IO.MemoryStream(_encryptedKey);

         // Die CryptoStream-Instanzen erstellen...
         _csDecrypt = new System.Security.Cryptography.CryptoStream(
            _msDecrypt,
            new System.Security.Cryptography.DESCryptoServiceProvider().CreateDecryptor(_kpd.key, _kpd.IV),
            System.Security.Cryptography.CryptoStreamMode.Read);
      }


      public override int GetKeyLength()
      {
         return _kpd.length;
      }

      #endregion

      #region DES-Kryptographie-Funktionen

      /// <summary>
      /// Verschlüsselt den Schlüssel.
      /// </summary>
      /// <param name="objInput">Der Schlüssel.</param>
      /// <param name="key">DESKey.</param>
      /// <param name="IV">DESIV.</param>
      /// <returns>Der verschlüsselte Schlüssel als byte[].</returns>
      public static byte[] EncryptBytes(byte[] objInput,
        byte[] key, byte[] IV)
      {
         //Durchführung der symmetrischen Verschlüsselung mit DES
         try
         {
            System.IO.MemoryStream msEncrypt = new System.IO.MemoryStream();
            System.Security.Cryptography.CryptoStream csEncrypt = new System.Security.Cryptography.CryptoStream(
                msEncrypt,
                new System.Security.Cryptography.DESCryptoServiceProvider().CreateEncryptor(key, IV),
                System.Security.Cryptography.CryptoStreamMode.Write);
            csEncrypt.Write(objInput, 0, objInput.Length);
            csEncrypt.FlushFinalBlock();
            byte[] objOutput = msEncrypt.ToArray();
            csEncrypt.Close();
            msEncrypt.Close();
            return objOutput;
         }
         catch (System.Security.Cryptography.CryptographicException cEX)
         {
            System.Console.WriteLine(StringTable.GetCryptoErrorFormat(), cEX.Message);
            return null;
         }
      }
      #endregion

      public override void LoadKeyData(byte[] c)
      {
         // Schlüsseldaten kopieren:
         _kpd.key = new byte[8];
         Array.Copy(c, 0, _kpd.key, 0, 8);
         _kpd.IV = new byte[8];
         Array.Copy(c, 8, _kpd.IV, 0, 8);
         _kpd.length = c[16];
         _encryptedKey = new byte[c.Length - 17];
         Array.Copy(c, 17, this._encryptedKey, 0, c.Length - 17);
         RestartCryptoStream();
      }
   }
}
