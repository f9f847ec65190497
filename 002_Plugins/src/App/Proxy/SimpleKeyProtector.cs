using System;
using App.Logging;
 
namespace App.Proxy
{
   public class SimpleKeyProtector : KeyProtector 
   {
      /// <summary>
      /// Initialisiert das einfachst vorstellbare Verschlüsselungverfahren, bei dem die 
      /// einzelnen Bytes umgekehrt und mit festen Werten verknüpft abgelegt werden.<p>
      /// Die Daten liegen in der Reihenfolge [X(n);Y(n);...;X(1);Y(1)] in den Datenbytes,
      /// so dass Funktion <see cref="ReadKeyByte(int)"/> entsprechend 
      /// die Bytes wieder zurückliefert.</p>
      /// </summary>
      /// <param name="encryptedKey">Auszuwertenden Folge-Bytes</param>
      public override void LoadKeyData(byte[] encryptedKey)
      {
         _encryptedKey = new byte[encryptedKey.Length];
         Array.Copy(encryptedKey, _encryptedKey, encryptedKey.Length);
      }

      /// <summary>
      /// Die Methode erzeugt ein byte an der Stelle n
      /// der Schlüsselfolge...
      /// </summary>
      /// <param name="n"></param>
      public override byte ReadKeyByte(int n)
      {
         // bestimmen, ob Byte vorne im Array oder hinten im Array stehen...
         byte retValue;
         if (n >= _encryptedKey.Length / 2)
         {
            retValue = (byte)(_encryptedKey[2 * ((_encryptedKey.Length - 1) - n)] ^ 0x65);
         }
         else
         {
            retValue = (byte)(_encryptedKey[2 * n + 1] ^ 0x36);
         }
         return retValue;
      }
      
      /// <summary>
      /// Die Methode sammelt die Eingangsdatenbytes und verstaut sie an der vorgesehenen
      /// Stelle im verschlüsselten Schlüsselarray.
      /// </summary>
      /// <param name="b">Eingangsdatenbytes</param>
      /// <returns>Länge der Daten</returns>
      public override ushort StoreKeyData(byte[] b)
      {
         _encryptedKey = new byte[b.Length];

         // Die Daten in _encryptedKey bereits in der recht
         // einfachen Verwürfelungsstruktur abstellen.
         // [X(n);Y(n);...;X(1);Y(1)]
         int i = 0, j = b.Length - 1;
         for (int k = 0; k < b.Length; k += 2)
         {
            _encryptedKey[k] = (byte)(b[j] ^ 0x65);
            if (k < b.Length - 1)
            {
               // XOR this byte with a fixed value to obfuscate the cryptic process
               _encryptedKey[k + 1] = (byte)(b[i] ^ 0x36);
            }
            j--;
            i++;
         }
         return (ushort)_encryptedKey.Length;
      }

      public override int GetKeyLength()
      {
         return _encryptedKey.Length;
      }
   }
}
