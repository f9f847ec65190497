/*
 * Defines two Transaction subclasses. The response constructor sets type RESPONSE, then copies the
 * request's state and links the two transactions to each other. The spontaneous message only sets
 * its type.
 */
using System.Security.Cryptography;
using Ionic.Zlib;
using Protocol;
using App.Logging;
using App.Text;

namespace Messages2
{
    public class ResponseMessage : Transaction
    {
        /// <summary>
        /// Read by OtherTransaction and written by SetValid; nothing else here sets it, so it
        /// starts false.
        /// </summary>
        private bool _valid;
        [System.Runtime.CompilerServices.SpecialName]
        public bool OtherTransaction()
        {
            return _valid;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetValid(bool l)
        {
            _valid = l;
        }

        public ResponseMessage(RequestTransaction l) : base()
        {
            base.SetTransactionType(Transaction.TransactionType.RESPONSE);
            this.CopyFromRequest(l);
        }

        private void CopyFromRequest(RequestTransaction l)
        {
            this.SetRelatedTextItem(l.RelatedTextItem());
            // The link goes both ways: this response points to the request, and the request now
            // points back to this response.
            base.SetOtherTransaction((Transaction)l);
            l.SetOtherTransaction((Transaction)this);
            this.TextTrnItemsTotal = l.TextTrnItemsTotal;
            this.TextTrnItemsThis = l.TextTrnItemsThis;
            this.dtTrnStart = l.dtTrnStart;
            this.AckDurationMs = l.AckDurationMs;
            this.TriesLeft = l.TriesLeft;
            // The request's error text is copied only when it has some and this response has none,
            // so error text already set is kept.
            if (l.OptErrorText.Length > 0 && this.OptErrorText.Length == 0)
            {
                this.OptErrorText = l.OptErrorText;
            }

            this.AddrFromAsString = l.AddrFromAsString;
            this.AddrToAsString = l.AddrToAsString;
            this.OptDelayMs = l.OptDelayMs;
        }

        /// <summary>
        /// Returns null for any key unless overridden.
        /// </summary>
        public virtual string LookupText2(int l)
        {
            return null;
        }
    }

    public class SpontaneousMessage : Transaction
    {
        public bool _valid;
        public SpontaneousMessage() : base()
        {
            this.SetTransactionType(Transaction.TransactionType.SPONTANEOUS);
        }

        public virtual string LookupText(int l)
        {
            return null;
        }
    }
}
