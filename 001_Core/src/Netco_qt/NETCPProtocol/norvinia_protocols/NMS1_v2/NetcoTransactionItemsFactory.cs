/*
 * Turns an NMS transaction item into a text transaction item carrying its operation name and
 * device addresses. Only GET, SET, VALUE, PING and STATUS set an operation name; other types keep
 * whatever the new text item starts with. Items of type REQUEST are cast to NMSRequest and items
 * of type RESPONSE to NMSResponse, so items of those types must be those classes.
 */
using Norvinia.Protocol.Nmsg1v2;
using Norvinia.Protocol.Transaction;
using System;

namespace Norvinia.Protocol.Nmsg1v2
{
	public static class NMSTransactionItemFactory
	{
		public static TextTransactionItem ReturnTexTransactionItem(TransactionItem item)
		{
			TextTransactionItem t = new TextTransactionItem();

			if (item.OperType == TransactionItem.trnOperType.GET)
				t.operation = df.gs.P();
			else if (item.OperType == TransactionItem.trnOperType.SET)
				t.operation = df.gs.Q();
			else if (item.OperType == TransactionItem.trnOperType.VALUE)
				t.operation = df.gs.iN();
			else if (item.OperType == TransactionItem.trnOperType.PING)
				t.operation = df.gs.@in();
			else if (item.OperType == TransactionItem.trnOperType.STATUS)
				t.operation = df.gs.iO();

			if (item.GetTransactionItemType() == TransactionItem.trnType.REQUEST)
			{
				NMSRequest r = (NMSRequest)item;
				t.fromdevice = r.GetSourceDevice().ToString();
				t.todevice = r.GetDestinationDevice().ToString();
			}
			else if (item.GetTransactionItemType() == TransactionItem.trnType.RESPONSE)
			{
				NMSResponse r = (NMSResponse)item;
				// Response addresses are cast to UInt16 before printing, so they appear as plain
				// numbers. Request addresses use NMSAddress.ToString.
				t.fromdevice = ((UInt16)r.GetSourceDevice()).ToString();
				t.todevice = ((UInt16)r.GetDestinationDevice()).ToString();
			}
			return t;
		}
	}
}
