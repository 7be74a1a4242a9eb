/*
 * Holds shared string constants for a default file path, a default URL and an empty value.
 */
namespace SelviZa.Stelvio.Core.Extensions
{
    public static class SettingsBaseConstants
    {
        public const string DEFAULT_FILE_PATH = "[TODO]";

        public const string DEFAULT_URL = "https://DOMAIN-URL.com/";

        public const string EMPTY = "[TODO]";
    }
}
