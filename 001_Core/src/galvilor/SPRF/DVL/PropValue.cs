namespace App.Logging {
    
    
    using System;
    using System.Collections.Generic;
    using enu = App.Logging.ValueBase.DataType;
    using Conversions;
    using App.Text;

    /// <summary>
    /// Класс свойства как DomainObject
    /// </summary>
    public abstract class ValueBase
    {
        #region Enums
        /// <summary>
        /// Тип свойства
        /// </summary>
        public enum DataType {
            /// <summary>
            /// Тип свойства не установлен
            /// </summary>
            NONE,
            /// <summary>
            /// 1-байтовое целое число без знака
            /// </summary>
            UINT8,
            /// <summary>
            /// 2-байтовое целое число без знака
            /// </summary>
            UINT16,
            /// <summary>
            /// 4-байтовое целое число без знака
            /// </summary>
            UINT32,
            /// <summary>
            /// 8-байтовое целое число без знака
            /// </summary>
            UINT64,
            /// <summary>
            /// Булево
            /// </summary>
            BOOLEAN,
            /// <summary>
            /// 1-байтовое целое число со знаком
            /// </summary>
            Int8,
            /// <summary>
            /// 2-байтовое целое число со знаком
            /// </summary>
            Int16,
            /// <summary>
            /// 4-байтовое целое число со знаком
            /// </summary>
            Int32,
            /// <summary>
            /// 2-байтовое целое без знака в виде 16-ричного числа (два байта всегда)
            /// </summary>
            WORD,
            /// <summary>
            /// Строка
            /// </summary>
            STRING,
            /// <summary>
            /// Запись о качестве связи типа RSSI_RECORD_TYPE_1
            /// </summary>
            RSSI_RECORD_TYPE_1,
            /// <summary>
            /// Запись о качестве связи типа RSSI_RECORD_TYPE_2
            /// </summary>
            RSSI_RECORD_TYPE_2,
            /// <summary>
            /// Один байт
            /// </summary>
            BYTE,
            /// <summary>
            /// Непосредственный маршрут
            /// </summary>
            VIRTUAL_ROUTE,
            /// <summary>
            /// Предписанный маршрут
            /// </summary>
            SOURCE_ROUTE,
            /// <summary>
            /// Список идентификаторов
            /// </summary>
            IDENTIFIER_LIST,
            /// <summary>
            /// Дата
            /// </summary>
            DATE,
            /// <summary>
            /// Дата + Время
            /// </summary>
            DATETIME,
            /// <summary>
            /// Биты тревоги/диагностики версия 1
            /// </summary>
            ALARM_BITS_1,
            /// <summary>
            /// Диагностическое сообщение версия 1 (это меню)
            /// </summary>
            DIAGNOSTICS_MESSAGE_1,
            /// <summary>
            /// Значения калибровки уровня радиосигнала
            /// </summary>
            RSSI_CALIBRATION_VALUES,
            /// <summary>
            /// Допустимые действия роутера
            /// </summary>
            Access1,
            /// <summary>
            /// Имя файла пакетного фильтра
            /// </summary>
            PACKET_FILTER_NAME,
            /// <summary>
            /// Заголовок пакетного фильтра
            /// </summary>
            PACKET_FILTER_HEADER,
            /// <summary>
            /// Строковое представление пакетного фильтра
            /// </summary>
            PACKET_FILTER_LINES,
            /// <summary>
            /// Смешанная строка (hex/rewrite)
            /// </summary>
            MIXED_STRING,
            /// <summary>
            /// Расширенный фильтр
            /// </summary>
            PACKET_FILTER_EX,
            /// <summary>
            /// Массив;
            /// </summary>
            ARRAY,
            /// <summary>
            /// Массив записей таблицы предпочтительных маршрутов
            /// </summary>
            PRROUTE_ARRAY,
            /// <summary>
            /// IpAddr, route
            /// </summary>
            IP_ROUTE_ARRAY,
            /// <summary>
            /// ip addr
            /// </summary>
            IP_ADDR_ARRAY,
            /// <summary>
            /// mac_RSSI
            /// </summary>
            RMAC_RSSI_SNR,
            /// <summary>
            /// Массив записей таблицы фоновых вызовов для прошивки
            /// </summary>
            FW_CALLBOOK_ARRAY
        };
        #endregion

        /// <summary>
        /// Описатель id
        /// </summary>
        protected NmsDescriptor _nmsIdInfoDesc;

        /// <summary>
        /// Тип, в котором храняться данные
        /// </summary>
        protected DataType _type;

        /// <summary>
        /// Получить строковое предсотавление данных с учётом типа данных
        /// </summary>
        /// <returns>Строковое представление</returns>
        public abstract string GetText();
        /// <summary>
        /// Получить буфер с данными
        /// </summary>
        /// <returns>Буфер с данными</returns>
        public abstract byte[] GetBytes();
        /// <summary>
        /// Установить значение из строкового представления
        /// </summary>
        /// <param name="text">Строковое представление</param>
        public abstract void SetText(string text);

        /// <summary>
        /// Тип хранимых данных
        /// </summary>
        public DataType GetValueType()
        {
            return _type;
        }

        /// <summary>
        /// ИД свойства
        /// </summary>
        public string GetDocId()
        {
            return _doid;
        }

        /// <summary>
        /// Установить ИД свойства
        /// </summary>
        public void SetDocId(string doId)
        {
            _doid = doId;
        }

        /// <summary>
        /// Описатель Id
        /// </summary>
        public NmsDescriptor GetDescriptor()
        {
            return _nmsIdInfoDesc;
        }

        /// <summary>
        /// Установить описатель Id
        /// </summary>
        public void SetDescriptor(NmsDescriptor desc)
        {
            _nmsIdInfoDesc = desc;
        }

        /// <summary>
        /// Конструктор БС для свойства
        /// </summary>
        /// <param name="valueType">Тип хранимых данных</param>
        /// <param name="nmsIdInfoDesc">Описатель Id</param>
        /// <param name="doId">ИД свойства</param>
        protected ValueBase(DataType valueType, NmsDescriptor nmsIdInfoDesc, string doId)
        {
            _type = valueType;
            _nmsIdInfoDesc = nmsIdInfoDesc;
            _doid = doId;
        }

        /// <summary>
        /// Получить размер значения в байтах
        /// </summary>
        /// <param name="outLength">Начальный размер</param>
        /// <param name="type">Тип значения</param>
        /// <param name="nmsIdInfoDesc">Описатель id</param>
        /// <returns>Размер в байтах</returns>
        public static int GetLength(int outLength, DataType type, NmsDescriptor nmsIdInfoDesc, string doId)
        {
            int length;
            switch (ResolveType(nmsIdInfoDesc, type, doId))
            {
                case enu.UINT8:
                case enu.BOOLEAN:
                case enu.Int8:
                case enu.BYTE:
                    length = 1;
                    break;
                case enu.UINT16:
                case enu.Int16:
                case enu.WORD:
                    length = 2;
                    break;
                case enu.UINT32:
                case enu.Int32:
                    length = 4;
                    break;
                case enu.UINT64:
                    length = 8;
                    break;
                case enu.STRING:
                case enu.Access1:
                    length = outLength;
                    break;
                case enu.RSSI_RECORD_TYPE_2:
                    length = 3;
                    break;
                case enu.RMAC_RSSI_SNR:
                    length = 4;
                    break;
                case enu.IP_ADDR_ARRAY:
                    length = 9;
                    break;
                case enu.PRROUTE_ARRAY:
                    length = 5;
                    break;
                case enu.FW_CALLBOOK_ARRAY:
                    length = 12;
                    break;
                case enu.NONE:
                default:
                    length = 0;
                    break;
            }
            return length;
        }

        /// <summary>
        /// Получить тип свойства
        /// </summary>
        /// <param name="nmsIdInfoDesc">Описатель id</param>
        /// <param name="type">Тип по умолчанию</param>
        /// <returns>Тип свойства</returns>
        public static DataType ResolveType(NmsDescriptor nmsIdInfoDesc, DataType type, string doId)
        {
            DataType outType = type;

            if (doId == StringTable.GetRssiRecordId())
                outType = DataType.RSSI_RECORD_TYPE_2;
            else if (doId == StringTable.GetRmacRssiId())
                outType = DataType.RMAC_RSSI_SNR;
            else if (doId == StringTable.GetRmacRssiAltId())
                outType = DataType.RMAC_RSSI_SNR;
            else if (doId == StringTable.GetIpAddrArrayId())
                outType = DataType.IP_ADDR_ARRAY;
            else if (doId == StringTable.GetPrRouteArrayId())
                outType = DataType.PRROUTE_ARRAY;
            else if (doId == StringTable.GetFwCallbookId())
                outType = DataType.FW_CALLBOOK_ARRAY;
            return outType;
        }

        /// <summary>
        /// Получить строковое представление буфера байт
        /// </summary>
        /// <param name="buf">Входной буфер</param>
        /// <param name="type">Тип данных</param>
        /// <returns>Строку с данными</returns>
        public static string FormatValue(byte[] buf, DataType type)
        {
            return FormatValue(buf, type, null, StringTable.GetString2());
        }

        /// <summary>
        /// Получить строковое представление буфера байт
        /// </summary>
        /// <param name="buf">Входной буфер</param>
        /// <param name="type">Тип данных</param>
        /// <param name="nmsIdInfoDesc">Описатель Id</param>
        /// <returns>Строку с данными</returns>
        public static string FormatValue(byte[] buf, DataType type, NmsDescriptor nmsIdInfoDesc, string doId)
        {
            string format = StringTable.GetValueFormat();
            string outValue = string.Empty;
            DataType gvType = ResolveType(nmsIdInfoDesc, type, doId);

            try
            {
                switch (gvType)
                {
                    case DataType.BOOLEAN: 
                        outValue = string.Format(format, buf[0] > 0);
                        break;
                    case DataType.UINT8:
                    case DataType.BYTE:
                        outValue = string.Format(format, buf[0]);
                        break;
                    case DataType.Int8:
                        outValue = string.Format(format, (sbyte)buf[0]);
                        break;
                    case DataType.UINT16:
                    case DataType.WORD:
                        outValue = string.Format(format, WirelessConverter.fourBytesBigEdian(buf));
                        break;
                    case DataType.Int16:
                        outValue = string.Format(format, WirelessConverter.GetShort(buf));
                        break;
                    case DataType.UINT32:
                        outValue = string.Format(format, WirelessConverter.GetInt(buf));
                        break;
                    case DataType.Int32:
                        outValue = string.Format(format, WirelessConverter.GetInteger(buf));
                        break;
                    case DataType.STRING:
                        outValue = BinaryText.DecodeUtf8(buf);
                        break;
                    case DataType.RSSI_RECORD_TYPE_2:
                        outValue = string.Format(format, WirelessConverter.fourBytesBigEdian(reduceBuffer(buf, 0, 2)));
                        outValue += StringTable.GetString235();
                        outValue += string.Format(format, (sbyte)buf[2]); 
                        break;
                    case DataType.RMAC_RSSI_SNR: 
                        outValue = ((ushort)(buf[0]*256+buf[1])).ToString();
                        int snr = WirelessConverter.GetSignedInt(new byte[]{buf[2]});
                        outValue += StringTable.GetString235() + snr.ToString();
                        outValue += StringTable.GetString235() + ((ushort)buf[3]).ToString();
                        break;
                    case DataType.IP_ADDR_ARRAY:
                        if (buf.Length >= 9)
                        {
                            outValue = buf[0].ToString() + StringTable.GetCachedText540() + buf[1].ToString() + StringTable.GetCachedText540() + buf[2].ToString() + StringTable.GetCachedText540() + buf[3].ToString() + StringTable.GetCachedText391() + buf[4].ToString() + StringTable.GetString8();
                            outValue += BinaryText.DecodeUtf8FromOffset(buf, 5);
                        } 
                        else if (buf.Length == 2)
                        {
                            outValue = string.Format(format, WirelessConverter.fourBytesBigEdian(buf));
                        }
                        break;
                    case DataType.PRROUTE_ARRAY:
                        if (buf.Length >= 5)
                        {
                            outValue = StringTable.GetRouteCostALabel() + ((ushort)(buf[0]*256+buf[1])).ToString() + StringTable.GetCachedText682() + ((ushort)(buf[2]*256+buf[3])).ToString() + StringTable.GetHopCountLabel() + buf[4].ToString();        
                        }
                        else if (buf.Length == 2)
                        {
                            outValue = string.Format(format, WirelessConverter.fourBytesBigEdian(buf));
                        }
                        break; 
                    case DataType.FW_CALLBOOK_ARRAY:
                        outValue = string.Format(format, WirelessConverter.GetInt(reduceBuffer(buf, 0, 4)));
                        outValue += StringTable.GetString235() + string.Format(format, WirelessConverter.GetInt(reduceBuffer(buf, 4, 4))); 
                        outValue += StringTable.GetString235() + string.Format(format, WirelessConverter.GetInt(reduceBuffer(buf, 8, 4))); 
                        break; 
                    default:
                        outValue = BinaryText.BytesToHexString(buf);
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringTable.GetFormatErrorPrefix() + ex.Message + StringTable.GetStackTraceSeparator() + ex.StackTrace);
                outValue = BinaryText.BytesToHexString(buf);
            }
            return outValue;
        }

        /// <summary>
        /// Сокращение массива байт
        /// </summary>
        /// <param name="buffer">Массив байт</param>
        /// <param name="offset">Оффсет начала переноса</param>
        /// <param name="length">Длина переноса</param>
        /// <returns>Уменьшенный массив</returns>
        private static byte[] reduceBuffer(byte[] buffer, int offset, int length)
        {
	        List<byte> outBytes = new List<byte>();
	        for (int i=offset; i<buffer.Length && (i-offset)<length; i++)
	        {
		        outBytes.Add(buffer[i]);
	        }
	        return outBytes.ToArray();
								
        }

        /// <summary>
        /// Часть строки после последнего двоеточия
        /// </summary>
        private static string lastColonPart(string part)
        {
            string[] pieces = part.Trim().Split(new char[]{':'});
            return pieces[pieces.Length - 1].Trim();
        }

        /// <summary>
        /// Получить буфер байт из строкового представления
        /// </summary>
        /// <param name="value">Входная строка</param>
        /// <param name="type">Тип выходных данных</param>
        /// <returns>Буфер байт</returns>
        public static byte[] ParseValue(string value, DataType type)
        {
            return ParseValue(value, type, null, StringTable.GetString2());
        }

        /// <summary>
        /// Получить буфер байт из строкового представления
        /// </summary>
        /// <param name="value">Входная строка</param>
        /// <param name="type">Тип выходных данных</param>
        /// <param name="nmsIdInfoDesc">Описатель Id</param>
        /// <returns>Буфер байт</returns>
        public static byte[] ParseValue(string value, DataType type, NmsDescriptor nmsIdInfoDesc, string doId)
        {
            bool diffr = true;
            return ParseValue(value, type, nmsIdInfoDesc, doId, out diffr);
        }

        /// <summary>
        /// Получить буфер байт из строкового представления
        /// </summary>
        /// <param name="value">Входная строка</param>
        /// <param name="type">Тип выходных данных</param>
        /// <param name="nmsIdInfoDesc">Описатель Id</param>
        /// <returns>Буфер байт</returns>
        public static byte[] ParseValue(string value, DataType type, NmsDescriptor nmsIdInfoDesc, string doId, out bool valuesAreEqual)
        {
            byte[] buf = new byte[GetLength(value.Length, type, nmsIdInfoDesc, doId)];
            
            // Предварительная установка результата сравнения на положительный результат
            valuesAreEqual = true;
            // variables used in conversion
            ushort vus      = 0;  // unsigned short = 16 bit
            int vi          = 0;  // integer = 32 bit
            string[] valueBytes;
            string[] strParts = value.Replace(';', ' ').Replace(':', ' '). Replace(',', ' ').Replace(StringTable.GetCachedText552(), StringTable.GetString8()). Replace(StringTable.GetString202(), StringTable.GetString8()). Split(new char[]{' '});

            System.Array.Clear(buf, 0, buf.Length);
            DataType gvType = ResolveType(nmsIdInfoDesc, type, doId);
            switch (gvType) {
            case DataType.BOOLEAN: 
                buf[0] = Convert.ToByte(BinaryText.ParseBoolean(value));
                break;
            case DataType.UINT8:
            case DataType.Int8:
            case DataType.BYTE:
                // Попытка преобразования в знаковое целое с проверкой на диапазон сразу
                vi = BinaryText.ParseIntOneByteChecked(value, out valuesAreEqual);
                if (vi < -128 || vi > 255)
                    valuesAreEqual = false;
                // Если необходимо работать именно с байтом
                if (gvType != DataType.Int8)
                   buf[0] = unchecked((byte)vi);
                else
                    buf[0] = WirelessConverter.GetBytes((short)vi)[0];
                break;
            case DataType.UINT16:
            case DataType.WORD:
                vus = BinaryText.ParseUInt16Checked(value, out valuesAreEqual);
                buf = WirelessConverter.GetBytes(vus);
                break;
            case DataType.Int16:
                buf = WirelessConverter.GetShortBytes(BinaryText.ParseInt16Checked(value, out valuesAreEqual));
                break;
            case DataType.UINT32:
                buf = WirelessConverter.GetBytes(BinaryText.ParseUInt32Checked(value, out valuesAreEqual));
                break;
            case DataType.Int32:
                buf = WirelessConverter.GetBytes(BinaryText.ParseInt32Checked(value, out valuesAreEqual));
                break;
            case DataType.MIXED_STRING:
                buf = BinaryText.HexToBytes(value);
                break;
            case DataType.RSSI_RECORD_TYPE_2:
                valueBytes = value.Split(new char[]{','});
                if (valueBytes.Length > 0)
                {
                    vus = BinaryText.ParseUInt16Checked(valueBytes[0], out valuesAreEqual);
                    buf[0] = (byte)((vus & 0xFF00) >> 8);
                    buf[1] = (byte)(vus & 0x00FF);
                }
                if (valueBytes.Length > 1)
                {
                    vi = BinaryText.ParseIntOneByteChecked(valueBytes[1], out valuesAreEqual);
                    buf[2] = WirelessConverter.GetBytes((short)vi)[0];
                }
                break;
            case DataType.RMAC_RSSI_SNR: 
                valueBytes = value.Split(new char[]{','});
                ushort rssi = 0;
                byte snr = 0;
                snr = 128 + 1;
                byte lqr = 0;
                if (valueBytes.Length > 0)
                {
                    rssi = BinaryText.ParseUInt16(valueBytes[0]);
                }
                if (valueBytes.Length > 1)
                {
                    snr = (byte)BinaryText.ParseIntOneByte(valueBytes[1]);
                }
                if (valueBytes.Length > 2)
                {
                    lqr = BinaryText.ParseByte(valueBytes[2]);
                }
                buf[0] = (byte)((rssi & 0xFF00) >> 8);
                buf[1] = (byte)((rssi & 0x00FF) & 0xFF);
                buf[2] = snr;
                buf[3] = lqr;
                break;
            case DataType.IP_ADDR_ARRAY:
                valueBytes = value.Split(new char[]{'.'});
                buf[0] = BinaryText.ParseByte(valueBytes[0]);
                buf[1] = BinaryText.ParseByte(valueBytes[1]);
                buf[2] = BinaryText.ParseByte(valueBytes[2]);
                buf[3] = BinaryText.ParseByte(valueBytes[3]);
                valueBytes = value.Split(new char[]{'/'});
                if (buf.Length >= 5 && valueBytes.Length == 2)
                {
                    buf[4] = BinaryText.ParseByte(valueBytes[1].Split(new char[]{' '})[0]);
                }
                valueBytes  = value.Split(new char[]{' '});
                if (buf.Length >= 9 && valueBytes.Length == 2)
                {
                    byte[] toCopy = BinaryText.ToUtf8Bytes(valueBytes[1]);
                    int j = 5;
                    foreach (byte bt in toCopy)
                    {
                        if (j < buf.Length)
                        {
                            buf[j++] = bt;
                        }   
                    }
                }
                break;
            case DataType.PRROUTE_ARRAY: 
                valueBytes = value.Split(value.IndexOf(',') >= 0 ? new char[]{','} : new char[]{' '});
                ushort costA = 0;
                ushort costI = 0;
                byte hopcount = 0;

                if (valueBytes.Length > 0)
                {
                    costA = BinaryText.ParseUInt16(lastColonPart(valueBytes[0]));
                }
                if (valueBytes.Length > 1)
                {
                    costI = BinaryText.ParseUInt16(lastColonPart(valueBytes[1]));
                }
                if (valueBytes.Length > 2)
                {
                    hopcount = BinaryText.ParseByte(lastColonPart(valueBytes[2]));
                } 
                
                buf[0] = (byte)((costA & 0xFF00) >> 8);
                buf[1] = (byte)((costA & 0x00FF) & 0xFF);
                buf[2] = (byte)((costI & 0xFF00) >> 8);
                buf[3] = (byte)((costI & 0x00FF) & 0xFF);
                buf[4] = hopcount;
                break; 
            case DataType.FW_CALLBOOK_ARRAY:
                // Заполнение буфера в цикле из 3 значений разделенных пробелом
                {
                    int bufIndex = 0;
                    foreach(string s in strParts)
                    {
                        if (s.Trim().Length == 0 || bufIndex >= buf.Length)
                            continue;
                        byte[] numbuf = WirelessConverter.GetBytes(BinaryText.ParseUInt32(s.Trim()));
                        System.Buffer.BlockCopy(numbuf, 0, buf, bufIndex, numbuf.Length);
                        bufIndex += numbuf.Length;
                    }
                }
	            break; 
            default:
                buf = BinaryText.ToUtf8Bytes(value);
                break;
            }

            return buf;
        }

        /// <summary>
        /// Перестановка элементов массива байт если требуется
        /// </summary>
        /// <param name="buf">Массив</param>
        /// <param name="type">Тип переставляемого значения</param>
        /// <returns>Новый массив</returns>
        public static byte[] SwapBytes(byte[] buf, DataType type)
        {
            switch (type)
            {
                case DataType.UINT16:
                case DataType.Int16:
                    return WirelessConverter.GetShortBString(buf);
                case DataType.UINT32:
                case DataType.Int32:
                    return WirelessConverter.GetIntBString(buf);
                case DataType.UINT8:
                case DataType.UINT64:
                case DataType.Int8:
                case DataType.WORD:
                case DataType.RSSI_RECORD_TYPE_1:
                case DataType.RSSI_RECORD_TYPE_2:
                case DataType.BYTE:
                default:
                    break;
            }
            return buf;
        }

        /// <summary>
        /// Конвертировать массив байт для передачи
        /// </summary>
        /// <param name="buf">Массив байт</param>
        /// <param name="type">Тип хранимых данных</param>
        /// <returns>Перевернутый массив байт</returns>
        public static byte[] ToNetworkOrder(byte[] buf, DataType type)
        {
	        if (!BitConverter.IsLittleEndian) return buf;
	        return SwapBytes(buf, type);
        }

        protected string _doid = StringTable.GetString2();
    }
}
