/*
 * Builds SET requests that write data to the value id from source to dest. The overloads differ in
 * what they first take in (nothing, a transaction or a data item list), and the last one also
 * names the array operation. All follow the order route, command, then packet and frame, because
 * RelatedTextItem packs the command built just before it.
 */
namespace Messages
{
    public class SetRequest : Request
    {
        public SetRequest(Protocol.Address source, Protocol.Address dest, App.Logging.NmsId id, byte[] data)
        {
            OperType = Protocol.Transaction.OperationType.SET;
            this.SetRoute(source, dest);
            this.InitSetCommand(id, data);
            this.RelatedTextItem();
        }




        public SetRequest(ref Protocol.Transaction transaction, Protocol.Address source, Protocol.Address dest, App.Logging.NmsId id, byte[] data)
        {
            CopyFrom(ref transaction);
            OperType = Protocol.Transaction.OperationType.SET;
            this.SetRoute(source, dest);
            this.InitSetCommand(id, data);
            this.RelatedTextItem();
        }

        public SetRequest(ref Protocol.DataItemList items, Protocol.Address source, Protocol.Address dest, App.Logging.NmsId id, byte[] data)
        {
            AddDataItems(ref items);
            OperType = Protocol.Transaction.OperationType.SET;
            this.SetRoute(source, dest);
            this.InitSetCommand(id, data);
            this.RelatedTextItem();
        }


        /// <summary>
        /// The operation passes through InitCommandOp, which keeps it only when a single item index
        /// exists; with no index, data is sent unwrapped.
        /// </summary>
        public SetRequest(ref Protocol.DataItemList items, Protocol.Address source, Protocol.Address dest, App.Logging.NmsId id, Protocol.ProtocolHelper.ArrayCommand operation, byte[] data)
        {
            AddDataItems(ref items);
            OperType = Protocol.Transaction.OperationType.SET;
            this.SetRoute(source, dest);
            this.InitCommandOp(id, operation ,data);
            this.RelatedTextItem();
        }
    }
}
