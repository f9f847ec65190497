using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Support;
using Ionic.Zlib;

namespace App.Logging
{
   public partial class KeyFile
   {
      #region Klassenattribute

      // Dateistand der ProtectorDatei
      private const uint VERSION    = 256; //0x100

      private const uint PROTECTOR_ID = 0x2C1; //705

      /// <summary>
      /// Puffervariable der Länge des Schlüssels...
      /// </summary>
      private int _keyLength;
      private bool _isDataCompressed = false;
      private bool _decompressWithoutKey = false;
      private bool _useFileId = false;
      private bool _passiveFileId = false;
      private bool _isValidKeyFile = false;

      /// <summary>
      /// byte[] des eigentlichen Schlüssels.
      /// </summary>
      private byte[] _cryptKey = new byte[0];

      /// <summary>
      /// byte[] des FileIds
      /// </summary>
      private byte[] _fileID = new byte[0];

      #endregion

      #region Konstruktoren

      /// <summary>
      /// Protector Handler
      /// </summary>
      public KeyFile()
      {
      }

      #endregion

      #region Eigenschaften

      /// <summary>
      /// Setzt den eigentlichen Schlüssel als Text.
      /// </summary>
      public void SetCryptKeyText(string value)
      {
         _cryptKey = HexCodec.GetBytesWithEncoding(value, Encoding.GetEncoding(StringTable.GetKeyEncodingName()));
      }
      
      /// <summary>
      /// Setzt den eigentlichen Schlüssel als byte-Folge.
      /// </summary>
      public void SetCryptKey(byte[] key)
      {
         _cryptKey = new byte[key.Length];
         Array.Copy(key, _cryptKey, key.Length);
      }

      /// <summary>
      /// Hier wird der Dateidentifikator gespeichert, der bei aktiver Verwendung <seealso cref="SetUseFileId"/>
      /// den verschlüsselten Daten vorangestellt wird.
      /// </summary>
      public void SetFileIdText(string value)
      {
         _fileID = HexCodec.GetUtf8Bytes(value);
      }

      public string GetFileIdText()
      {
         return HexCodec.DecodeUtf8Text(_fileID);
      }

      /// <summary>
      /// Aktiviert die Nutzung der FileID in der Verarbeitung.
      /// </summary>
      public void SetUseFileId(bool value)
      {
         _useFileId = value;
      }

      /// <summary>
      /// Steuert die Komprimierung der Daten durch Ionic.Zlib.
      /// Damit die Einstellung wirksam ist, muss sie vor jeder Verarbeitung definiert sein!
      /// </summary>
      public void SetDataCompressed(bool value)
      {
         _isDataCompressed = value;
      }

      /// <summary>
      /// Dekomprimiert die entschlüsselten Daten nach dem Entfernen der FileId zusätzlich.
      /// </summary>
      public void SetDecompressWithoutKey(bool value)
      {
         _decompressWithoutKey = value;
      }

      /// <summary>
      /// Übernimmt beim Entschlüsseln die FileId aus den Daten, statt sie gegen die hinterlegte FileId zu prüfen.
      /// </summary>
      public void SetPassiveFileId(bool value)
      {
         _passiveFileId = value;
      }

      /// <summary>
      /// Gibt an, ob die FileId der zuletzt entschlüsselten Daten gültig war.
      /// </summary>
      public bool GetIsValidKeyFile()
      {
         return _isValidKeyFile;
      }
      #endregion

      #region öffntl. Methoden

      /// <summary>
      /// Verschlüsselt den Textinhalt eines Streams in eine Datei.
      /// </summary>
      /// <param name="ms">Quell-Stream.</param>
      /// <param name="destFile">Zieldatei.</param>
      /// <param name="useLeased">Gibt an, ob der Schlüssel als geschützter Key über <see cref="ProtectorHeader"/> ausgewertet wird.</param>
      public void SaveFromStream(System.IO.MemoryStream ms, String destFile, bool useLeased)
      {
         StreamReader sr = new StreamReader(ms, System.Text.Encoding.UTF8);
         ms.Position = 0;
         string erg = sr.ReadToEnd();
         // Funktion leitet die Übergabe an die Core-Methode weiter...
         this.WriteEncryptedFile(HexCodec.GetUtf8Bytes(erg), destFile, useLeased);
      }

