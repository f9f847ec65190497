/*
 * Reports the running assembly's version and title and asks a remote service whether this
 * application version must be updated. FetchRemoteVersion builds a query from a configured base
 * URL, reads an XML reply and maps its status field onto RequirementLevel.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Xml;
using App.Text;

namespace Conversions
{
	public static class VersionReporter
	{
		public static string GetAssemblyVersionString()
		{
			// ToString(4) always gives all four parts, so a version like 2.1 comes back as
			// 2.1.0.0.
			return Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
		}

		public static string GetAssemblyTitle()
		{
			bool flag = Attribute.IsDefined(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
			// This value is returned when the assembly has no title attribute.
			string empty = StringTable.GetString2();
			if (flag)
			{
				AssemblyTitleAttribute assemblyTitleAttribute = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
				if (assemblyTitleAttribute != null)
				{
					empty = assemblyTitleAttribute.Title;
				}
			}
			return empty;
		}

		/// <summary>
		/// Returns false only when the server reports RequirementLevel.Must; network, XML or number
		/// parsing errors propagate as exceptions.
		/// </summary>
		public static bool FetchRemoteVersion(string appid, string appVersion, out RequirementLevel reason, out string message, out string optionalInfo)
		{
			ConfigReader configReader = new ConfigReader(true);
			string url = configReader.GetString(StringTable.SB(), StringTable.Sb());
			// Prepare the web page we will be asking for
			string url2 = url + StringTable.SC() + appid + StringTable.Sc() + appVersion;
			HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url2);
			string responseText;
			using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
			using (Stream responseStream = httpWebResponse.GetResponseStream())
			using (StreamReader streamReader = new StreamReader(responseStream, Encoding.GetEncoding(StringTable.SD())))
			{
				responseText = streamReader.ReadToEnd();
			}
			XmlDocument xmlDocument = new XmlDocument();
			// With no resolver, external DTDs and entities in the reply are not fetched.
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml(responseText);
			XmlNodeList elementsByTagName = xmlDocument.GetElementsByTagName(StringTable.Sd());
			message = elementsByTagName[0].InnerText;
			XmlNodeList elementsByTagName2 = xmlDocument.GetElementsByTagName(StringTable.SE());
			// A status equal to this sentinel means the server reported an error, so its message
			// is thrown instead of returned.
			if (elementsByTagName2[0].InnerText != StringTable.Se())
			{
				reason = (RequirementLevel)Convert.ToUInt32(elementsByTagName2[0].InnerText);
			}
			else
			{
				// error message is what actually would be returned
				throw new ApplicationException(message);
			}
			XmlNodeList elementsByTagName3 = xmlDocument.GetElementsByTagName(StringTable.SF());
			optionalInfo = elementsByTagName3[0].InnerText;   // optional information
			// Any level other than Must, including values with no named member, counts as
			// acceptable.
			if (reason != RequirementLevel.Must)
			{
				return true;
			}
			return false;
		}
	}
}
