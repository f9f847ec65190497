/*
 * Builds an NMS write request: the operation is set to SET, then the route, then a write command
 * carrying the value bytes, and then the frame is created.
 */
using Norvinia;
using Norvinia.Data.Nms1;
using Norvinia.Protocol.Transaction;


namespace Norvinia.Protocol.Nmsg1v2
{
    public class NMSSetValueRequest : NMSRequest
    {
        public NMSSetValueRequest(NMSAddress source, NMSAddress destination, NMSValueID valueID, byte[] value)
        {
            this.OperType = TransactionItem.trnOperType.SET;
            this.SetRoute(source, destination);
            this.SetCommand(valueID, value);
            this.CreateFrame();
        }
    }
}