      /// <summary>
      /// Verschlüsselt eine Datei mit dem direkt gesetzten Schlüssel.
      /// </summary>
      /// <param name="source">Quelldatei.</param>
      /// <param name="destination">Zieldatei.</param>
      public void EncryptFile(string source, string destination)
      {
         EncryptFileProtected(source, destination, false);
      }

      /// <summary>
      /// Verschlüsselt eine Datei.
      /// </summary>
      /// <param name="source">Quelldatei.</param>
      /// <param name="destination">Zieldatei.</param>
      /// <param name="useLeased">Gibt an, ob der Schlüssel als geschützter Key über <see cref="ProtectorHeader"/> ausgewertet wird.</param>
      public void EncryptFileProtected(string source, string destination, bool useLeased)
      {
         byte[] input;
         try
         {
            input = FileUtil.ReadAllBytes(source);
         }
         catch (Exception e)
         {
            throw new IOException(e.Message);
         }
         WriteEncryptedFile(input, destination, useLeased);
      }

      /// <summary>
      /// Verschlüsselt ein byte-Array in eine Datei.
      /// </summary>
      /// <param name="inByteArray">Quell-byte-Array.</param>
      /// <param name="destination">Zieldatei.</param>
      /// <param name="useLeased">Gibt an, ob der Schlüssel als geschützter Key über <see cref="ProtectorHeader"/> ausgewertet wird.</param>
      public void WriteEncryptedFile(byte[] inByteArray, string destination, bool useLeased)
      {
         List<byte> encryptedData = new List<byte>();
         KeyFileHeader fileHeader;
         if (_useFileId)
         {
            foreach (byte value in _fileID)
            {
               encryptedData.Add(value);
            }
            encryptedData.Add(0x0d);
            encryptedData.Add(0x0a);
            foreach (byte value in inByteArray )
            {
               encryptedData.Add(value);
            }
            if (_isDataCompressed)
            {
               inByteArray = Compression.CompressBytes(encryptedData.ToArray());
            }
            else
            {
               inByteArray = encryptedData.ToArray();
            }
         }
         else
         {
            if (_isDataCompressed)
            {
               inByteArray = Compression.CompressBytes(inByteArray);
            }
         }

         // Header mit Kennung, Version, Datengröße, Komprimierung und FileId-Länge erzeugen...
         fileHeader = new KeyFileHeader(PROTECTOR_ID, VERSION,
            Convert.ToUInt32(inByteArray.Length), _isDataCompressed, Convert.ToUInt32(_fileID.Length));

         byte[] fileHeaderRaw = fileHeader.ToBytes();

         // To hold the binary data
         encryptedData.Clear();
         foreach (byte value in fileHeaderRaw)
         {
            encryptedData.Add(value);
         }

         // Zufallsgenerator für die Verwürfelung erzeugen...
         Random myRandom = new Random();

         //sicherstellen, dass ein gültiger Schlüssel vorhanden ist...
         int length = 0;
         ProtectorHeader myKeyProtector = null;
         if (useLeased)
         {
            // verwende eine Keydatei...
            myKeyProtector = new ProtectorHeader();
            myKeyProtector.LoadHeader(_cryptKey);
            length = myKeyProtector.GetKeyLength();
         }
         else
         {
            length = _cryptKey.Length;
         }

         int h = 0;
         byte code, salt, single;
         // die eigentliche Verschlüsselungsschleife...
         for (int index = 0; index < inByteArray.Length; index++)
         {
            // Strukturstand auf Initial-Zustand bringen:
            if (h == length) { h = 0; }

            // Byte für Byte aus dem Key in den neuen Code spiegeln
            if (useLeased)
            {
               code = myKeyProtector.GetKeyByte(h);
            }
            else
            {
               code = _cryptKey[h];
            }
            // KeyByte-Zähler one step forward...
            h++;

            // byte für byte aus der Folge lesen
            single = (byte)(inByteArray[index] ^ code);

            // ...und verwürfeln
            salt = (byte)myRandom.Next(256);
            single ^= salt;

            // ...die 'verwirrende' Mimik-Ausgabe durchführen
            // immer 1 Wert bringt 2 Werte zurück
            encryptedData.Add(salt);
            encryptedData.Add(single);
         }
         // zum Schluss noch einen CRC zum Check der Daten anhängen...
         // CRC berechnen...
         ushort plus = Checksum2.CalculateCrc(encryptedData.ToArray());
         byte[] ret = new byte[2];

         // ... und wegspeichern:
         ret = BitConverter.GetBytes(plus);
         encryptedData.Add(ret[1]);
         encryptedData.Add(ret[0]);

         // Null-Objekte anlegen und im Erfolgsfall wieder freigeben...
         FileStream fs = null;
         BinaryWriter bw = null;

         // alles bereitstellen und Datei ggf. ordentlich schließen..!
         try
         {
            fs = new FileStream(destination, FileMode.Create);
            bw = new BinaryWriter(fs);

            // daten abschliessend rausschreiben...
            foreach (byte value in encryptedData)
            {
               bw.Write(value);
            }
         }
         catch (Exception e)
         {
            throw new IOException(e.Message);
         }
         finally  // alles release´n...
         {
            if (bw != null) bw.Close();
            if (fs != null) fs.Close();
         }
      }

