using System;
using System.Collections.Generic;
using System.Text;
using App.Proxy;
using Support;
using KeyAlgorithm = App.Logging.CipherAlgorithm;

namespace App.Logging
{
   public class ProtectorHeader
   {
      private KeyAlgorithm _algorithm;
      private KeyProtector _keyProtector;

      /// <summary>
      /// Verschlüsselungsschnittstelle
      /// </summary>
      public ProtectorHeader()
      {
      }
      
      /// <summary>
      /// Initialisiert die Key-Generierung
      /// </summary>
      /// <param name="encryptedKey">Ein mit <see cref="BuildHeader"/> erzeugter verschlüsselter Key</param>
      public void LoadHeader(byte[] encryptedKey)
      {
         if (encryptedKey != null)
         {
            byte shiftEnumValue = (byte)(encryptedKey[0] >> 4);
            byte enumValue = (byte) (encryptedKey[0] & 0x0f);
            if (((shiftEnumValue + enumValue) & 0x0f) != 0)
            {
               throw new ArgumentException(StringTable.GetInvalidAlgorithmText());
            }
            _algorithm = (KeyAlgorithm)enumValue;

            byte[] data = null;
            ushort length = BitConverter.ToUInt16(new byte[] { encryptedKey[3], encryptedKey[4] }, 0);
            // generierer byte[] für restdaten mit korrekter länge:
            data = new byte[length];

            // daten kopieren
            Array.Copy(encryptedKey, 5, data, 0, length);

            // restdaten den KeyProtektoren zuweisen:
            switch (_algorithm)
            {
               case KeyAlgorithm.DESAlgorithm: _keyProtector = new DesKeyProtector();
                  break;
               case KeyAlgorithm.SimpleAlgorithm: _keyProtector = new SimpleKeyProtector();
                  break;
               default: throw new ArgumentException(StringTable.GetInvalidAlgorithmText());
            }
            _keyProtector.LoadKeyData(data);
         }
      }

      /// <summary>
      /// Länge der Schlüsselfolge
      /// <remarks>Bevor diese Funktion aufgerufen wird, sollte 
      /// <see cref="LoadHeader"/> bereits aufgerufen worden sein!</remarks>
      /// </summary>
      /// <returns>Rückgabelänge der Schlüsselfolge</returns>
      public int GetKeyLength()
      {
         return _keyProtector.GetKeyLength();
      }

      /// <summary>
      /// Zugriff auf die Schlüsselfolge
      /// <remarks>
      /// Der Index sollte im Bereich von [0;<see cref="GetKeyLength()"/>-1] liegen!
      /// </remarks>
      /// </summary>
      /// <param name="ab">Index im Array der Schlüsselfolge</param>
      /// <returns>Das entschlüsselte Byte der Schlüsselfolge</returns>
      public byte GetKeyByte(int ab)
      {
         return _keyProtector.ReadKeyByte(ab);
      }

      /// <summary>
      /// Erstellt den verschlüsselten Key samt Header zu einer byte-Folge
      /// </summary>
      /// <param name="ab">Das zu verwendende Verfahren.</param>
      /// <param name="b">Die zu schützende byte-Folge.</param>
      /// <returns>Das aufzuhebende byte[]</returns>
      /// <remarks>Siehe auch <see cref="GetKeyByte(int)"/>.</remarks>
      public byte[] BuildHeader(KeyAlgorithm ab, byte[] b)
      {
         byte[] result = null;
         // Header: 5 Bytes
         // 1. Datenbyte    = algorithmus
         // 2. + 3. Datenbyte reserv
         // 4. + 5. Datenbyte  = länge des restlichen KeyGen-Algorithmus
         byte[] encryptedKey = new byte[5];

         switch (ab)
         {
            case KeyAlgorithm.DESAlgorithm: _keyProtector = new DesKeyProtector();
               break;
            case KeyAlgorithm.SimpleAlgorithm: _keyProtector = new SimpleKeyProtector();
               break;
            default: throw new ArgumentException(StringTable.GetInvalidAlgorithmText());
         }

         //Restdaten abholen:
         ushort length = _keyProtector.StoreKeyData(b);

         // neuen Result array[] erstellen...
         result = new byte[length + 5];

         // encryptedKey header Teil 1: enumvalue einlesen, mit neuen Bits auffüllen
         encryptedKey[0] = (byte)(((byte)((-1) * (byte)ab) << 4) | ((byte)ab & 0x0f));

         // encryptedKey header Teil 2: Reserve: Zurzeit nicht verwendet!
         encryptedKey[1] = 0;

         // encryptedKey header Teil 3: Reserve: Zurzeit nicht verwendet!
         encryptedKey[2] = 0;

         // encryptedKey header Teil 4+5: Länge der restlichen Daten:
         encryptedKey[3] = BitConverter.GetBytes(length)[0];
         encryptedKey[4] = BitConverter.GetBytes(length)[1];

         // den neu erstellen array mit den eigentlich encryptedkey-Infos füllen...
         encryptedKey.CopyTo(result, 0);
         _keyProtector.GetEncryptedKey().CopyTo(result, encryptedKey.Length);
         return result;
      }
   }
}
