/*
 * Decodes a source-route property laid out as a 4-byte terminal address, a one-byte hop count at
 * offset 4, and then 16-bit hop entries starting at offset 5. GetText shows these parts as labeled
 * text, and GetBytes rebuilds the same byte layout. Several base methods are hidden with new to
 * return parts of the route: GetValueType returns the address, GetDocId the hop count and
 * GetDescriptor the hops. Calls made through a ValueBase reference still reach the base versions.
 * SetText always throws NotSupportedException.
 */
namespace Messages {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using App.Logging;
    using App.Text;

    /// <summary>
    /// Значение свойства в виде предписанного маршрута
    /// </summary>
    public class SourceRouteValue : ValueBase
    {
        private uint _terminal_address;
        private byte _hop_count;
        private ReadOnlyCollection<ushort> _roHops;
        /// <summary>
        /// Size of the fixed header: four address bytes plus one hop-count byte.
        /// </summary>
        private const int _constLenght = 5;

        /// <summary>
        /// Адрес конечного узла
        /// </summary>
        public new uint GetValueType()
        {
            return _terminal_address;
        }

        /// <summary>
        /// Количество переходов
        /// </summary>
        public new int GetDocId()
        {
            return _hop_count;
        }

        public override void SetText(string text)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Список переходов
        /// </summary>
        public new ReadOnlyCollection<ushort> GetDescriptor()
        {
            if (_roHops == null)
            {
                // Created on the first call as a read-only wrapper over the live hop list.
                _roHops = new ReadOnlyCollection<ushort>(_hop);
            }
            return _roHops;
        }

        private List<ushort> _hop = new List<ushort>();

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="desc">Описатель Id</param>
        /// <param name="doId">ИД свойства</param>
        /// <param name="buf">Буфер данных</param>
        public SourceRouteValue(NmsDescriptor desc, string doId, byte[] buf) : base(ValueBase.DataType.SOURCE_ROUTE, desc, doId)
        {
            _terminal_address = WirelessConverter.GetInt(buf);
            // A buffer of four bytes or fewer is treated as having zero hops.
            _hop_count = buf.Length > 4 ? buf[4] : (byte)0;
            int i = 0;
            int offset = _constLenght;
            // The loop stops at the declared count or when no full pair remains, so _hop can hold
            // fewer entries than _hop_count. For example, a 9-byte buffer that declares 3 hops
            // reads offsets 5 and 7, then stops with 2 hops.
            while (i < _hop_count && offset + 1 < buf.Length)
            {
                // The bytes are swapped so that buf[offset] becomes the high byte on a
                // little-endian host.
                byte[] pair = new byte[]{buf[offset + 1], buf[offset]};
                _hop.Add(BitConverter.ToUInt16(pair, 0));
                i++;
                offset += 2;
            }
        }

        public override string GetText()
        {
            string text = StringTable.GetTerminalLabel() + _terminal_address.ToString() + StringTable.GetHopsLabel() + _hop_count.ToString() + StringTable.GetHopsSuffix();
            int n = 1;
            foreach (ushort hop in _hop)
            {
                // The first hop is preceded by its own label and each later hop by the list
                // separator. The counter n is used only to tell the first hop apart.
                text = text + (n++ == 1 ? StringTable.GetString8() : StringTable.GetCachedText459()) + hop.ToString();
            }
            return text;
        }

        public override byte[] GetBytes()
        {
            // The buffer is sized from the declared hop count, not from the parsed list, so hops
            // missing from a short input stay zero. The 9-byte example above encodes back to 11
            // bytes ending in two zero bytes.
            byte[] buf = new byte[_constLenght + _hop_count * 2];
            WirelessConverter.GetBytes(_terminal_address).CopyTo(buf, 0);
            // The count is stored at offset 4, right after the address, matching the layout the
            // constructor reads.
            buf[4] = _hop_count;
            int index = _constLenght;
            foreach (ushort hop in _hop)
            {
                WirelessConverter.GetBytes(hop).CopyTo(buf, index);
                index += 2;
            }
            return buf;
        }
    }
}