      /// <summary>
      /// Entschlüsselung einer Datei
      /// </summary>
      /// <param name="source">Quelldatei</param>
      /// <param name="useDefaultStringToByteConversion">Gibt an, ob der Schlüssel als geschützter Key über
      /// <see cref="ProtectorHeader"/> ausgewertet wird.</param>
      /// <returns>Entschlüsselter und ggf. wieder dekomprimierter Inhalt.</returns>
      public byte[] DecryptFile(String source, Boolean useDefaultStringToByteConversion)
      {
         byte[] input;
         try
         {
            input = FileUtil.ReadAllBytes(source, true);
         }
         catch (Exception e)
         {
            throw new IOException(e.Message);
         }
         return DecryptData(input, useDefaultStringToByteConversion);
      }

      /// <summary>
      /// Entschlüsselt ein byte[]. Die Komprimierung wird aus dem Header gelesen.
      /// </summary>
      /// <param name="source">Ein byte-Array</param>
      /// <param name="useDefaultStringToByteConversion">Gibt an, ob der Schlüssel als geschützter Key über
      /// <see cref="ProtectorHeader"/> ausgewertet wird.</param>
      /// <returns>Entschlüsselter und ggf. wieder dekomprimierter Inhalt.</returns>
      public byte[] DecryptData(byte[] source, Boolean useDefaultStringToByteConversion)
      {
         return DecryptBytes(source, useDefaultStringToByteConversion, false);
      }
      
