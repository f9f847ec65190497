/*
 * Builds a GETALL request whose command is a GetAllValueRequest, routed from source to dest and
 * already wrapped in a packet and frame.
 */
using System.ComponentModel.Design;

namespace Messages
{
    public class GetAllRequest : Request
    {
        public GetAllRequest(Protocol.Address source, Protocol.Address dest)
        {
            OperType = Protocol.Transaction.OperationType.GETALL;
            this.SetRoute(source, dest);
            this.IsControlOperation();
            this.RelatedTextItem();
        }
    }
}
