/*
 * Holds a property value limited to a fixed set of choices. The raw encoded value is kept in a
 * ValueCodec and is turned into display text, and back again, through StaticChoices. Reading the
 * text maps the stored value to its choice label. Writing the text maps a label back to its key
 * and encodes that key again.
 */
namespace Messages {
    using System;
    using System.Collections.Generic;
    using App.Logging;
    using App.Text;

    /// <summary>
    /// Значение свойства из списка допустимых значений
    /// </summary>
    public class ChoiceValue : ValueBase
    {
        private ValueCodec _value;
        private StaticChoices _choises;
        /// <summary>
        /// Snapshot of the choice labels, copied once in the constructor by AddRange, so later
        /// changes to the choices object do not show up here.
        /// </summary>
        private List<string> _order = new List<string>();

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="type">Тип хранимых данных</param>
        /// <param name="desc">Описатель Id</param>
        /// <param name="doId">ИД свойства</param>
        /// <param name="choices">Допустимые значения</param>
        /// <param name="buf">Буфер данных</param>
        public ChoiceValue(ValueBase.DataType type, NmsDescriptor desc, string doId, StaticChoices choices, byte[] buf) : base(type, desc, doId)
        {
            _value = new ValueCodec(type, desc, doId, buf, false);
            _choises = choices;
            _order.AddRange(_choises.GetValues());
        }

        public override string GetText()
        {
            string text = string.Empty;
            try
            {
                // If the value cannot be found among the choices for any reason, the raw value's
                // own text is shown instead, so unknown codes still display.
                text = _choises.GetValue(_value);
            }
            catch (Exception)
            {
                text = _value.ToString();
            }
            return text;
        }

        public override byte[] GetBytes()
        {
            return _value.DataBytes;
        }

        /// <summary>
        /// Допустимые значения в порядке следования
        /// </summary>
        public new string[] GetValueType()
        {
            return _order.ToArray();
        }

        /// <summary>
        /// Reverse lookup that scans the keys in the order GetKeys yields them. It returns the
        /// first key whose label equals the text by exact, case-sensitive comparison, so a
        /// duplicated label resolves to the earliest key.
        /// </summary>
        private string GetKeyByValue(string text)
        {
            foreach (string key in _choises.GetKeys())
            {
                if (_choises.GetValueForKey(key) == text)
                {
                    return key;
                }
            }
            throw new ArgumentOutOfRangeException(StringTable.GetUnknownChoiceText());
        }

        public override void SetText(string text)
        {
            // base.GetValueType is called explicitly because this class hides it with a method
            // that returns the labels. An unknown label throws before the stored value is
            // replaced.
            _value = new ValueCodec(base.GetValueType(), GetDescriptor(), GetDocId(), GetKeyByValue(text));
        }
    }
}
