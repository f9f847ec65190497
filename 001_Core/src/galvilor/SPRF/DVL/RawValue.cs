namespace Messages {
    using App.Logging;

    /// <summary>
    /// Значение свойства, хранимое в виде буфера данных
    /// </summary>
    public class RawValue : ValueBase
    {
        private byte[] _data;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="type">Тип хранимых данных</param>
        /// <param name="desc">Описатель Id</param>
        /// <param name="doId">ИД свойства</param>
        /// <param name="buf">Буфер данных</param>
        public RawValue(ValueBase.DataType type, NmsDescriptor desc, string doId, byte[] buf) : base(type, desc, doId)
        {
            _data = buf;
        }

        public override string GetText()
        {
            return ValueBase.FormatValue(_data, _type, GetDescriptor(), GetDocId());
        }

        public override byte[] GetBytes()
        {
            return (byte[])_data.Clone();
        }

        public override void SetText(string text)
        {
            _data = ValueBase.ParseValue(text, _type, GetDescriptor(), GetDocId());
        }
    }
}