      /// <summary>
      /// Entschlüsselung eines byte[]... 
      /// </summary>
      /// <param name="source">byte-Array.</param>
      /// <param name="useDefaultStringToByteConversion">Gibt an, ob der Schlüssel als geschützter Key über
      /// <see cref="ProtectorHeader"/> ausgewertet wird.</param>
      /// <param name="forceCompressOutputDecoding">Wird derzeit nicht ausgewertet.</param>
      /// <returns>Entschlüsselter und ggf. wieder dekomprimierter Inhalt.</returns>
      public byte[] DecryptBytes(byte[] source, Boolean useDefaultStringToByteConversion, bool forceCompressOutputDecoding)
      {
         if (source.Length < 50)
         {
            throw new KeyFileException(StringTable.GetInvalidFileText());
         }

         // den fileHeader auslesen...
         byte[] headerraw = new byte[48]; // bloß nicht auf 47 Bytes oder kleiner sitzen bleiben!...
         KeyFileHeader fileHeader=new KeyFileHeader();

         Array.Copy(source, headerraw, headerraw.Length);

         fileHeader.FromBytes(headerraw);

         // Gesamtlänge prüfen: Fileheader plus doppelte Datengröße sowie crc16
         if (((long)fileHeader.dataSize * 2 + headerraw.Length + 2) != source.Length)
         {
            throw new KeyFileException(StringTable.GetInvalidFileText());
         }

         // Prüfen, ob die Daten korrekt eingelesen wurden und auch noch korrekt lesbar sind?
         // CRC der Daten checken...
         if (!Checksum2.VerifyCrc(source))
         {
            throw new KeyFileException(StringTable.GetChecksumErrorText());
         }

         // data[bytes] follows after length of Header!
         int streamposition = 0;
         int loop;
         ProtectorHeader keyProtector = null;
         if (useDefaultStringToByteConversion)
         {
            keyProtector = new ProtectorHeader();
            keyProtector.LoadHeader(_cryptKey);
            _keyLength = keyProtector.GetKeyLength();
         }
         else
         {
            _keyLength = _cryptKey.Length;
         }
         // Lesen und Rückgabe einzelner Byte...
         loop = 0;
         streamposition = headerraw.Length;
         // Dateninhalte stehen danach im Speicher bzw. können ausgewertet werden:
         byte enByte, cipher;
         int j = 0;
         byte[] result = new byte[fileHeader.dataSize];
         while (loop < (long)fileHeader.dataSize)
         {
            enByte = source[streamposition];
            cipher = source[streamposition + 1];

            // den Daten-Chiffre austauschen/tauschen
            cipher = (byte)(cipher ^ enByte);

            // Welchen Teil aus der Shiftliste bzw.
            // dem Key nutzt man hier?!
            if (j == _keyLength) { j = 0; } // resetet den cipher);
            if (useDefaultStringToByteConversion)
            {
               enByte = keyProtector.GetKeyByte(j);
            }
            else
            {
               enByte = _cryptKey[j];
            }
            j++;

            // byte[] generieren...
            result[loop] = (byte)(cipher ^ enByte);
            loop++;
            streamposition += 2;
         }

         // ggf. ist der Datencontainer komprimiert...
         // ... dann dekomprimiere ihn auch!
         if (fileHeader.dataCompressed == 1)
         {
            try
            {
               // entpacke komprimierte Daten...
               result = Compression.DecompressBytes(result);
            }
            catch (Exception)
            {
               throw new KeyFileException(StringTable.GetDecompressErrorText());
            }
         }

         // verarbeite eine angehrängte FileId falls definiert...
         byte[] fileIdProof;

         // wenn der Schlüssel die FileID verwendet...
         if (_useFileId)
         {
            fileIdProof = new byte[fileHeader.fileIdSize];
            Array.Copy(result, 0, fileIdProof, 0, fileHeader.fileIdSize);

            // prüfe FileId gegen den im System hinterlegten FileId...
            string fileIDstring = HexCodec.DecodeUtf8Text(fileIdProof);

            // sollten die Schlüsseldaten versteckt im Felde übergegeben werden, aktiviere folgenden 
            // Schalter...
            if (_passiveFileId)
            {
               _fileID = new byte[fileIdProof.Length];
               j = 0;
               foreach (byte value in fileIdProof)
               {
                  _fileID[j] = value;
                  j++;
               }
               _isValidKeyFile = true;
            }
            // ansonsten: filId-Prüfung entgegen des Schlüsselfelds:
            else if (String.Compare(fileIDstring, HexCodec.DecodeUtf8Text(_fileID)) == 0)
            {
               _isValidKeyFile = true;
            }
            else
            {
               _isValidKeyFile = false;
            }

            // den Teil für FileId x0d x0a nicht weitergeben...
            loop = (int)fileHeader.fileIdSize + 2;
         }
         else
         {
            _isValidKeyFile = true;
            loop = 0;
         }

         byte[] retB = new byte[result.Length - loop];
         // einsortieren, wobei die FileId-Infos vorne weg fallen!
         Array.Copy(result, loop, retB, 0, result.Length - loop);
         result = retB;
         if (_decompressWithoutKey)
         {
            try
            {
               // entpacke komprimierte Daten...
               result = Compression.DecompressBytes(result);
            }
            catch (Exception)
            {
               throw new KeyFileException(StringTable.GetDecompressErrorText());
            }
         }
         return result;
      }

