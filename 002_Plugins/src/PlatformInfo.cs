using Conversions;

namespace App.Logging
{
    /// <summary>
    /// the platform helpers under the names the plug-in files use;
    /// the work is done by Conversions.EnvironmentInfo.
    /// </summary>
    public static class PlatformInfo
    {
        public static string GetDirectorySeparator()
        {
            return EnvironmentInfo.GetDirectorySeparatorString();
        }

        public static string NormalizeSeparators(string path)
        {
            return EnvironmentInfo.ToNativePath(path);
        }

        public static string GetAssemblyDirectory()
        {
            return EnvironmentInfo.GetAssemblyDirectory();
        }
    }
}
