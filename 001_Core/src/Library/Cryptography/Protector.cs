/*
 * Decodes a protected container made of a 48-byte header, packetSize byte pairs and a 2-byte CRC.
 * Each output byte is the XOR of its pair, XORed again with a key byte cycled from KeyBytes,
 * either directly or through KeyProtector. The result may be inflated, and when UseFileId is set a
 * leading file id is either checked against the internal id or, in passive mode, copied into it,
 * readable through FileId. Set KeyBytes and the flags before calling a Decryption method; the
 * byte-array and stream forms differ in how they read the header, check the CRC and decide on
 * inflation.
 */
using Norvinia.Conversions;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Norvinia.Cryptography
{
    public class Protector
    {
        public Protector()
        {
        }

        /// <summary>
        /// Raised for a broken header, a CRC mismatch or failed inflation.
        /// </summary>
        public class DataException : ApplicationException
        {
            public DataException(string message)
                : base(message)
            {
            }
        }

        /// <summary>
        /// Length of the key cycle for the current call: the decoded key length when a KeyProtector
        /// is used, otherwise the raw KeyBytes length.
        /// </summary>
        int _xorLength;
        byte[] _xorData = new byte[0];
        byte[] _internalFileId = new byte[0];

        bool _compressData = false;
        bool _activeFileId = false;

        bool _compressEnabled = false;

        /// <summary>
        /// Result of the last file id check; it is true whenever file ids are off or passive.
        /// </summary>
        bool _receivedFileIdCorrect = false;
        bool _passiveFileId = false;

        public byte[] KeyBytes
        {
            set
            {
                // The value is copied, so later changes to the caller's array do not affect
                // decoding. With a key protector, this array holds the protected key blob rather
                // than plain key bytes.
                _xorData = new byte[value.Length];
                Array.Copy(value, _xorData, value.Length);
            }
        }

        public string FileId
        {
            get
            {
                // Holds the id captured in passive mode, or the expected id in active mode.
                return TypeConverter.BytesToString(_internalFileId);
            }
        }

        public bool UseFileId
        {
            set
            {
                _activeFileId = value;
            }
        }

        /// <summary>
        /// Only the stream Decryption overloads read this flag; the byte-array path inflates
        /// whenever the header says so.
        /// </summary>
        public bool IsDataCompressed
        {
            set
            {
                _compressEnabled = value;
            }
        }

        /// <summary>
        /// When set together with UseFileId, the received id is accepted and stored instead of
        /// compared.
        /// </summary>
        public bool PassiveFileId
        {
            set
            {
                _passiveFileId = value;
            }
        }

        /// <summary>
        /// Deszyfracja ( z obsługą kluczy szyfrujących, protectorem) danych o wadlid formacie
        /// </summary>
        /// <param name="CryptedFile">dane do deszyfracji</param>
        /// <param name="withKeyProtector">czy z protectorem</param>
        public byte[] Decryption(byte[] CryptedFile, bool withKeyProtector)
        {
            return DecryptionEx(CryptedFile, withKeyProtector, false);
        }

        public byte[] DecryptionEx(byte[] CryptedFile, bool withKeyProtector, bool withSignature)
        {
            // 50 bytes is the smallest valid container: the 48-byte header plus the 2-byte CRC,
            // with packetSize 0.
            if (CryptedFile.Length < 50)
                throw new DataException(Strings.Cryptography_CryptedDataHeaderBroken);
            
            // Nagłówek
            byte[] Header = new byte[48];

            HeaderSafeTransfer headerSafeTransfer;
            headerSafeTransfer = new HeaderSafeTransfer();
            Array.Copy(CryptedFile, Header, Header.Length);

            // StructSetter reads only offsets 0-19, in machine byte order; the reserved words are
            // set to zero, not read.
            headerSafeTransfer.StructSetter(Header);

            // Each plain byte takes two stored bytes, so the total length must be 2 × packetSize +
            // 50; packetSize 100 needs 250 bytes. The long cast keeps the doubling of a large uint
            // from wrapping.
            if (((long)headerSafeTransfer.packetSize * 2 + Header.Length + 2) != CryptedFile.Length)
                throw new DataException(Strings.Cryptography_CryptedDataHeaderBroken);

            if (!Norvinia.Cryptography.Hash.CheckCRC(CryptedFile))
                throw new DataException(Strings.Cryptography_CRCError);

            int j = 0;
            int i;
            KeyProtector _protector = null;

            // With a key protector, _xorData is parsed as a protected blob and its decoded length
            // sets the cycle; KeyProtector rejects a malformed blob with ArgumentException.
            if (withKeyProtector)
            {
                _protector = new KeyProtector();
                _protector.SetEncryptedData(_xorData);
                _xorLength = _protector.GetLength();
            }
            else
            {
                _xorLength = _xorData.Length;
            }

            // Dane
            i = 0;
            j = Header.Length;
            byte SH;
            byte SL;
            byte pom;
            int counter = 0;
            byte[] NewData = new byte[(int)headerSafeTransfer.packetSize];
            while (i < headerSafeTransfer.packetSize)
            {
                SH = CryptedFile[j];
                SL = CryptedFile[j + 1];
                // The low byte is unmasked first by its partner and then by the key byte. For
                // example, the pair 0x12, 0x57 gives 0x45, and key byte 0x41 turns that into 0x04.
                SL ^= SH;

                // The counter wraps at the key length, so with a 3-byte key the data bytes use key
                // indexes 0, 1, 2, 0, 1 and so on. With raw KeyBytes, an empty key makes the first
                // lookup throw.
                if (counter == _xorLength)
                {
                    counter = 0;
                }

                if (withKeyProtector)
                {
                    // The counter goes back to 0 after each cycle, which makes a DES protector
                    // rebuild its decryptor on every cycle.
                    pom = _protector.DecryptByte(counter);
                }
                else
                {
                    pom = _xorData[counter];
                }

                counter++;

                NewData[i] = (byte)(SL ^ pom);
                i++;
                j += 2;
            }

            // Inflation here follows the header flag alone and happens before the file id is split
            // off, so the id is part of the compressed data.
            if ((int)headerSafeTransfer.dataCompressed == 1)
            {
                try
                {
                    NewData = Compressor.Decompress(NewData);
                }
                catch (Exception)
                {
                    throw new DataException(Strings.DataCantDecompressInput);
                }
            }

            int dataHeaderSize;
            byte[] fileIdReceived;
            // The plain data starts with dataIdSize id bytes followed by two skipped bytes, hence
            // the dataIdSize + 2 offset below; with a 6-byte id, the payload starts at byte 8.
            if (_activeFileId == true)
            {
                fileIdReceived = new byte[(int)headerSafeTransfer.dataIdSize];
                Array.Copy(NewData, 0, fileIdReceived, 0, (int)headerSafeTransfer.dataIdSize);
                string receivedFileId = TypeConverter.BytesToString(fileIdReceived);
                // Passive mode adopts the received id, so FileId reports it afterwards.
                if (_passiveFileId == true)
                {
                    _internalFileId = new byte[fileIdReceived.Length];
                    i = 0;
                    foreach (byte B in fileIdReceived)
                    {
                        _internalFileId[i] = B;
                        i++;
                    }
                    _receivedFileIdCorrect = true;
                }
                else
                {
                    // Active mode compares the string forms of the received and internal ids. A
                    // mismatch only clears the flag, and the data is still returned.
                    if (String.Compare(receivedFileId, TypeConverter.BytesToString(_internalFileId)) == 0)
                    {
                        _receivedFileIdCorrect = true;
                    }
                    else
                    {
                        _receivedFileIdCorrect = false;
                    }
                }
                dataHeaderSize = (int)headerSafeTransfer.dataIdSize + 2;
            }
            else
            {
                _receivedFileIdCorrect = true;
                dataHeaderSize = 0;
            }

            // sprawdzenie czy plyta ma skompresowane dane

            byte[] Data = new byte[NewData.Length - dataHeaderSize];
            Array.Copy(NewData, dataHeaderSize, Data, 0, NewData.Length - dataHeaderSize);
            if (_compressData)
            {
                try
                {
                    Data = Compressor.Decompress(Data);
                }
                catch (Exception)
                {
                    throw new DataException(Strings.DataCantDecompressInput);
                }
            }

            return Data;
        }

        /// <summary>
        /// Opens the file for shared reading and closes it even when decoding throws; the decoded
        /// output goes into MSStream.
        /// </summary>
        public void Decryption(string CryptedFile, ref MemoryStream MSStream, bool withKeyProtector)
        {
            FileStream fsInput = new FileStream(CryptedFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            try
            {
                Decryption(fsInput, ref MSStream, withKeyProtector);
            }
            finally
            {
                fsInput.Close();
            }
        }

        /// <summary>
        /// The input stream must be seekable, since Length and Position are used. Decoded bytes are
        /// appended to MSStream at its current position, and the position is left after the written
        /// data.
        /// </summary>
        public void Decryption(Stream CryptedFile, ref MemoryStream MSStream, bool withKeyProtector)
        {
            MemoryStream[] msArray = new MemoryStream[2];
            msArray[1] = new MemoryStream();

            if (CryptedFile.Length < 50L)
                throw new DataException(Strings.Cryptography_CryptedDataHeaderBroken);

            // The CRC covers every byte except the last two, which hold the stored CRC. Those two
            // are swapped into CRCData so that BitConverter, on a little-endian platform, reads
            // the first of them as the high byte.
            ushort CRC = Hash.CountProtectorCRC(CryptedFile, 0, CryptedFile.Length - 2);
            CryptedFile.Position = CryptedFile.Length - 2;
            byte[] CRCData = new byte[2];
            CryptedFile.Read(CRCData, 1, 1);
            CryptedFile.Read(CRCData, 0, 1);

            if (BitConverter.ToUInt16(CRCData, 0) != CRC)
            {
                throw new DataException(Strings.Cryptography_CRCError);
            }
            CryptedFile.Position = 0;

            // Nagłówek
            byte[] Header = new byte[48];

            HeaderSafeTransfer headerSafeTransfer;
            headerSafeTransfer = new HeaderSafeTransfer();
            CryptedFile.Read(Header, 0, Header.Length);

            // This path maps the header by marshalling, which fills all twelve fields, the
            // reserved ones included.
            headerSafeTransfer = StructGetter(Header);

            if (((long)headerSafeTransfer.packetSize * 2 + Header.Length + 2) != CryptedFile.Length)
                throw new DataException(Strings.Cryptography_CryptedDataHeaderBroken);

            int j = 0;
            int i;
            KeyProtector _protector = null;

            if (withKeyProtector)
            {
                _protector = new KeyProtector();
                _protector.SetEncryptedData(_xorData);
                _xorLength = _protector.GetLength();
            }
            else
            {
                _xorLength = _xorData.Length;
            }

            // Dane
            byte[] SHB = new byte[1];
            byte[] SLB = new byte[1];
            i = 0;
            j = Header.Length;
            byte pom;
            int counter = 0;

            // The output is built in memory before inflation; the loop works like the byte-array
            // path but reads the pairs one after another from the stream.
            msArray[0] = new MemoryStream();
            while (i < headerSafeTransfer.packetSize)
            {
                CryptedFile.Read(SHB, 0, 1);
                CryptedFile.Read(SLB, 0, 1);
                SLB[0] = (byte)(SLB[0] ^ SHB[0]);

                if (counter == _xorLength)
                {
                    counter = 0;
                }

                if (withKeyProtector)
                {

                    pom = _protector.DecryptByte(counter);
                }
                else
                {
                    pom = _xorData[counter];
                }
                counter++;
                msArray[0].WriteByte((byte)(SLB[0] ^ pom));
                i++;
                j += 2;
            }

            msArray[0].Position = 0;
            // Unlike the byte-array path, inflation needs both the header flag and
            // IsDataCompressed; otherwise the decoded stream is used as it is, and msArray[1]
            // refers to the same stream as msArray[0].
            if ((int)headerSafeTransfer.dataCompressed == 1 && _compressEnabled == true)
            {
                try
                {
                    msArray[1] = Compressor.Decompress(msArray[0]);
                }
                catch (Exception)
                {
                    // Both streams are closed before the exception is thrown, so a failed
                    // inflation leaves no buffers open.
                    msArray[0].Close();
                    msArray[1].Close();
                    throw new DataException(Strings.DataCantDecompressInput);
                }
            }
            else
            {
                msArray[1] = msArray[0];
            }
            msArray[1].Position = 0;

            byte[] fileIdReceived;
            if (_activeFileId == true)
            {
                fileIdReceived = new byte[(int)headerSafeTransfer.dataIdSize];
                msArray[1].Read(fileIdReceived, 0, (int)headerSafeTransfer.dataIdSize);
                msArray[1].ReadByte(); // Read IdSize / Discard it
                msArray[1].ReadByte(); // Read IdSize / Discard it
                string receivedFileId = TypeConverter.BytesToString(fileIdReceived);

                if (_passiveFileId == true)
                {
                    _internalFileId = new byte[fileIdReceived.Length];
                    i = 0;
                    foreach (byte B in fileIdReceived)
                    {   
                        _internalFileId[i] = B;
                        i++;
                    }
                    _receivedFileIdCorrect = true;
                }
                else
                {
                    if (String.Compare(receivedFileId, TypeConverter.BytesToString(_internalFileId)) == 0)
                    {
                        _receivedFileIdCorrect = true;
                    }
                    else
                    {
                        _receivedFileIdCorrect = false;
                    }
                }
            }
            else
            {
                _receivedFileIdCorrect = true;
            }

            // Copies the rest of the decoded data, meaning the payload after any id prefix, into
            // MSStream in 255-byte chunks.
            byte[] buffer = new byte[255];
            int iTemp;
            while ((iTemp = msArray[1].Read(buffer, 0, buffer.Length)) != 0)
            {
                MSStream.Write(buffer, 0, iTemp);
            }

            msArray[1].Close();
            msArray[0].Close();
        }

        /// <summary>
        /// Odczyt struktury nagłówka
        /// </summary>
        static private HeaderSafeTransfer StructGetter(byte[] stream)
        {
            HeaderSafeTransfer headerSafeTransfer;
            headerSafeTransfer = new HeaderSafeTransfer();
            // Marshal.SizeOf gives 48 for twelve uint fields in the default sequential layout,
            // which matches the header length; a shorter array makes Marshal.Copy throw.
            int size = Marshal.SizeOf(headerSafeTransfer);
            IntPtr ptr = Marshal.AllocHGlobal(size);
            Marshal.Copy(stream, 0, ptr, size);

            headerSafeTransfer = (HeaderSafeTransfer)Marshal.PtrToStructure(ptr, headerSafeTransfer.GetType());
            Marshal.FreeHGlobal(ptr);
            return headerSafeTransfer;
        }

        /// <summary>
        /// Twelve 32-bit words make up the 48-byte header. packetSize counts the decoded bytes,
        /// dataCompressed is 1 for inflated data, and dataIdSize is the length of the file id.
        /// </summary>
        private struct HeaderSafeTransfer
        {
            public uint headerField0;
            public uint headerField1;
            public uint packetSize;
            public uint dataCompressed;
            public uint dataIdSize;
            public uint reserved1;
            public uint reserved2;
            public uint reserved3;
            public uint reserved4;
            public uint reserved5;
            public uint reserved6;
            public uint reserved7;

            public void StructSetter(byte[] header)
            {
                byte[] value = new byte[4];

                Array.Copy(header, 0, value, 0, 4);
                headerField0 = BitConverter.ToUInt32(value, 0);

                Array.Copy(header, 4, value, 0, 4);
                headerField1 = BitConverter.ToUInt32(value, 0);

                Array.Copy(header, 8, value, 0, 4);
                packetSize = BitConverter.ToUInt32(value, 0);

                Array.Copy(header, 12, value, 0, 4);
                dataCompressed = BitConverter.ToUInt32(value, 0);

                Array.Copy(header, 16, value, 0, 4);
                dataIdSize = BitConverter.ToUInt32(value, 0);

                reserved1 = 0;
                reserved2 = 0;
                reserved3 = 0;
                reserved4 = 0;
                reserved5 = 0;
                reserved6 = 0;
                reserved7 = 0;
            }
        }
    }
}
