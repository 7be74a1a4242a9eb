/*
 * Holds the shared "stelvio" namespace that the settings models' data contracts use.
 */
namespace SelviZa.Stelvio.Core.Configuration
{
    public static class Constants
    {
        public const string NAMESPACE = "stelvio";
    }
}
