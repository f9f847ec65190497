/*
 * Builds GET requests that read the value named by id from source to dest. The overloads differ
 * only in what they first take in: nothing, a whole transaction, a transaction with or without its
 * content, or a list of data items. Each then runs the same steps in the same order: set the
 * route, build the command, then wrap both in a packet and frame.
 */
namespace Messages
{
    public class GetRequest : Request
    {
        public GetRequest(Protocol.Address source, Protocol.Address dest, App.Logging.NmsId id)
        {
            OperType = Protocol.Transaction.OperationType.GET;
            this.SetRoute(source, dest);
            this.InitCommand(id);
            this.RelatedTextItem();
        }


        public GetRequest(ref Protocol.Transaction transaction, Protocol.Address source, Protocol.Address dest, App.Logging.NmsId id)
        {
            CopyFrom(ref transaction);
            OperType = Protocol.Transaction.OperationType.GET;
            this.SetRoute(source, dest);
            this.InitCommand(id);
            this.RelatedTextItem();
        }

        public GetRequest(ref Protocol.Transaction transaction, Protocol.Address source, Protocol.Address dest, App.Logging.NmsId id, bool primary)
        {
            // The primary flag chooses between copying the transaction in full or without its
            // content; everything after this is the same as in the other overloads.
            if (primary)
                CopyFrom(ref transaction);
            else
                CopyFromWithoutContent(ref transaction);

            OperType = Protocol.Transaction.OperationType.GET;
            this.SetRoute(source, dest);
            this.InitCommand(id);
            this.RelatedTextItem();
        }

        public GetRequest(ref Protocol.DataItemList items, Protocol.Address source, Protocol.Address dest, App.Logging.NmsId id)
        {
            AddDataItems(ref items);
            OperType = Protocol.Transaction.OperationType.GET;
            this.SetRoute(source, dest);
            this.InitCommand(id);
            this.RelatedTextItem();
        }
    }
}
