/*
 * Builds an NMS read request. Each constructor marks the operation as GET, sets the route, then
 * the read command, then calls CreateFrame. CreateFrame comes last because it packs the route and
 * command that are already stored.
 */
using Norvinia;
using Norvinia.Data.Nms1;
using Norvinia.Protocol.Transaction;


namespace Norvinia.Protocol.Nmsg1v2
{
    public class NMSGetValueRequest : NMSRequest
    {
        public NMSGetValueRequest(NMSAddress source, NMSAddress destination, NMSValueID valueID)
        {
            this.OperType = TransactionItem.trnOperType.GET;
            this.SetRoute(source, destination);
			this.SetCommand(valueID);
            this.CreateFrame();
        }
        /// <summary>
        /// The caller's atoms are copied in first because SetCommand reads them. Exactly one atom
        /// with ArrIdx 0 or more turns the read into an array GetItem.
        /// </summary>
        public NMSGetValueRequest(ref TransactionDataList bdal, NMSAddress source, NMSAddress destination, NMSValueID valueID)
        {
            this.CopyBDADataFrom(ref bdal);

            this.OperType = TransactionItem.trnOperType.GET;
            this.SetRoute(source, destination);
			this.SetCommand(valueID);
            this.CreateFrame();
        }

    }
}