      public void DecryptToFile(string source, string destination, Boolean useDefaultStringToByteConversion)
      {
         byte[] result = DecryptFile(source, useDefaultStringToByteConversion);
         FileStream fs = null;
         BinaryWriter bw = null;
         try
         {
            fs = new FileStream(destination, FileMode.Create);
            bw = new BinaryWriter(fs);
            foreach (byte value in result)
            {
               bw.Write(value);
            }
         }
         catch (Exception e)
         {
            throw new IOException(e.Message);
         }
         finally
         {
            if (bw != null) bw.Close();
            if (fs != null) fs.Close();
         }
      }

      public void DecryptFileToStream(String src, ref MemoryStream ms, Boolean useDefaultStringToByteConversion)
      {
         FileStream fs = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.Read);
         try
         {
            this.DecryptStream(fs, ref ms, useDefaultStringToByteConversion);
         }
         finally
         {
            fs.Close();
         }
      }

      public void DecryptStream(Stream source, ref MemoryStream ms, Boolean useDefaultStringToByteConversion)
      {
         // Schnittstelle für Streaming implementieren...
         MemoryStream msDest= new MemoryStream();

         // Stream vorhanden?
         if (source.Length < 50)
         {
            throw new KeyFileException(StringTable.GetInvalidFileText());
         }

         // Prüfsumme stimmt nicht - Stream nicht verarbeiten...
         ushort crc = Checksum2.CalculateCrc(source, 0, source.Length - 2);
         source.Position = source.Length - 2;
         byte[] crcbytes = new byte[2];
         source.Read(crcbytes, 1, 1);
         source.Read(crcbytes, 0, 1);
         if (BitConverter.ToUInt16(crcbytes, 0) != crc)
         {
            throw new KeyFileException(StringTable.GetChecksumErrorText());
         }

         // Position des Quellstream auf den Start zurück setzen
         source.Position = 0;
         byte[] headerraw = new byte[48]; // bloß nicht auf 47 Bytes oder kleiner sitzen bleiben!...
         KeyFileHeader fileHeader;

         // Einlesen des Headers direkt vom Stream aus, i.a. 48 Bytes...
         source.Read(headerraw, 0, headerraw.Length);
         fileHeader= toProtectorFileHeader(headerraw);

         // Gesamtlänge prüfen: Fileheader plus doppelte Datengröße sowie crc16
         if (((long)fileHeader.dataSize * 2 + headerraw.Length + 2) != source.Length)
         {
            throw new KeyFileException(StringTable.GetInvalidFileText());
         }

         // data[bytes] follows after length of Headerstream!
         int streamposition = 0;
         int loop;
         ProtectorHeader keyProtector = null;
         if (useDefaultStringToByteConversion)
         {
            keyProtector = new ProtectorHeader();
            keyProtector.LoadHeader(_cryptKey);
            _keyLength = keyProtector.GetKeyLength();
         }
         else
         {
            _keyLength = _cryptKey.Length;
         }
         // Lesen und Rückgabe einzelner Byte...
         byte[] enByte = new byte[1];
         byte[] cipher = new byte[1];
         loop = 0;
         streamposition = headerraw.Length;
         int j = 0;
         // Dateninhalte stehen danach im Speicher bzw. können ausgewertet werden:
         byte code;
         MemoryStream msRaw = new MemoryStream();
         while (loop < (long)fileHeader.dataSize)
         {
            source.Read(enByte, 0, 1);
            source.Read(cipher, 0, 1);

            // den Daten-Chiffre austauschen/tauschen
            cipher[0] = (byte)(cipher[0] ^ enByte[0]);

            // Welchen Teil aus der Shiftliste bzw.
            // dem Key nutzt man hier?!
            if (j == _keyLength) { j = 0; } // resetet den cipher);
            if (useDefaultStringToByteConversion)
            {
               code = keyProtector.GetKeyByte(j);
            }
            else
            {
               code = _cryptKey[j];
            }
            j++;

            // byte[] generieren...
            msRaw.WriteByte((byte)(cipher[0] ^ code));
            loop++;
            streamposition += 2;
         }
         // Positioniere den entschlüsselten Inhalt in den MemoryStream..
         msRaw.Position = 0;

         // ggf. ist der Datencontainer komprimiert...
         if (fileHeader.dataCompressed == 1)
         {
            try
            {
               msDest = new MemoryStream(Compression.DecompressBytes(msRaw.ToArray()));
            }
            catch (Exception)
            {
               msRaw.Close();
               msDest.Close();
               throw new KeyFileException(StringTable.GetDecompressErrorText());
            }
         }
         else
         {
            msDest = msRaw;
         }
         // position des Destination-Stream nach vorne verlegen...
         msDest.Position = 0;

         // verarbeite eine angehrängte FileId falls definiert...
         byte[] fileIdProof;

         // wenn der Schlüssel die FileID verwendet...
         if (_useFileId)
         {
            fileIdProof = new byte[fileHeader.fileIdSize];
            msDest.Read(fileIdProof, 0, (int)fileHeader.fileIdSize);

            // die Trennbytes x0d x0a hinter der FileId überspringen...
            msDest.ReadByte();
            msDest.ReadByte();

            // prüfe FileId gegen den im System hinterlegten FileId...
            string fileIDstring = HexCodec.DecodeUtf8Text(fileIdProof);

            // sollten die Schlüsseldaten versteckt im Felde übergegeben werden, aktiviere folgenden 
            // Schalter...
            if (_passiveFileId)
            {
               _fileID = new byte[fileIdProof.Length];
               j = 0;
               foreach (byte value in fileIdProof)
               {
                  _fileID[j] = value;
                  j++;
               }
               _isValidKeyFile = true;
            }
            // ansonsten: filId-Prüfung entgegen des Schlüsselfelds:
            else if (String.Compare(fileIDstring, HexCodec.DecodeUtf8Text(_fileID)) == 0)
            {
               _isValidKeyFile = true;
            }
            else
            {
               _isValidKeyFile = false;
            }
         }
         else
         {
            _isValidKeyFile = true;
         }

         // und zurück stellen
         byte[] outBuffer= new byte[255];
         int len;
         while ((len = msDest.Read(outBuffer, 0, outBuffer.Length)) != 0)
            ms.Write(outBuffer, 0, len);

         msDest.Close();
         msRaw.Close();
      }
      #endregion

