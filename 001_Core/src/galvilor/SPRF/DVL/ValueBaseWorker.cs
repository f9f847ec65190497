namespace App.Logging {
    using System.Collections.Generic;
    using Protocol;

    /// <summary>
    /// Набор свойств устройства: значение модели и значение устройства для каждого идентификатора
    /// </summary>
    public class ValueBaseWorker
    {
        private Dictionary<NmsId, DeviceValue> _items = new Dictionary<NmsId, DeviceValue>();

        /// <summary>
        /// Записать значение, полученное от устройства
        /// </summary>
        public void SetValue(NmsId id, ValueBase value)
        {
            DeviceValue item;
            if (_items.TryGetValue(id, out item))
                item.DevValue = value;
            else
                _items.Add(id, new DeviceValue(id, value));
        }

        /// <summary>
        /// Записать ошибку, полученную от устройства
        /// </summary>
        public void SetError(NmsId id, ProtocolHelper.ErrorCode errorCode)
        {
            DeviceValue item;
            if (!_items.TryGetValue(id, out item))
            {
                item = new DeviceValue(id);
                _items.Add(id, item);
            }
            item.SetError(errorCode);
        }

        /// <summary>
        /// Идентификаторы свойств, значение модели которых отличается от значения устройства
        /// </summary>
        public List<NmsId> GetAllIdsToSet()
        {
            List<NmsId> ids = new List<NmsId>();
            foreach (DeviceValue item in _items.Values)
            {
                if (!item.IsEqual)
                    ids.Add(item.Id);
            }
            return ids;
        }

        /// <summary>
        /// Свойство по идентификатору (null, если его нет)
        /// </summary>
        public DeviceValue GetItem(NmsId id)
        {
            DeviceValue item;
            _items.TryGetValue(id, out item);
            return item;
        }

        public void Clear()
        {
            _items.Clear();
        }
    }
}
