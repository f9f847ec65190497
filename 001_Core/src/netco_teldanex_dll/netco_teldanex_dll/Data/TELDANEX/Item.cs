using System.Collections.Generic;
using System;

namespace Norvinia.Data.TELDANEX
{
	/// <summary>
	/// Struct God Object containing trasnport informarion as filenames and byte encoders, its configuration for transfer
	/// and all related information about the item to transfer.
	/// </summary>
	public struct Item
	{

		public string productName;
		// passing opportunities to devices to pretransfer and posttransfer
		public List<Method> identificationMethods, inittransfer, prerun, postrun;
		// transfer 
		public string attachmentid, version, attachment;
		public int required;
		public string encryption;
		public string expression;
		public int reboot;
		public string selectors;
	}


	public struct Method
	{
		public string protocol;
		public MethodRequest request;
		public string response;
		public string subunit;
		public string id;
	}

	public struct MethodRequest
	{
		public string type;
		public string id;
		public string data;
	}
}