      #region med. Methoden

      /// <summary>
      /// Liest den Protector-Header aus einem Byte-Array und gibt diesen als Struktur wieder zurück
      /// </summary>
      /// <param name="_data">Byte-Header</param>
      /// <returns>Protectorstruktur</returns>
      private static KeyFileHeader toProtectorFileHeader(byte[] _data)
      {
         KeyFileHeader header = new KeyFileHeader();
         int size = System.Runtime.InteropServices.Marshal.SizeOf(header);
         IntPtr pnt = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
         System.Runtime.InteropServices.Marshal.Copy(_data, 0, pnt, size);
         header = (KeyFileHeader)System.Runtime.InteropServices.Marshal.PtrToStructure(pnt, header.GetType());
         System.Runtime.InteropServices.Marshal.FreeHGlobal(pnt);
         return header;
      }

      /// <summary>
      /// Header der Protector-Datei als Struktur
      /// </summary>
      private struct KeyFileHeader
      {
         #region Eigenschaften
         /// <summary>
         /// Datenidentifikationsnummer eindeutiger Art...
         /// </summary>
         public uint ProtectorId;

         /// <summary>
         /// Versions x.xx
         /// </summary>
         public uint version;

         /// <summary>
         /// Datengröße 
         /// </summary>
         public uint dataSize;

