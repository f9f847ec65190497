/*
 * Turns connection strings into configured connection objects. CreateConnection first rewrites
 * shorthand forms such as dotted addresses, host:port text and single-letter schemes into the
 * media:parameters form. It then splits that text with mediaTypeRegExp into a media name and
 * key=value pairs, builds the matching connection class and copies prefix, suffix, timeout and
 * simulation settings onto it. The same regex and ParseParameters also serve
 * ConnectionBase.Initialize and NormalizeMediaType, which reduces a string to a per-media key.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using App.Logging;
using Conversions;
using Messages2;


namespace Protocol
{
	public static class MediaTypeParser
	{
		/// <summary>
		/// Pipe-separated parameter names used as the last alternative in mediaTypeRegExp and, with
		/// the pipes removed, in the unsupported-protocol error text.
		/// </summary>
		private static string mediaList = Media.cRVCID + "|" + Media.cCONNTMO + "|" + Media.cPREFIXTYPE + "|" + Media.cPREFIX + "|" + Media.cPREFIX_RES + "|" + Media.cSUFFIXTYPE + "|" + Media.cSUFFIX + "|" + Media.cSUFFIX_RES + "|" + Media.cITF + "|"
						+ Media.cIPV4 + "|" + Media.cIPV6 + "|" + Media.cPROTOCOL + "|" + Media.cSRCPORT + "|" + Media.cDSTPORT + "|" + Media.cTHR + "|" + Media.cCOM + "|" + Media.cFD + "|" + Media.cFILENAME + "|" + Media.cBAUDRATE + "\",*";
		private static Regex mediaTypeRegExp = new Regex("^(?<Media>[a-z|0-9|.]*):(?:(?>//)|(?:(/?))|(?:(~))|(?:([a-z]*://)))(?:(.*)]$|(?<Parameters>.*)$|(\"" + mediaList + "))");
		/// <summary>
		/// Each key of lowercase letters or underscores takes the text up to the next ';', so a
		/// final pair without ';' is not matched. Example: 'a=1;b_c=x;d=2' yields a=1 and b_c=x
		/// only.
		/// </summary>
		private static Regex parametersRegExp = new Regex("(?<key>[a-z_]+)=(?<value>.*?);");

		private static string GetGroupValue(string input, string groupName, Regex regex)
		{
			string result = string.Empty;
			Match match = regex.Match(input);
			if (match.Success)
			{
				result = match.Groups[groupName].Value;
			}
			return result;
		}

		public static string GetMediaSubtype(string connectionString)
		{
			return MediaTypeParser.GetGroupValue(connectionString, "Media", MediaTypeParser.mediaTypeRegExp);
		}

		public static string GetMediaParameterText(string connectionString)
		{
			return MediaTypeParser.GetGroupValue(connectionString, "Parameters", MediaTypeParser.mediaTypeRegExp);
		}

		/// <summary>
		/// Later duplicates overwrite earlier ones, so 'a=1;a=2;' yields a=2.
		/// </summary>
		public static Dictionary<string, string> ParseParameters(string parameterText)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			for (Match match = MediaTypeParser.parametersRegExp.Match(parameterText); match.Success; match = match.NextMatch())
			{
				string value = match.Groups["key"].Value;
				if (dictionary.ContainsKey(value))
				{
					dictionary[value] = match.Groups["value"].Value;
				}
				else
				{
					dictionary.Add(value, match.Groups["value"].Value);
				}
			}
			return dictionary;
		}

        /// <summary>
        /// Counts removed characters, which equals the number of occurrences only for a
        /// one-character part; '..' in 'a....b' gives 4, not 2.
        /// </summary>
        private static int CountOccurrences(string text, string part)
        {
            return text.Length - text.Replace(part, "").Length;
        }

		/// <summary>
		/// Returns a new connection, or throws when the normalized text does not match
		/// mediaTypeRegExp or names a media with no connection class.
		/// </summary>
		public static ConnectionBase CreateConnection(string connectionText)
		{
			string text = connectionText;
			int colonIndex = -1;
			if (text == null)
			{
				text = "";
			}
			if (text.ToLower().IndexOf("hsvs://") == 0)
			{
				text = text.Replace(text.Substring(0, 7), "h://c:");
			}
			if (text.IndexOf(".") == 1 || text.IndexOf(".") == 2 || text.IndexOf(".") == 3)
			{
				if (MediaTypeParser.CountOccurrences(text, ".") == 3)
				{
					colonIndex = text.IndexOf(":");
					if (colonIndex > 8)
					{
						text = text.Substring(0, colonIndex) + "/" + text.Substring(colonIndex + 1);
					}
					text = "tcp://" + text;
				}
			}
			if (text.IndexOf("i://") == 0)
			{
				text = "i://c:" + text;
			}
			else if (text.IndexOf("w://") == 0)
			{
				text = "w://d:" + text;
			}
			else if (text.IndexOf("v://") == 0)
			{
				text = "v://d:" + text;
			}
            else if (text.IndexOf("m://") == 0)
            {
                text = "v://d:" + text;
            }
			if (text.IndexOf("i://c:") < 0 && text.IndexOf("w://d:") < 0)
            {
				string host = text;
				int portSeparator = text.IndexOf(":");
				int port = 55555;
				if (portSeparator > 0)
				{
					host = text.Substring(0, portSeparator);
					int.TryParse(text.Substring(portSeparator + 1), out port);
				}
                if (MediaTypeParser.CountOccurrences(host, ".") < 3 && MediaTypeParser.CountOccurrences(host, "/") == 0 && MediaTypeParser.CountOccurrences(host, Media.cSPACE) == 0 && MediaTypeParser.CountOccurrences(host, "\t") == 0 && port > 0 && port <= 65535)
                {
					text = "tcp://" + host;
					if (portSeparator > 0)
					{
						text = text + "/" + port.ToString();
					}
                }
			}
			Match match = MediaTypeParser.mediaTypeRegExp.Match(text);
			if (match.Success)
			{
				Dictionary<string, string> parameters = MediaTypeParser.ParseParameters(match.Groups["Parameters"].Value);
				ConnectionBase connection = null;
                int connectionTimeout = ConfigReader.GetValue(parameters, Media.cCONNTMO, 0);
				string rvcid = ConfigReader.GetValue(parameters, Media.cRVCID, "");
				string prefixType = ConfigReader.GetValue(parameters, Media.cPREFIXTYPE, Media.cPROCESS);
				if (prefixType.Length == 0)
				{
					// When the primary key gives an empty value, a second key is tried, made by
					// replacing the cPREFIX text inside the key name with 'conn_prefix'; the
					// suffix settings below do the same with cSUFFIX and 'conn_suffix'.
					prefixType = ConfigReader.GetValue(parameters, Media.cPREFIXTYPE.Replace(Media.cPREFIX, "conn_prefix"), Media.cPROCESS);
				}
				string prefix = ConfigReader.GetValue(parameters, Media.cPREFIX, "");
				if (prefix.Length == 0)
				{
					prefix = ConfigReader.GetValue(parameters, Media.cPREFIX.Replace(Media.cPREFIX, "conn_prefix"), "");
				}
				string prefixResult = ConfigReader.GetValue(parameters, Media.cPREFIX_RES, "");
				if (prefixResult.Length == 0)
				{
					prefixResult = ConfigReader.GetValue(parameters, Media.cPREFIX_RES.Replace(Media.cPREFIX, "conn_prefix"), "");
				}
				string suffixType = ConfigReader.GetValue(parameters, Media.cSUFFIXTYPE, Media.cPROCESS);
				if (suffixType.Length == 0)
				{
					suffixType = ConfigReader.GetValue(parameters, Media.cSUFFIXTYPE.Replace(Media.cSUFFIX, "conn_suffix"), Media.cPROCESS);
				}
				string suffix = ConfigReader.GetValue(parameters, Media.cSUFFIX, "");
				if (suffix.Length == 0)
				{
					suffix = ConfigReader.GetValue(parameters, Media.cSUFFIX.Replace(Media.cSUFFIX, "conn_suffix"), "");
				}
				string suffixResult = ConfigReader.GetValue(parameters, Media.cSUFFIX_RES, "");
				if (suffixResult.Length == 0)
				{
					suffixResult = ConfigReader.GetValue(parameters, Media.cSUFFIX_RES.Replace(Media.cSUFFIX, "conn_suffix"), "");
				}
				string exceptionMode = ConfigReader.GetValue(parameters, Media.cEXC, "");
				// Simulation settings come from these keys: reads from
				// 'cfgSimItfExceptionCallCount', writes from cTHROUGHPUT, and idle values from
				// 'cfgSimItfIdleExceptionS' and 'cfgSimItfIdleExceptionFreqS', assigned unchanged
				// to the connection fields below.
				int readExceptionCallCount = ConfigReader.GetValue(parameters, "cfgSimItfExceptionCallCount", 0);
				int writeExceptionCallCount = ConfigReader.GetValue(parameters, Media.cTHROUGHPUT, 0);
				int idleExceptionInactMs = ConfigReader.GetValue(parameters, "cfgSimItfIdleExceptionS", 0);
				int idleExceptionFreqS = ConfigReader.GetValue(parameters, "cfgSimItfIdleExceptionFreqS", 15);
                string media = match.Groups["Media"].Value;
				if (media == Media.cSERIAL)
				{
					connection = new SerialConnection(parameters);
				}
				else if (media == Media.cSOCKETTCP)
				{
					connection = new SocketMedia(parameters);
				}
				else if (media == Media.cVPORT)
				{
					connection = new LoopbackChannel(parameters);
				}
				else
				{
	                throw new Exception("Unrecognized protocol in string"+ match.Groups["Media"].Value);
				}
				// The normalized text, not the caller's original, is stored as the connection
				// string.
				connection.SetConnectionString(text);
				connection.RVCID = rvcid;
				connection.CONNPREFIX_TYPE = prefixType;
				connection.CONNPREFIX = prefix;
				connection.CONNPREFIX_RES = prefixResult;
				connection.CONNSUFFIX_TYPE = suffixType;
				connection.CONNSUFFIX = suffix;
				connection.CONNSUFFIX_RES = suffixResult;
				connection.cfgSimExceptionMode = exceptionMode;
				connection.cfgSimReadExceptionCallCount = readExceptionCallCount;
				connection.cfgSimWriteExceptionCallCount = writeExceptionCallCount;
				connection.cfgSimIdleExceptionInactMs = idleExceptionInactMs;
				connection.cfgSimIdleExceptionFreqS = idleExceptionFreqS;
				connection.SetConnectionTimeout(connectionTimeout);
				return connection;
			}
            Logger.LogErrorMessage("Protocol " + connectionText + " is not supported by SerialHeroHal, please use one of " + MediaTypeParser.mediaList.Replace("|", ""));
            throw new Exception("Protocol " + connectionText + " is not supported by SerialHeroHal, please use one of " + MediaTypeParser.mediaList.Replace("|", ""));
						
		}

        public static string NormalizeMediaType(string mediaText)
        {
            string result = mediaText;
            string text = mediaText;
            if (text.IndexOf("v://") == 0)
            {
                text = "v://d:" + text;
            }
            Match match = MediaTypeParser.mediaTypeRegExp.Match(text);
            if (match.Success)
            {
                Dictionary<string, string> parameters = MediaTypeParser.ParseParameters(match.Groups["Parameters"].Value);
                string media = match.Groups["Media"].Value;
                if (!(media == Media.cSERIAL))
                {
                    if (media == Media.cSOCKETTCP)
                    {
                        result = SocketMedia.BuildUniqueId(parameters);
                    }
                    else
                    {
                        if (media == Media.cVPORT)
                        {
                            result = LoopbackChannel.BuildMediaKey(parameters);
                        }
                        else
                        {
                            throw new Exception("Unrecognized protocol in string" + match.Groups["Media"].Value);
                        }
                    }
                }
                else
                {
                    result = SerialConnection.ReadPortName(parameters);
                }
            }
            return result;
        }

		/// <summary>
		/// Adds the available serial port names to supported for serial media. cSOCKETTCP and
		/// cVPORT add nothing, and any other media is only logged, not thrown.
		/// </summary>
		public static void FillSupportedList(string media, ref List<string> supported)
		{
			if (!(media == Media.cSERIAL))
			{
				if (media == Media.cSOCKETTCP || media == Media.cVPORT)
				{
					return; 
				}
			}
			else
			{
				SerialConnection.ListPortNames(ref supported);
				return;
			}
			Logger.LogErrorMessage("Unrecognized protocol in string" + media);
		}
	}
}
