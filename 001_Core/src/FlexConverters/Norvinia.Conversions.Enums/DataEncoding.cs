using System.Linq;

namespace Norvinia.Conversions
{
	/// <summary>
	/// Different ways to encode/translate bytes and strings with this lib
	/// </summary>
	public enum DataEncoding
    {
		/// <summary>
		/// An array byte is translated to an array of string representing them in hex ascii with a space between,
		/// an array of bytes is translated to its representation in "string" ASCII characters
		/// </summary>
		BinASCHEX,

		/// <summary>
		/// An array of bytes is translated and to a one for one in a strings of bytes represented in one-for-one
		/// ASCII, raw translation.
		/// </summary>
		Raw,
		
		/// <summary>
		/// This class translates to and from bytes and a string ASCII text representation . You should not find  
		/// any bytes <= 0x1F (less than 31, there were 33 "special" ASCII characters)
		/// </summary>
		TextASC,

		/// <summary>
		/// This class translates to and from bytes and a string ASCII text representation . You should not find  
		/// any bytes <= 0x1F (less than 31, there were 33 "special" ASCII characters) but you will find many not AS characters diverted to UTF8 encodings where applicable.
		/// </summary>
		TextUTF8,

		/// <summary>
		/// This method performs the conversion of an array of bytes to a human readable text, with single quotes as 
		/// guards, not including the EOL (CR,LF) and TAB chars in the text portions of the result. Allows simpler 
		/// human parsing even with CR,LF or TABS in a byte stream.
		/// </summary>
		HybridTextSingleQuote,

		/// <summary>
		/// This method performs the conversion of an array of bytes to a human readable text, with double quotes as guards,
		/// not including the EOL (CR,LF) and TAB chars in the text portions of the result. Allows simpler human parsing
		/// even with CR,LF or TABS in a byte stream.
		/// </summary>
		HybridTextDoubleQuote
    }
}
