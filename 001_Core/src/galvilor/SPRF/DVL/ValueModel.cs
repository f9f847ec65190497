namespace App.Logging {
    using System;
    using Conversions;
    using Messages;
    using Messages2;
    using Protocol;
    using App.Text;

    /// <summary>
    /// Данный класс предоставляет возможность читать свойства устройства и посылаять ему свойства
    /// </summary>
    public class ViewModelBridge
    {
        private ValueRouter _handlers;
        private ValueBaseWorker _vm;
        private Response _lastResponse;
        private NmsDatabase _model;
        /// <summary>
        /// Сколько свойств получено
        /// </summary>
        public int _counter = 0;
        private NmsId _reqVID;

        public Response LastResult() { return _lastResponse; }

        public ViewModelBridge(ConnectionBase mif, NmsClient proto, NmsDatabase model)
        {
            _handlers = new ValueRouter(mif, proto, null);
            _model = model;
        }

        private void NotifyReceived(object sender, Packet vp)
        {
            if (vp.GetCommand() is ValueMessage)
            {
                ValueMessage cid = (ValueMessage)vp.GetCommand();
                _vm.SetValue(cid.Id(), ValueFactory.GetProperty(_model, cid));
                _counter++;
            }
        }

        public void NotifyReceivedWhileQuering(object sender, Packet vp)
        {
            if (vp.GetCommand() is ValueMessage)
            {
                ValueMessage cid = (ValueMessage)vp.GetCommand();
                _vm.SetValue(_reqVID, ValueFactory.GetProperty(_model, cid));
            }
            else if (vp.GetCommand() is ErrorMessage)
            {
                ErrorMessage rid  = (ErrorMessage)vp.GetCommand();
                _vm.SetError(_reqVID, rid.ErrorCode());
            }
        }
        /// <summary>
        /// Чтение всех идентификаторов свойств
        /// </summary>
        /// <param name="srcDom">АДРЕС отправителя</param>
        /// <param name="dstDom">АДРЕС получателя</param>
        /// <returns>Результат чтения</returns>
        public ValueBaseWorker RunGetOne(Address srcDom, Address dstDom)
        {
            ValueBaseWorker vm = new ValueBaseWorker();
            RunGetOneAll(srcDom, dstDom, vm);
            return vm;
        }

        /// <summary>
        /// Чтение всех идентификаторов свойств
        /// </summary>
        /// <param name="srcDom">АДРЕС отправителя</param>
        /// <param name="dstDom">АДРЕС получателя</param>
        /// <param name="vm">Средство хранения значения</param>
        public void RunGetOneAll(Address srcDom, Address dstDom, ValueBaseWorker vm)
        {
            _vm = vm;
            _handlers.AddReceivedHandler(NotifyReceived);
            _lastResponse = _handlers.Perform(new GetAllRequest(srcDom, dstDom));
            _handlers.RemoveReceivedHandler(NotifyReceived);
        }

        /// <summary>
        /// Установка режима доступа узла
        /// </summary>
        /// <param name="srcDom">АДРЕС отправителя</param>
        /// <param name="dstDom">АДРЕС получателя</param>
        /// <param name="vm">Средство хранения значения</param>
        private void getLevelId(Address srcDom, Address dstDom, ValueBaseWorker vm)
        {
            NmsId propId = (NmsId)StringTable.GetAccessModeId();
            ValueCodec propVal = new ValueCodec(ValueBase.DataType.Access1, StringTable.GetAccessModeId(), _model.GetDescriptor(propId).GetChoices().GetKeyForValue(StringTable.GetAccessModeValue()));
            _lastResponse = _handlers.Perform(new SetRequest(srcDom, dstDom, propId, propVal.DataBytes));
            if (!((ResponseMessage)_lastResponse).OtherTransaction()) // Проверка на обязательность ответа
                throw new Exception(StringTable.GetAccessModeErrorText());
        }

        /// <summary>
        /// Установка режима сохранения узлу
        /// </summary>
        /// <param name="srcDom">АДРЕС отправителя</param>
        /// <param name="dstDom">АДРЕС получателя</param>
        private void setSilentLevel(Address srcDom, Address dstDom)
        {
            NmsId propId = (NmsId)StringTable.LookupString1018();
            ValueCodec propVal = new ValueCodec(ValueBase.DataType.BOOLEAN, StringTable.LookupString1018(), _model.GetDescriptor(propId).GetChoices().GetKeyForValue(StringTable.GetSaveModeValue()));
            _lastResponse = _handlers.Perform(new SetRequest(srcDom, dstDom, propId, propVal.DataBytes));
            if (!((ResponseMessage)_lastResponse).OtherTransaction()) // Проверка на обязательность ответа
                throw new Exception(StringTable.GetSaveModeErrorText());
        }

        /// <summary>
        /// Установить идентификаторы для имеющихся свойств
        /// </summary>
        /// <param name="srcDom">АДРЕС отправителя</param>
        /// <param name="dstDom">АДРЕС получателя</param>
        /// <param name="vm">Модель содержащая свойства</param>
        public void RunSetAll(Address srcDom, Address dstDom, ValueBaseWorker vm)
        {
            getLevelId(srcDom, dstDom, vm);

            foreach (NmsId itm in vm.GetAllIdsToSet())
            {
                _reqVID = itm;
                RunSetOne(srcDom, dstDom, vm, itm);
            }
            setSilentLevel(srcDom, dstDom);

            vm.Clear();
        }

        /// <summary>
        /// Установить значение для свойства
        /// </summary>
        /// <param name="srcDom">АДРЕС отправителя</param>
        /// <param name="dstDom">АДРЕС получателя</param>
        /// <param name="vm">Модель содержащая свойства</param>
        /// <param name="reqId">Идентификатор свойства, которое надо установить</param>
        public void RunSetOne(Address srcDom, Address dstDom, ValueBaseWorker vm, NmsId reqId)
        {
            _reqVID = reqId;
            _vm = vm;
            _handlers.AddReceivedHandler(NotifyReceivedWhileQuering);
            _lastResponse = _handlers.Perform(new SetRequest(srcDom, dstDom, _reqVID, vm.GetItem(_reqVID).ModelValue.GetBytes()));
            _handlers.RemoveReceivedHandler(NotifyReceivedWhileQuering);
        }

        /// <summary>
        /// Прочитать значение свойства
        /// </summary>
        /// <param name="srcDom">АДРЕС отправителя</param>
        /// <param name="dstDom">АДРЕС получателя</param>
        /// <param name="vm">Модель содержащая свойства</param>
        /// <param name="reqId">Идентификатор свойства, которое надо прочитать</param>
        public void RunGetOneById(Address srcDom, Address dstDom, ValueBaseWorker vm, NmsId reqId)
        {
            _handlers.AddReceivedHandler(NotifyReceivedWhileQuering);
            _reqVID = reqId;
            _vm = vm;
            _lastResponse = _handlers.Perform(new GetRequest(srcDom, dstDom, _reqVID));
            _handlers.RemoveReceivedHandler(NotifyReceivedWhileQuering);
        }

    }
}
