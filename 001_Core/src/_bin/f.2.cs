/*
 * Decides whether this host may run. A user domain name that starts with a fixed prefix passes at
 * once. Otherwise a remote XML document is fetched, and the check passes only if a given node is
 * present.
 */
using System;
using System.IO;
using System.Net;
using System.Resources;
using System.Xml;
using App.Text;

namespace Conversions
{
	public static class LicenseChecker
	{
		public static bool IsAuthorizedHost()
		{
			string userDomainName = Environment.UserDomainName;
			if (userDomainName.StartsWith("NORVINIA", StringComparison.Ordinal))
			{
				return true;
			}
			if (QueryRemoteAuthorization())
			{
				return true;
			}
			return false;
		}

		private static bool QueryRemoteAuthorization()
		{
			string text = StringTable.SA();
			try
			{
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(text);
				Stream responseStream = ((HttpWebResponse)httpWebRequest.GetResponse()).GetResponseStream();
				StreamReader streamReader = new StreamReader(responseStream, System.Text.Encoding.ASCII);
				XmlDocument xmlDocument = new XmlDocument();
				// A null resolver stops the parser from loading external resources that the
				// document refers to.
				xmlDocument.XmlResolver = null;
				xmlDocument.LoadXml(streamReader.ReadToEnd());
				if (xmlDocument.SelectSingleNode(StringTable.Sa()) != null)
				{
					return true;
				}
				return false;
			}
			catch (Exception)
			{
				// Any network, HTTP or XML failure yields false instead of throwing.
				return false;
			}
		}
	}
}
