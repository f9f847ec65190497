namespace App.Logging {
    using System;
    using System.Collections.ObjectModel;
    using Conversions;
    using Messages;
    using Messages2;

    /// <summary>
    /// Хелпер домена со свойствами
    /// </summary>
    public static class ValueFactory
    {
        /// <summary>
        /// Создать объект значения свойства
        /// </summary>
        /// <param name="dom">Объектная модель</param>
        /// <param name="idt">Идентификатор свойства</param>
        /// <param name="buf">Буфер данных свойства</param>
        /// <returns>Доменный объект</returns>
        public static ValueBase GetProperty(NmsDatabase dom, NmsId idt, byte[] buf)
        {
            ValueBase outValue = null;

            // Получить ИД свойства по специальному описанию
            string doId  = idt.FormatId();
            
            // Попытаться получить описатель
            NmsDescriptor desc = dom.FindDescriptorById(doId);
            if (desc == null)
            {
                outValue = new RawValue(ValueBase.DataType.NONE, desc, doId, buf);
            }
            else if (desc.GetValueType() == NmsDescriptor.ValueKind.STATIC)
            {
                outValue = new ChoiceValue(desc.GetNmsType(), desc, doId, desc.GetChoices(), buf);
            }
            else
            {
                switch (desc.GetNmsType())
                {
                    case ValueBase.DataType.STRING:
                        outValue = new StringValue(desc, doId, buf);
                        break;
                    case ValueBase.DataType.IDENTIFIER_LIST:
                        outValue = new IdentifierListValue(desc, doId, buf);
                        break;
                    case ValueBase.DataType.SOURCE_ROUTE:
                        outValue = new SourceRouteValue(desc, doId, buf);
                        break;
                    default:
                        outValue = new RawValue(desc.GetNmsType(), desc, doId, buf);
                        break;
                }
            }
            outValue.SetDescriptor(desc);
            return outValue;
        }

        /// <summary>
        /// Получить строковое представление значения свойства из буфера
        /// </summary>
        /// <param name="dom">Объектная модель</param>
        /// <param name="idt">Идентификатор свойства</param>
        /// <param name="buf">Буфер данных свойства</param>
        /// <returns>Строковое представление значения свойства</returns>
        public static string GetValueString(NmsDatabase dom, NmsId idt, byte[] buf)
        {
            string outValue = BinaryText.FormatBytesCompact(buf);
            ValueBase val = GetProperty(dom, (NmsId)idt.FormatId(), buf);
            if (val != null)
            {
                outValue = val.GetText();
            }
            return outValue;
        }

        /// <summary>
        /// Получить строковое представление значения свойства из hex строки
        /// </summary>
        /// <param name="dom">Объектная модель</param>
        /// <param name="idt">Идентификатор свойства</param>
        /// <param name="value">Hex строка данных свойства</param>
        /// <returns>Строковое представление значения свойства</returns>
        public static string GetValueString(NmsDatabase dom, NmsId idt, string value)
        {
            string outValue = value;
            ValueBase val = GetProperty(dom, (NmsId)idt.FormatId(), BinaryText.HexToBytes(value));
            if (val != null)
            {
                outValue = val.GetText();
            }
            return outValue;
        }

        /// <summary>
        /// Получить буфер данных свойства из строкового представления
        /// </summary>
        /// <param name="dom">Объектная модель</param>
        /// <param name="idt">Идентификатор свойства</param>
        /// <param name="value">Строковое представление значения</param>
        /// <returns>Буфер данных свойства</returns>
        public static byte[] GetValueBytes(NmsDatabase dom, NmsId idt, string value)
        {
            bool diffr = true;
            return GetValueBytes(dom, idt, value, out diffr);
        }

        /// <summary>
        /// Получить буфер данных свойства из строкового представления
        /// </summary>
        /// <param name="dom">Объектная модель</param>
        /// <param name="idt">Идентификатор свойства</param>
        /// <param name="value">Строковое представление значения</param>
        /// <param name="diffr">Результат проверки значения при преобразовании</param>
        /// <returns>Буфер данных свойства</returns>
        public static byte[] GetValueBytes(NmsDatabase dom, NmsId idt, string value, out bool diffr)
        {
            bool found = false;
            diffr = false;
            // Получить ИД свойства по специальному описанию
            string doId = idt.FormatId();
            
            // Попытаться получить описатель
            NmsDescriptor desc = dom.FindDescriptorById(doId);
            if (desc == null)
            {
                return null;
            }
            string rswitch = value;
            if (desc.GetValueType() == NmsDescriptor.ValueKind.STATIC)
            {
                foreach (string key in desc.GetChoices().GetKeyList())
                {
                    if (!found && desc.GetChoices().GetValueForKey(key).ToLower() == value.ToLower())
                    {
                        found = true;
                        rswitch = key;
                    }
                }
            }
            return ValueBase.ParseValue(rswitch, desc.GetNmsType(), desc, doId, out diffr);
        }

        /// <summary>
        /// Создать объект значения свойства из строкового представления
        /// </summary>
        /// <param name="dom">Объектная модель</param>
        /// <param name="idt">Идентификатор свойства</param>
        /// <param name="value">Строковое представление значения</param>
        /// <returns>Доменный объект</returns>
        public static ValueBase GetProperty(NmsDatabase dom, NmsId idt, string value)
        {
            string doId = idt.FormatId();
            NmsDescriptor desc = dom.FindDescriptorById(doId);
            if (desc == null)
                return null;
            byte[] buf = ValueBase.ParseValue(value, desc.GetNmsType(), desc, doId);
            return GetProperty(dom, idt, buf);
        }

        /// <summary>
        /// Создать объект значения свойства из полученного сообщения
        /// </summary>
        /// <param name="dom">Объектная модель</param>
        /// <param name="message">Сообщение со значением</param>
        /// <returns>Доменный объект</returns>
        public static ValueBase GetProperty(NmsDatabase dom, ValueMessage message)
        {
            byte[] buf = Swap(message.Data());
            return GetProperty(dom, message.Id(), buf);
        }

        /// <summary>
        /// Скопировать коллекцию байт в массив
        /// </summary>
        /// <param name="ic">Коллекция байт</param>
        /// <returns>Массив байт</returns>
        private static byte[] Swap(ReadOnlyCollection<byte> ic)
        {
            byte[] outbuf = new byte[ic.Count];
            ic.CopyTo(outbuf, 0);
            return outbuf;
        }
    }
}
