/*
 * Decodes a property value made of 16-bit identifiers packed back to back in a byte buffer. The
 * identifiers are exposed as a read-only list and as separator-joined text, and are encoded back
 * to bytes in GetBytes. The value cannot be changed through text, because SetText always throws
 * NotSupportedException.
 */
namespace Messages {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using App.Logging;
    using App.Text;

    /// <summary>
    /// Значение свойства в виде списка идентификаторов
    /// </summary>
    public class IdentifierListValue : ValueBase
    {
        private ReadOnlyCollection<NmsId> _roIds;

        /// <summary>
        /// Список идентификаторов
        /// </summary>
        public new ReadOnlyCollection<NmsId> GetValueType()
        {
            // The wrapper is created on the first call and wraps the live list rather than copying
            // it.
            if (_roIds == null)
            {
                _roIds = new ReadOnlyCollection<NmsId>(_ids);
            }
            return _roIds;
        }

        private List<NmsId> _ids = new List<NmsId>();

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="desc">Описатель Id</param>
        /// <param name="doId">ИД свойства</param>
        /// <param name="buf">Буфер данных</param>
        public IdentifierListValue(NmsDescriptor desc, string doId, byte[] buf) : base(ValueBase.DataType.IDENTIFIER_LIST, desc, doId)
        {
            // Bytes are read in pairs, and a trailing odd byte is ignored. An empty or one-byte
            // buffer yields no identifiers.
            for (int i = 0; buf.Length >= 2 && i + 1 < buf.Length; i += 2)
            {
                // Swapping the pair before calling BitConverter makes buf[i] the high byte on a
                // little-endian host: bytes 0x01 and 0x02 give 0x0102, which is 258.
                byte[] pair = new byte[]{buf[i + 1], buf[i]};
                _ids.Add(new NmsId(BitConverter.ToUInt16(pair, 0)));
            }
        }

        public override string GetText()
        {
            string text = string.Empty;
            foreach (NmsId id in _ids)
            {
                // The separator is added only once the text is non-empty, so it goes between items
                // and never before the first one.
                if (!string.IsNullOrEmpty(text))
                {
                    text += StringTable.GetCachedText459();
                }
                text += id.FormatId();
            }
            return text;
        }

        public override void SetText(string text)
        {
            throw new NotSupportedException();
        }

        public override byte[] GetBytes()
        {
            // An empty list still produces a one-byte buffer holding a single zero byte, not an
            // empty array.
            byte[] buf = new byte[_ids.Count > 0 ? _ids.Count * 2 : 1];
            int index = 0;
            foreach (NmsId id in _ids)
            {
                WirelessConverter.GetBytes((ushort)id).CopyTo(buf, index);
                index += 2;
            }
            return buf;
        }
    }
}
