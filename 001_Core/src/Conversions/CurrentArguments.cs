/*
 * Holds one shared ConfigReader, which SetCurrent replaces for all callers.
 */
namespace Conversions {
    public static class CurrentArguments {
        public static ConfigReader access = null;
        public static void SetCurrent(ConfigReader reader) {
            access = reader;
        }
    }
}
