/*
 * Platform helpers for the configuration code: they classify the running OS from
 * Environment.OSVersion.Platform, turn path separators to match it, and build default
 * configuration file paths in the application's base directory.
 */
using System;
using System.IO;

namespace Norvinia.Configuration
{
	/// <summary>
	/// Helpers about the running platform, path separators and the default configuration file location.
	/// </summary>
	public static class OSExpert
	{
		public static string GetRunningPlatformOS()
		{
			int windowsPlatformFlag = (int)System.Environment.OSVersion.Platform;

			// The platform is compared as an integer: 128 or 4 give the Unix string, 6 gives the
			// macOS string, and anything else gives the Windows string.
			if ((windowsPlatformFlag == 128) ||
				(windowsPlatformFlag == 4)
				)
			{
				return DefaultSettings.ON_UNIX_OS;
			}
			
			if(windowsPlatformFlag == 6){
				return DefaultSettings.ON_MACOSX_OS;
			}	
			
			return DefaultSettings.ON_WINDOWS_OS;
		}

		public static string AutoReplacePathCharsToRunningOS(string a)
		{
                string separatorFrom = DefaultSettings.TRANSLATION_OSSLASH;
                string separatorTo = DefaultSettings.TRANSLATION_OSBACKSLASH;
			
			// When the lowercased platform string contains UNIX_OS_STRING, the two separators swap
			// roles.
			if (
				GetRunningPlatformOS().ToLower().Contains(DefaultSettings.UNIX_OS_STRING)
				)
			{
				separatorFrom = DefaultSettings.TRANSLATION_OSBACKSLASH;

				separatorTo = DefaultSettings.TRANSLATION_OSSLASH;
			}
			
			return a.Replace(separatorFrom,separatorTo);
		}

		public static string GetExecutingFriendlyName()
		{
			return AppDomain.CurrentDomain.FriendlyName;
		}

		public static string GetDefaultConfigFile(string suggestedConfigFile = null)
		{
			// The default file is the domain friendly name, with DOT_EXE appended when it has no
			// DOT_LITERAL, plus APP_CONFIG_NAME, under the base directory. A suggested name is
			// combined with that directory instead.
			string FinalConfig = GetExecutingFriendlyName();
			
			if(! FinalConfig.Contains(DefaultSettings.DOT_LITERAL))
			{
				FinalConfig += DefaultSettings.DOT_EXE;
			}
			
			string calldir = GetAsmDirectoryName();
			
			if (string.IsNullOrEmpty(suggestedConfigFile))
			{
				calldir = Path.Combine(calldir, FinalConfig + DefaultSettings.APP_CONFIG_NAME);
			}
			else
			{
				calldir = Path.Combine(calldir, suggestedConfigFile);
			}
			
			return calldir;
		}
		
		public static string GetAsmDirectoryName()
		{
			string a = AppContext.BaseDirectory;
			
			if (a.StartsWith(DefaultSettings.FILE_FULL_PREFIX))
				a = a.Remove(0, 6);

			if (a.StartsWith(DefaultSettings.FILE_SHORT_PREFIX))
				a = a.Remove(0, 5);

			return a;
		}

	}
}
