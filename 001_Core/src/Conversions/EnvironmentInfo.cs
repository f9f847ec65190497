/*
 * Reports facts about the running operating system, process and assemblies, and converts paths
 * between separator styles. The platform checks all read Environment.OSVersion.Platform.
 * IsUnixPlatform picks the separator that ResolveFullPath uses to walk up from the current
 * directory. LookupKnownVersion matches input against a fixed table. GetOutputPath builds a file
 * path inside the executing assembly's directory.
 */
using System;
using App.Text;

namespace Conversions
{
	public static class EnvironmentInfo
	{
		/// <summary>
		/// Each entry must split on ',' into exactly two parts, a result and a version prefix;
		/// LookupKnownVersion skips entries with any other count.
		/// </summary>
		private static string[] knownVersionList = new string[] { 
			StringTable.rU(), StringTable.ru(), StringTable.rV(), StringTable.rv(), StringTable.rW(), StringTable.rw(), StringTable.rX(), StringTable.rx(), StringTable.rY(), StringTable.ry(), 
			StringTable.rZ(), StringTable.rz()
		};

		public static string GetOsVersionString()
		{
			return Environment.OSVersion.ToString();
		}

		public static string GetVersionDetails()
		{
			_ = Environment.OSVersion.Version.MajorRevision;
			_ = Environment.OSVersion.Version.MinorRevision;
			// Gives the same result as GetShortVersion: the major number, a separator text, then
			// the minor number.
			return Environment.OSVersion.Version.Major.ToString() + StringTable.GetCachedText540() + Environment.OSVersion.Version.Minor.ToString();
		}

		public static string GetShortVersion()
		{
			return Environment.OSVersion.Version.Major.ToString() + StringTable.GetCachedText540() + Environment.OSVersion.Version.Minor.ToString();
		}

		public static bool IsUnixPlatform()
		{
			PlatformID platform = Environment.OSVersion.Platform;
			// Both PlatformID.Unix and the raw platform value 128 count as Unix here.
			if (platform == PlatformID.Unix || (int)platform == 128)
			{
				return true;
			}
			return false;
		}

		public static string GetPlatformName()
		{
			PlatformID platform = Environment.OSVersion.Platform;
			if (platform == PlatformID.Unix || (int)platform == 128)
			{
				return StringTable.rp();
			}
			if (platform == PlatformID.MacOSX)
			{
				return StringTable.rQ();
			}
			// Any platform not matched above falls through to this name.
			return StringTable.rq();
		}

		public static string GetDirectorySeparatorString()
		{
			if (IsUnixPlatform())
			{
				return StringTable.GetCachedText391();
			}
			return StringTable.GetString211();
		}

		public static char GetDirectorySeparatorChar()
		{
			if (IsUnixPlatform())
			{
				return '/';
			}
			return '\\';
		}

		public static string ToNativePath(string path)
		{
			string search = StringTable.GetCachedText391();
			string replace = StringTable.GetString211();
			// The search and replace pair is swapped only when the lowercased platform name
			// contains the given text.
			if (GetPlatformName().ToLower().Contains(StringTable.rR()))
			{
				search = StringTable.GetString211();
				replace = StringTable.GetCachedText391();
			}
			return path.Replace(search, replace);
		}

		public static string ResolveFullPath(string inSubPath)
		{
			string currentDirectory = Environment.CurrentDirectory;
			string text = ToNativePath(inSubPath);
			string prefix = StringTable.qC() + GetDirectorySeparatorString();
			// Each leading copy of the prefix removes one trailing segment of the current
			// directory, so two copies turn a directory ending in segments a, b, c into one ending
			// at a.
			while (text.StartsWith(prefix))
			{
				int num = currentDirectory.LastIndexOf(GetDirectorySeparatorString());
				// When no separator is left, the directory stays as it is, but the prefix is still
				// stripped from the path.
				if (num >= 0)
				{
					currentDirectory = currentDirectory.Substring(0, num);
				}
				text = text.Substring(prefix.Length);
			}
			// An empty remainder returns the trimmed directory with no separator added.
			if (text.Length > 0)
			{
				currentDirectory = currentDirectory + GetDirectorySeparatorString() + text;
			}
			return currentDirectory;
		}

		public static string LookupKnownVersion(string inVersion)
		{
			string text;
			string text2;
			// All three variables start as the same default, which is returned when no entry
			// matches.
			string text3 = (text = (text2 = StringTable.GetString2()));
			foreach (string text4 in knownVersionList)
			{
				string[] array2 = text4.Split(',');
				if (array2.Length == 2)
				{
					text2 = array2[0];
					text3 = array2[1];
					// A match works in either direction: the input starts with the entry's
					// version, or the trimmed entry starts with the trimmed input. Later matches
					// overwrite earlier ones, so the last match in table order wins.
					if (inVersion.IndexOf(text3.Trim()) == 0)
					{
						text = text2;
					}
					if (text3.Trim().IndexOf(inVersion.Trim()) == 0)
					{
						text = text2;
					}
				}
			}
			return text;
		}

		public static string GetAppDomainName()
		{
			return AppDomain.CurrentDomain.FriendlyName;
		}

		public static string GetOutputPath(string inFilename = null)
		{
			string fileName = GetAppDomainName();
			if (!fileName.Contains(StringTable.GetCachedText540()))
			{
				fileName += StringTable.rr();
			}
			string text = GetAssemblyDirectory();
			if (string.IsNullOrEmpty(inFilename))
			{
				// When no file name is given, one is built from the (possibly extended) domain
				// name.
				inFilename = fileName + StringTable.Rl();
			}
			text = System.IO.Path.Combine(text, inFilename);
			return text;
		}

		public static string GetAssemblyDirectory()
		{
			string text = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
			// The two checks run in order, so both prefixes can be stripped, by fixed counts of
			// six and then five characters.
			if (text.StartsWith(StringTable.rS()))
			{
				text = text.Remove(0, 6);
			}
			if (text.StartsWith(StringTable.rs()))
			{
				text = text.Remove(0, 5);
			}
			return text;
		}

		public static string GetEntryDirectory()
		{
			string entryLocation = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
			int j = entryLocation.IndexOf(StringTable.rT());
			if (j < 0)
			{
				j = entryLocation.IndexOf(StringTable.rt());
			}
			// GetFullPath runs only when a marker is found at index 2 or later; otherwise the path
			// is returned unchanged.
			if (j > 1)
			{
				entryLocation = System.IO.Path.GetFullPath(entryLocation);
			}
			return entryLocation;
		}

		public static string GetAssemblyVersion()
		{
			return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
		}
	}
}
