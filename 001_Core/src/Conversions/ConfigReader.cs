namespace Conversions {
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using Norvinia.Configuration;
    // The installer's name for FlexSettings: the parsed command line comes first, then the program's settings file
    // and the environment (see FlexSettings); the static helpers read media and protocol options.
    public class ConfigReader : FlexSettings {
        public ConfigReader() : base(null) {
        }
        public ConfigReader(string name) : base(name) {
        }
        public ConfigReader(bool useDefaultFile) : base(null) {
        }
        public NameValueCollection GetValues() {
            return SettingCollection;
        }
        public string GetString(string key, string defaultValue) {
            return Get(key, defaultValue);
        }
        public static string GetValue(Dictionary<string, string> values, string key) {
            return GetRequiredKey(values, key);
        }
        public static string GetValue(Dictionary<string, string> values, string key, string defaultValue) {
            return GetWithDefaultValue(values, key, defaultValue);
        }
        public static int GetValue(Dictionary<string, string> values, string key, int defaultValue) {
            return GetIntWithDefaultValue(values, key, defaultValue);
        }
        public static bool GetValue(Dictionary<string, string> values, string key, bool defaultValue) {
            return GetBoolWithDefaultValue(values, key, defaultValue);
        }
        public static bool HasKey(Dictionary<string, string> values, string key) {
            return IsDictionaryKeyDefined(values, key);
        }
        public static int GetInt(Dictionary<string, string> values, string key, int defaultValue) {
            return GetIntWithDefaultValue(values, key, defaultValue);
        }
    }
}
