using System;
using System.Text.RegularExpressions;
using App.Text;

namespace Conversions
{
	/// <summary>
	/// Version Helpers for compare version informations
	/// </summary>
	public class SemanticVersion
	{
		private uint _major;
		private uint _minor;
		private uint _revision;
		private string _extension;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="version">String for parsing version informations.</param>
		/// <exception cref="System.FormatException">Throws if the string cannot be parsed!</exception>
		public SemanticVersion(string version)
		{
			SemanticVersion.parseVersion(SemanticVersion.RemoveLeadingPrefix(version), out _major, out _minor, out _revision, out _extension);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="version">String for parsing version informations.</param>
		/// <param name="length">Number of leading version parts to skip.</param>
		/// <exception cref="System.FormatException">Throws if the string cannot be parsed!</exception>
		public SemanticVersion(string version, uint length)
		{
			version = SemanticVersion.RemoveLeadingPrefix(version);
			version = SemanticVersion.trimVersion(version, length);

			SemanticVersion.parseVersion(version, out _major, out _minor, out _revision, out _extension);
		}

		/// <summary>
		/// Gets the Major version
		/// </summary>
		public uint Major
		{
			get { return _major; }
			set { _major = value; }
		}

		/// <summary>
		/// Gets the Minor version
		/// </summary>
		public uint Minor
		{
			get { return _minor; }
			set { _minor = value; }
		}

		/// <summary>
		/// Gets the Revision version
		/// </summary>
		public uint Revision
		{
			get { return _revision; }
			set { _revision = value; }
		}

		/// <summary>
		/// Gets the additional extension of the version
		/// </summary>
		public string Extension
		{
			get { return _extension; }
			set { _extension = value; }
		}
		
		private static void parseVersion(string inVersion, out uint major, out uint minor, out uint revision, out string extVersion)
		{
			Regex parseRegex = new Regex(StringTable.Sf());
			Match parseMatch = parseRegex.Match(inVersion);
			major = 0;
			minor = 0;
			revision = 0;
			extVersion = string.Empty;

			try
			{
				if (parseMatch.Success == true && parseMatch.Groups.Count > 2)
				{
					GroupCollection versionGroups = parseMatch.Groups;

					major = uint.Parse(versionGroups[1].Value);
					minor = uint.Parse(versionGroups[2].Value);
					if (parseMatch.Groups.Count > 3 &&
						String.IsNullOrEmpty(versionGroups[3].Value) == false)
						revision = uint.Parse(versionGroups[3].Value);
					if (parseMatch.Groups.Count > 4 &&
						String.IsNullOrEmpty(versionGroups[4].Value) == false)
						extVersion = versionGroups[4].Value;
				}
				else
				{
					throw new FormatException(inVersion + StringTable.SG());
				}
			}
			catch (Exception)
			{
				throw new FormatException(inVersion + StringTable.SG());
			}
		}

		/// <summary>
		/// Normalizes the version information.
		/// </summary>
		/// <param name="version">The version information.</param>
		public static string RemoveLeadingPrefix(string version)
		{
			Regex parseRegex = new Regex(StringTable.Sg());
			return parseRegex.Replace(version, StringTable.GetString2(),1);
		}

		private static string trimVersion(string version, uint length)
		{
			string result = version;

			if (length == 0)
			{
				return version;
			}

			int position = 0;

			for (int i = 0; i < length; i++)
			{
				position = version.IndexOf('.', position + 1);
				if (position < 0)
				{
					break;
				}
			}

			if (position > 0)
			{
				result = version.Substring(position + 1);
			}
			
			return result;
		}

		/// <summary>
		/// Compares two versions.
		/// </summary>
		/// <param name="version1">The first version.</param>
		/// <param name="version2">The second version.</param>
		/// <param name="isGreater">`true` if first version is greater than the second one.</param>
		/// <returns></returns>
		/// <exception cref="System.FormatException">Thrown if one of the versions cannot be processed.</exception>
		public static VersionDifference CompareVersionsAtLevel(string version1, string version2, uint length, out bool isGreater)
		{
			string _version          = SemanticVersion.RemoveLeadingPrefix(version1);
			string _versionToCompare = SemanticVersion.RemoveLeadingPrefix(version2);

			string processVersion    = SemanticVersion.trimVersion(_version, length);
			string processVersionToC = SemanticVersion.trimVersion(_versionToCompare, length);

			isGreater = false;
			string ver1ExtVersion;
			string ver2ExtVersion;
			
			if (string.Compare(processVersion, processVersionToC) == 0)
			{
				return VersionDifference.IDENTICAL;
			}

			uint major1, minor1, revision1;
			uint major2, minor2, revision2;

			try
			{
				SemanticVersion.parseVersion(processVersion, out major1, out minor1, out revision1, out ver1ExtVersion);
				SemanticVersion.parseVersion(processVersionToC, out major2, out minor2, out revision2, out ver2ExtVersion);
			}
			catch (FormatException)
			{
				return VersionDifference.ERROR;
			}

			if (major1 != major2)
			{
				isGreater = (major1 > major2);
				return VersionDifference.MAJOR_DIFFER;
			}

			if (minor1 != minor2)
			{
				isGreater = (minor1 > minor2);
				return VersionDifference.MINOR_DIFFER;
			}

			if (revision1 != revision2)
			{
				isGreater = (revision1 > revision2);
				return VersionDifference.REVISION_DIFFER;
			}

			string[] splittedVersion1 = ver1ExtVersion.Split('.');
			string[] splittedVersion2 = ver2ExtVersion.Split('.');

			int index = 0;
			for (index = 0; index < splittedVersion1.Length && index < splittedVersion2.Length; index++)
			{
				int result = 0;

				try
				{
					int part1 = int.Parse(splittedVersion1[index]);
					int part2 = int.Parse(splittedVersion2[index]);

					result = part1 - part2;
				}
				catch (FormatException)
				{
					result = string.Compare(splittedVersion1[index],splittedVersion2[index]);
				}

				if (result != 0)
				{
					isGreater = (result > 0);
					return VersionDifference.EXT_DIFFER;
				}
			}

			if (splittedVersion1.Length != splittedVersion2.Length)
			{
				isGreater = (splittedVersion1.Length > splittedVersion2.Length);
				return VersionDifference.EXT_DIFFER;
			}

			return VersionDifference.IDENTICAL;
		}

		/// <summary>
		/// Compares two versions
		/// </summary>
		/// <param name="version1">The first version.</param>
		/// <param name="version2">The second version.</param>
		/// <param name="isFirstGreater">`true` if first version is greater than the second one.</param>
		/// <returns>VersionDifference</returns>
		/// <exception cref="System.FormatException">Thrown if one of the versions cannot be processed.</exception>
		public static VersionDifference CompareVersions(string version1, string version2, out bool isFirstGreater)
		{
			return SemanticVersion.CompareVersionsAtLevel(version1, version2, 0, out isFirstGreater);
		}

		/// <summary>
		/// Compares two versions and tells whether they are compatible.
		/// </summary>
		/// <param name="version1">The first version.</param>
		/// <param name="version2">The second version.</param>
		/// <returns>CompatibilityResult</returns>
		public static CompatibilityResult GetCompatibility(string version1, string version2)
		{
			CompatibilityResult result;
			VersionDifference ret = SemanticVersion.CompareVersions(version1, version2, out bool isFirstGreater);
			switch (ret)
			{
				case VersionDifference.IDENTICAL:
				case VersionDifference.EXT_DIFFER:
				case VersionDifference.REVISION_DIFFER:
					result = CompatibilityResult.COMPATIBLE;
					break;
				case VersionDifference.MAJOR_DIFFER:
					result = CompatibilityResult.NOT_COMP_MAJOR;
					break;
				case VersionDifference.MINOR_DIFFER:
					if (isFirstGreater == false)
					{
						result = CompatibilityResult.FIRST_IS_OLDER;
					}
					else
					{
						result = CompatibilityResult.FIRST_IS_NEWER;
					}
					break;
				default:
					result = CompatibilityResult.ERROR;
					break;
			}

			return result;
		}
		
		/// <summary>
		/// Writes the results of sample normalizations, parsings and comparisons to the console.
		/// </summary>
		public static void testCompare()
		{
			bool compare;

			foreach (string version in new string[] { StringTable.SH(), StringTable.Sh(), StringTable.SI(), StringTable.Si() })
			{
				try
				{
					string newVersion = SemanticVersion.RemoveLeadingPrefix(version);
					Console.WriteLine(version + StringTable.SJ() + newVersion);
				}
				catch (FormatException e)
				{
					Console.WriteLine(e.Message);
				}
			}

			foreach (string version in new string[] { StringTable.SH(), StringTable.Sj(), StringTable.SK(), StringTable.Sk(), StringTable.SL(), StringTable.Sl(), StringTable.SM() })
			{
				try
				{
					SemanticVersion v = new SemanticVersion(version);
					Console.WriteLine(version + StringTable.Sm() + v.Major.ToString() + StringTable.SN() + v.Minor.ToString() + StringTable.Sn() + v.Revision.ToString() + StringTable.SO() + v.Extension);
				}
				catch (FormatException e)
				{
					Console.WriteLine(e.Message);
				}
			}

			SemanticVersion.CompareVersions(StringTable.So(), StringTable.SP(), out compare);
			if (compare == false)
				Console.WriteLine(StringTable.Sp());
			else
				Console.WriteLine(StringTable.SQ());

			SemanticVersion.CompareVersions(StringTable.Sq(), StringTable.SR(), out compare);
			if (compare)
				Console.WriteLine(StringTable.Sr());
			else
				Console.WriteLine(StringTable.SS());

			SemanticVersion.CompareVersions(StringTable.Ss(), StringTable.ST(), out compare);
			if (compare)
				Console.WriteLine(StringTable.St());
			else
				Console.WriteLine(StringTable.SU());

			SemanticVersion.CompareVersions(StringTable.Su(), StringTable.SV(), out compare);
			if (compare)
				Console.WriteLine(StringTable.Sv());
			else
				Console.WriteLine(StringTable.SW());

			SemanticVersion.CompareVersions(StringTable.SH(), StringTable.Sw(), out compare);
			if (compare)
				Console.WriteLine(StringTable.SX());
			else
				Console.WriteLine(StringTable.Sx());

			SemanticVersion.CompareVersionsAtLevel(StringTable.SY(), StringTable.Sy(), 2, out compare);
			if (compare)
				Console.WriteLine(StringTable.SZ());
			else
				Console.WriteLine(StringTable.Sz());
		}
	}
}
