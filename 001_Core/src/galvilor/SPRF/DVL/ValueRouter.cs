namespace App.Logging {
    using System.Collections.Generic;
    using Conversions;
    using Protocol;

    /// <summary>
    /// Связывает подключение к устройству с протоколом обмена
    /// </summary>
    public partial class ValueRouter
    {
        private NmsClient _proto;
        private ConnectionBase _mif;

        /// <summary>
        /// Добавить обработчик полученных кадров
        /// </summary>
        /// <param name="handler">Обработчик</param>
        public void AddReceivedHandler(NmsClient.FrameReceivedHandler handler)
        {
            _proto.AddResponseReceivedHandler(handler);
        }

        /// <summary>
        /// Удалить обработчик полученных кадров
        /// </summary>
        /// <param name="handler">Обработчик</param>
        public void RemoveReceivedHandler(NmsClient.FrameReceivedHandler handler)
        {
            _proto.RemoveResponseReceivedHandler(handler);
        }

        private List<byte> _dbuf = new List<byte>();

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="mif">Подключение к устройству</param>
        /// <param name="proto">Протокол обмена</param>
        /// <param name="handler">Обработчик полученных кадров</param>
        public ValueRouter(ConnectionBase mif, NmsClient proto, NmsClient.FrameReceivedHandler handler)
        {
            _mif = mif;
            _mif.SetEventHandler(new ConnectionBase.ConnectionEventHandler(this.OnConnectionEvent));
            if (!_mif.IsConnected())
            {
                _mif.Open();
            }
            _proto = proto;
            _proto.AddResponseReceivedHandler(handler);
        }

        private void OnConnectionEvent(object sender, ConnectionBase.ConnectionEvent e)
        {
            if (e == ConnectionBase.ConnectionEvent.RX_BYTES)
            {
                _mif.Receive(_dbuf);
                _proto.PushReceivedBytes(_dbuf);
                _dbuf.Clear();
            }
        }

        private void SendData(object sender, List<byte> data)
        {
            _mif.Send(data);
        }
    }
}
