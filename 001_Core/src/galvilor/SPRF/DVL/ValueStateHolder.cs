namespace App.Logging {
    using System;
    using Messages;
    using Protocol;

    /// <summary>
    /// Класс доменного объекта, содержащего значение эталонной модели и значение устройства и 
    /// инкапсулирующий его описатель
    /// </summary>
    public class DeviceValue
    {
        private NmsId _id;
        private ValueBase _modelVal;
        private DateTime _modelValueTime;
        private ValueBase _devVal;
        private DateTime _deviceValueTime;
        private bool _error;
        private ProtocolHelper.ErrorCode _errorCode;
        /// <summary>
        /// При создании этого объекта значение модели равно значению устройства
        /// </summary>
        /// <param name="id">Идентификатор свойства</param>
        /// <param name="pv">Значение свойства</param>
        public DeviceValue(NmsId id, ValueBase pv)
        {
            // Предварительная установка идентификатора свойства
            _id = id;
            // Предварительная установка значения свойства, которое будет являться эталоном
            _modelVal = _devVal = pv;
            _deviceValueTime = _modelValueTime = DateTime.Now;
            _error = false;
        }

        public DeviceValue(NmsId id)
        {
            // Предварительная установка идентификатора свойства
            _id = id;
            // Предварительная установка значения свойства, которое будет являться эталоном
            _devVal = _modelVal = new StringValue(null, id.FormatId(), string.Empty);
            _deviceValueTime = _modelValueTime = DateTime.Now;
            _error = false; 
        }
        private bool equalArr(byte[] l, byte[] r)
        {
            bool isEq = l.Length == r.Length;
            for (int i=0;isEq && i<l.Length;isEq = l[i]==r[i], i++);
            return isEq;
        }
        /// <summary>
        /// Возвращает сравнение двух объектов
        /// </summary>
        /// <returns>Признак равенства значения модели и значения устройства</returns>
        private bool isEqual()
        {
            return equalArr(_devVal.GetBytes(), _modelVal.GetBytes()); 
        }
        /// <summary>
        /// Значение свойства в эталонной модели
        /// </summary>
        public ValueBase ModelValue
        {
            get { return _modelVal; }
            set 
            {
                if(value  == null) throw new ArgumentException();
                _modelVal = value;
                _modelValueTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Объект, содержащий идентификатор свойства, хранящегося в этом контейнере
        /// </summary>
        public NmsId Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Время получения значения свойства эталонной моделью
        /// </summary>
        public DateTime ModelValueTime
        {
            get { return _modelValueTime; }
        }

        /// <summary>
        /// Последнее известное сетевому устройству (физическому устройству) свойсто, например, прочтённое с него
        /// </summary>
        public ValueBase DevValue
        {
            set
            {
                if (value == null) throw new ArgumentException();
                _devVal = value;
                _error = false;
                _deviceValueTime = DateTime.Now;
            }
            get { return _devVal; }
        }

        /// <summary>
        /// Время прочтения устройства
        /// </summary>
        public DateTime DeviceValueTime
        {
            get { return _deviceValueTime; }
        }

        /// <summary>
        /// Возвращает признак ошибки
        /// </summary>
        public bool Err
        {
            get { return _error; }
        }

        /// <summary>
        /// Признак равенства значения модели и значения устройства
        /// </summary>
        public bool IsEqual
        {
            get { return isEqual(); }
        }

        /// <summary>
        /// Установка свойства об ошибке при чтении значения
        /// </summary>
        public void SetError(ProtocolHelper.ErrorCode errorCode)
        {
            _errorCode = errorCode;
            _error = true;
        }

        /// <summary>
        /// Получить код ошибки полученный от узла
        /// </summary>
        public ProtocolHelper.ErrorCode GetErrorCode
            { get { return _errorCode; } }
    }
}
