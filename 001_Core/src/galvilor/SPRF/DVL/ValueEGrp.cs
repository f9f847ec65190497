namespace App.Logging {
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using Conversions;
    using App.Text;

    /// <summary>
    /// Дескриптор единичных свойств, завёрнутых в общую структуру
    /// </summary>
    public class ValueCodec
    {
        private ValueBase.DataType _containedType;
        private NmsDescriptor _containedDesc;
        private string _hexEncoded;
        /// <summary>
        /// Строковое представление
        /// </summary>
        /// <returns>Строковое представление</returns>
        public string ContentString()
        {
            return _hexEncoded;
        }

        /// <summary>
        /// Получить значение в выбранном формате
        /// </summary>
        /// <returns>Строковое представление результата</returns>
        public override string ToString()
        {
            string outputString = ValueBase.FormatValue(DataBytes, _containedType, _containedDesc, _containedDoId);

            if (!string.IsNullOrEmpty(outputString))
                return outputString;

            return _hexEncoded;
        }

        /// <summary>
        /// Содержимое байтового буфера
        /// </summary>
        /// <returns>Содержимое байтового буфера</returns>
        public byte[] DataBytes
        {
            get 
            {
                return _mixed.GetRange(0, ValueBase.GetLength(_mixed.Count, _containedType, _containedDesc, _containedDoId)).ToArray();
            }
        }

        /// <summary>
        /// Содержимое байтового буфера с учетом системного бита
        /// </summary>
        /// <returns>Содержимое байтового буфера</returns>
        public byte[] BitsDataByte
        {
            get
            {
                return ValueBase.ToNetworkOrder(DataBytes, _containedType);
            }
        }

        #region Byte/hex/val conversion

        /// <summary>
        /// Конвертация в hex текстовый байтовый массив
        /// </summary>
        private void BytesToHex()
        {
            _hexEncoded = BinaryText.FormatBytes(_mixed.ToArray());
        }

        /// <summary>
        /// Конвертация из hex текста в байты
        /// </summary>
        private void HexToBytes()
        {
            Regex x = new Regex(StringTable.GetHexBytePattern());
            MatchCollection m = x.Matches(_hexEncoded);
            if (m.Count == 0)
                throw new Exception(StringTable.GetHexParseErrorText() + _hexEncoded);
            foreach (Match sm in m)
            {
                _mixed.Add(byte.Parse(sm.Groups[StringTable.GetHexByteGroupName()].Value, System.Globalization.NumberStyles.HexNumber));
            }
        }
        #endregion

        private string _containedDoId = StringTable.GetString2();
        private List<byte> _mixed = new List<byte>();

        #region Constructors

        /// <summary>
        /// Конструктор дескриптора для случая, когда необходимо сконструировать свойство
        /// без описателя свойства
        /// </summary>
        /// <param name="containedType">Тип вложенного типа</param>
        /// <param name="containedDoId">ИД свойства</param>
        /// <param name="hexEncodedValue">Hex закодированная строка</param>
        public ValueCodec(ValueBase.DataType containedType, string containedDoId, string hexEncodedValue)
        {
            _containedType      = containedType;
            _containedDoId      = containedDoId;
            _containedDesc      = null;
            _hexEncoded         = hexEncodedValue;

            HexToBytes();
            if (ValueBase.GetLength(_mixed.Count, containedType, null, containedDoId) > _mixed.Count)
                throw new Exception(StringTable.GetLengthErrorText());
        }

        /// <summary>
        /// Конструктор дескриптора
        /// </summary>
        /// <param name="containedType">Тип вложенного типа</param>
        /// <param name="containedDesc">Описатель свойства</param>
        /// <param name="containedDoId">ИД свойства</param>
        /// <param name="value">Буфер данных</param>
        /// <param name="isSwapBytes">Переставить байты</param>
        public ValueCodec(ValueBase.DataType containedType, NmsDescriptor containedDesc, string containedDoId, byte[] value, bool isSwapBytes)
        {
            _containedType = containedType;
            _containedDoId = containedDoId;
            _containedDesc = containedDesc;
            _mixed.AddRange(isSwapBytes ? ValueBase.SwapBytes(value, containedType) : value);
            if (ValueBase.GetLength(_mixed.Count, containedType, containedDesc, containedDoId) > _mixed.Count)
                throw new Exception(StringTable.GetBufferLengthErrorText());
            BytesToHex();
        }

        /// <summary>
        /// Конструктор дескриптора
        /// </summary>
        /// <param name="containedType">Внедренный тип</param>
        /// <param name="containedDesc">Описание в БИ</param>
        /// <param name="containedDoId">ИД контейнера</param>
        /// <param name="hexEncodedValue">Hex закодированная строка</param>
        public ValueCodec(ValueBase.DataType containedType, NmsDescriptor containedDesc, string containedDoId, string hexEncodedValue)
        {
            _containedType      = containedType;
            _containedDoId      = containedDoId;
            _containedDesc      = containedDesc;
            _hexEncoded         = hexEncodedValue;

            HexToBytes();
            if (ValueBase.GetLength(_mixed.Count, containedType, containedDesc, containedDoId) > _mixed.Count)
                throw new Exception(StringTable.GetLengthErrorText());
        }
        #endregion
    }
}
