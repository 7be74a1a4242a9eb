/*
 * Defines one compile-time string constant, API_KEY, in a static class.
 */
namespace SelviZa.Stelvio.Core.Security
{
    public static class EncryptionConstants
    {
        public const string API_KEY =  "<API_KEY>";
    }
}
