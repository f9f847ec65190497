/*
 * Packs a 16-bit address whose low 12 bits hold an offset and whose top 4 bits hold a subunit, and
 * builds it from a raw number, from an offset and subunit pair, or from text. Index and Offset
 * read the low field, and Group and Subunit read the high one. ToString prints only the offset
 * when the subunit is zero and the dotted form otherwise. Implicit conversions let ushort and
 * string values stand in for an Address.
 */
namespace  Protocol
{
	using App.Text;

	public  class  Address
	{
		private const char cSubunitSeparator = '.';
		private ushort _address;
	   
		public  ushort  Index
		{
		   get { return (ushort)(_address & 0x0fff); }
		}
	   
		public  byte  Group
		{
		   get { return (byte)(_address >> 12); }
		}
	   
		private  void  SetSubunit(byte value)
		{
		   // ORs the low 4 bits of value into bits 12-15 without clearing them first, so the top
		   // bits must already be zero; both callers mask _address to 0x0fff beforehand.
		   _address |= (ushort)( (value & 0x0f) << 12 );
		}
	   
		public  ushort  Subunit()
		{
		   return (ushort)((_address & 0xf000)>>12);
		}
	   
		public  ushort  Offset()
		{
		   return (ushort)(_address & 0x0fff);
		}

		/// <summary>
		/// Example: Address(5, 2) stores 0x2005, so Offset() is 5 and Subunit() is 2; an offset
		/// above 0x0fff loses its upper bits.
		/// </summary>
		public  Address(ushort aAddress, byte aSubunit)
		{
		   _address = (ushort)(aAddress & 0x0fff);
		   SetSubunit(aSubunit);
		}

		public  Address(ushort aAddress)
		{
		   // Keeps all 16 bits as given, so 0x3007 reads back as subunit 3, offset 7.
		   _address = aAddress;
		}

		public  Address(string aAddress)
		{
		   ushort subunit = 0;
		   var newAddress = aAddress.Trim().ToLower();

		   if(newAddress == StringTable.LookupString1079())
				newAddress = StringTable.LookupString1080();
			else if(newAddress == StringTable.LookupString1081())
				newAddress = StringTable.LookupString1082();

		   newAddress = newAddress.Replace(StringTable.LookupString997(), StringTable.GetCachedText392()).Replace(StringTable.LookupString1083(), StringTable.LookupString1084()).Replace(StringTable.LookupString1085(), StringTable.LookupString1086());

		   int separatorPosition = newAddress.IndexOf('.');
		   if(separatorPosition == 0) {
				newAddress  = StringTable.GetCachedText392() + newAddress;
				separatorPosition = 1;
		   }

		   if(separatorPosition >= 0) {
				_address = (ushort)global::Conversions.BinaryText.ParseInt(newAddress.Substring(0, separatorPosition));
				subunit = (ushort)global::Conversions.BinaryText.ParseInt(newAddress.Substring(separatorPosition + 1));
				_address &= 0xFFF;
				SetSubunit((byte)subunit);
		   } else {
				_address = (ushort)global::Conversions.BinaryText.ParseInt(newAddress);
		   }
		}

		public  string  ToDottedString()
		{
		   return Offset().ToString() + StringTable.GetCachedText540() + Subunit().ToString();
		}

		public override string ToString()
		{
		   if(Subunit() == 0) {
				return Offset().ToString();
		   }
		   return ToDottedString();
		}

		public  bool  Matches( Address r1 )
		{
		   if(r1._address == _address)
				return true;
		   return false;
		}
	   
		public  static implicit operator Address(ushort value)
		{
		   return new Address(value);
		}
	   
		public  static implicit operator ushort(Address value)
		{
		   return value._address;
		}

		public  static implicit operator Address(string value)
		{
		   return new Address(value);
		}
	}
}
