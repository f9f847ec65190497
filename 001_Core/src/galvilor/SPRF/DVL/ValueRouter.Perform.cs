namespace App.Logging {
    using Messages;

    public partial class ValueRouter
    {
        /// <summary>
        /// Выполнить запрос через протокол и дождаться ответа
        /// </summary>
        /// <param name="request">Запрос</param>
        /// <returns>Ответ (null, если ответа нет)</returns>
        public Response Perform(Request request)
        {
            request.SetSendDataHandler(SendData);
            _proto.BeginTransaction(0, request);
            return (Response)request.GetResponse();
        }
    }
}
