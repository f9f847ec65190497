/*
 * Request-kind transaction that ProcessTransaction adds to the output list when building an
 * operation throws; the error details sit in its inherited fields.
 */
using Protocol;
using Messages2;

namespace Messages
{
    public class ErrorTransaction : RequestTransaction
    {
        private ResponseMessage _response;

        public ErrorTransaction()
        {
            SetTransactionType(Transaction.TransactionType.REQUEST);
        }

        public override ResponseMessage GetResponse()
        {
            return _response;
        }
    } // end class
}
