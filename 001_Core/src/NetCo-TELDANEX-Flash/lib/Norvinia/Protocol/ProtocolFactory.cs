/*
 * Turns a device settings string into a protocol object. One pattern, TraceSw.gM(), supplies a
 * protocol name group and a settings group, and DecodeSettings splits the settings text into
 * key/value pairs. The name then selects ProtocolTransparent, ProtocolNMS or TextProtocol, each
 * given the same dictionary.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Norvinia.Configuration;
using Norvinia.Diagnostics;
using df;

namespace Norvinia.Protocol
{
	/// <summary>
	/// Implementation of protocol interface factory.
	/// </summary>
	public static class ProtocolFactory
	{
		private static Dictionary<string, string> DecodeSettings(string settings)
		{
			Regex valuePattern = new Regex(TraceSw.gk());
			Dictionary<string, string> ret = new Dictionary<string, string>();
			// Each match adds one pair, and no match yields an empty dictionary; a repeated key
			// makes Dictionary.Add throw ArgumentException.
			for ( Match m = valuePattern.Match(settings); m.Success; m = m.NextMatch())
			{
				ret.Add(m.Groups[TraceSw.gL()].Value, m.Groups[TraceSw.gl()].Value);
			}

			return ret;
		}

		public static string GetProtocolName(string deviceSettings)
		{
			Regex protocolPattern = new Regex(TraceSw.gM(), RegexOptions.IgnoreCase);
			Match m = protocolPattern.Match(deviceSettings);

			// Returns null instead of throwing when the string does not match, unlike GetProtocol.
			if ( m.Success )
			{
				return m.Groups[TraceSw.gm()].Value;
			}
			else
			{
				return null;
			}
		}

		public static IProtocol GetProtocol(string deviceSettings)
		{
			Regex protocolPattern = new Regex(TraceSw.gM(), RegexOptions.IgnoreCase);
			Match m = protocolPattern.Match(deviceSettings);

			if ( m.Success )
			{
				Dictionary<string, string> settingsDictionary =
					DecodeSettings(m.Groups[TraceSw.gN()].Value);
				string protocolName = m.Groups[TraceSw.gm()].Value;
				// TraceSw.gn() is an alias for TraceSw.gO(), so both build ProtocolNMS; these name
				// comparisons are case-sensitive even though the pattern match is not.
				if (protocolName == TraceSw.gn())
				{
					protocolName = TraceSw.gO();
				}
				if (protocolName == TraceSw.go())
				{
					// The dictionary is passed to the constructor and also assigned to
					// ProtocolSettings.
					return new ProtocolTransparent(settingsDictionary) { ProtocolSettings = settingsDictionary };
				}
				else if (protocolName == TraceSw.gO())
				{
					return new ProtocolNMS(settingsDictionary) { ProtocolSettings = settingsDictionary };
				}
				else if (protocolName == TraceSw.gP())
				{
					return new TextProtocol(settingsDictionary) { ProtocolSettings = settingsDictionary };
				}
				else
				{
					// An unrecognized name is logged, then thrown as a plain Exception.
					Trace.Error(TraceSw.gp() +
						m.Groups[TraceSw.gm()].Value);
					throw new Exception(TraceSw.gQ() +
						m.Groups[TraceSw.gm()].Value);
				}
			}
			else
			{
				// A settings string that does not match is logged and thrown in full.
				Trace.Error(TraceSw.gq() + deviceSettings);
				throw new Exception(TraceSw.gR() + deviceSettings + TraceSw.c());
			}
		}
	}
}
