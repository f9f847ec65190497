/*
 * Picks a text-transaction converter by protocol name: the NMS name goes to
 * NMSTransactionItemFactory and the transparent name to ProtocolTransparent, while the TRN name
 * and any other name return null, so callers must handle a null item.
 */
using Norvinia.Conversions;
using Norvinia.Diagnostics;
using Norvinia.Protocol;
using Norvinia.Protocol.Nmsg1v2;

namespace Norvinia.Protocol.Transaction
{
    public class TransactionFactory
    {
        public static TextTransactionItem ReturnTexTransactionItem (string protocolname, TransactionItem atci)
        {
            // The names are compared with exact, case-sensitive string equality.
            if (protocolname == NorviniaStrings.CONST7_NMS)
            {
                return NMSTransactionItemFactory.ReturnTexTransactionItem (atci);
            }
            else
                if (protocolname == NorviniaStrings.CONST18_TRANSP)
            {
                return ProtocolTransparent.ReturnTextTransactionItem (atci);
            }
            #region evolution of other protocols
            else
                    if (protocolname == NorviniaStrings.CONST11_TRN)
            {
                return null;
            }
            else
            {
                return null;

            }
            #endregion
        }
    }
}
