/*
 * Abstract base for request transactions: construction marks the type REQUEST, and each subclass
 * must supply its response message.
 */
using Protocol;

namespace Messages2
{
    public abstract class RequestTransaction : Transaction
    {
        public RequestTransaction()
        {
            SetTransactionType(TransactionType.REQUEST);
        }

        public abstract ResponseMessage GetResponse();
    } //
}