         /// <summary>
         /// Datencontainer Komprimiert?
         /// </summary>
         public uint dataCompressed;

         /// <summary>
         /// Länge der FileID...
         /// </summary>
         public uint fileIdSize;

         /// <summary>
         /// Reserviert...
         /// </summary>
         public uint reserv3;

         /// <summary>
         /// Reserviert...
         /// </summary>
         public uint reserv4;

         /// <summary>
         /// Reserviert...
         /// </summary>
         public uint reserv5;

         /// <summary>
         /// Reserviert...
         /// </summary>
         public uint reserv6;

         /// <summary>
         /// Reserviert...
         /// </summary>
         public uint reserv7;

         /// <summary>
         /// Reserviert...
         /// </summary>
         public uint reserv8;

         /// <summary>
         /// ...GesamtByte[] 48
         /// </summary>
         public uint reserv9;
         #endregion

         #region Konstruktoren
         /// <summary>
         /// Verarbeitet die Daten...
         /// </summary>
         /// <param name="pId">ProtectorId.</param>
         /// <param name="fileV">Version des Protektors bzw. der Datei-Struktur.</param>
         /// <param name="dataS">Daten-Größe.</param>
         /// <param name="isDataCompressed">Datencontainer ist komprimiert?</param>
         /// <param name="fileIdS">Größe der fileID...</param>
         public KeyFileHeader(uint pId, uint fileV, uint dataS, bool isDataCompressed, uint fileIdS)
         {
            ProtectorId = pId;
            version = fileV;
            dataSize = dataS;
            if (isDataCompressed)
            {
               dataCompressed = 1;
            }
            else
            {
               dataCompressed = 0;
            }
            fileIdSize = fileIdS;
            reserv3 = 0;
            reserv4 = 0;
            reserv5 = 0;
            reserv6 = 0;
            reserv7 = 0;
            reserv8 = 0;
            reserv9 = 0;
         }
         #endregion

         #region öffntl. Methoden
         /// <summary>
         /// Byte-Header-Struktur
         /// </summary>
         /// <returns>Header als Byte-Folge</returns>
         public byte[] ToBytes()
         {
            byte[] _data = new byte[48];
            // Kopiere einzelne Headerstuktur-Teile in den Header...
            Array.Copy(BitConverter.GetBytes(ProtectorId), 0, _data, 0, 4);
            Array.Copy(BitConverter.GetBytes(version), 0, _data, 4, 4);
            Array.Copy(BitConverter.GetBytes(dataSize), 0, _data, 8, 4);
            Array.Copy(BitConverter.GetBytes(dataCompressed), 0, _data, 12, 4);
            Array.Copy(BitConverter.GetBytes(fileIdSize), 0, _data, 16, 4);
            return _data;
         }


         public void FromBytes(byte[] _data)
         {
            byte[] tmpData = new byte[4];
            Array.Copy(_data, 0, tmpData, 0, 4);
            ProtectorId = BitConverter.ToUInt32(tmpData, 0);
            Array.Copy(_data, 4, tmpData, 0, 4);
            version = BitConverter.ToUInt32(tmpData, 0);
            Array.Copy(_data, 8, tmpData, 0, 4);
            dataSize = BitConverter.ToUInt32(tmpData, 0);
            Array.Copy(_data, 12, tmpData, 0, 4);
            dataCompressed = BitConverter.ToUInt32(tmpData, 0);
            Array.Copy(_data, 16, tmpData, 0, 4);
            fileIdSize = BitConverter.ToUInt32(tmpData, 0);
            reserv3 = 0;
            reserv4 = 0;
            reserv5 = 0;
            reserv6 = 0;
            reserv7 = 0;
            reserv8 = 0;
            reserv9 = 0;
         }
         #endregion
      }
      #endregion

      // Die ProtectorHandler-Exception
      public class KeyFileException : ApplicationException
      {
         public KeyFileException(string message) : base(message) { }
      }
   }
}
