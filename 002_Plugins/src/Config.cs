namespace App.Logging
{
    /// <summary>The program's settings (Installer.settings) under the name the proxy classes read them by.</summary>
    public static class Config
    {
        public static Conversions.ConfigReader access
        {
            get { return Protocol.Installer.settings; }
        }
    }
}
