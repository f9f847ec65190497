namespace Messages {
    using App.Logging;
    using Conversions;

    /// <summary>
    /// Строковое значение свойства
    /// </summary>
    public class StringValue : ValueBase
    {
        private string _str;

        /// <summary>
        /// Установить значение из строки
        /// </summary>
        /// <param name="text">Строка</param>
        public override void SetText(string text)
        {
            _str = text;
        }

        /// <summary>
        /// Конструктор из строки
        /// </summary>
        /// <param name="desc">Описатель Id</param>
        /// <param name="doId">ИД свойства</param>
        /// <param name="value">Строка</param>
        public StringValue(NmsDescriptor desc, string doId, string value) : base(ValueBase.DataType.STRING, desc, doId)
        {
            _str = value;
        }

        /// <summary>
        /// Конструктор из буфера
        /// </summary>
        /// <param name="desc">Описатель Id</param>
        /// <param name="doId">ИД свойства</param>
        /// <param name="buf">Буфер данных</param>
        public StringValue(NmsDescriptor desc, string doId, byte[] buf) : base(ValueBase.DataType.STRING, desc, doId)
        {
            _str = BinaryText.DecodeUtf8(buf);
        }

        public override string GetText()
        {
            return _str;
        }

        public override byte[] GetBytes()
        {
            return BinaryText.ToUtf8Bytes(_str);
        }
    }
}
