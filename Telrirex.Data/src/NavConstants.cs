/*
 * Holds an XML namespace string as a public constant.
 */
namespace Telrirex.Data
{
    public static class NavConstants
    {
        public const string XmlNavNamespace = "http://www.belrotia.com/jet.data.nav";
    }
}
