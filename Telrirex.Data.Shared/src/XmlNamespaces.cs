namespace Telrirex.Data.Shared
{
    /// <summary>
    /// XML namespace of the query parts (string filters, special fields) that this assembly
    /// writes and reads back.
    /// </summary>
    internal static class SR
    {
        internal const string XmlNamespaceName = "http://www.belrotia.com/jet.data";
    }

    /// <summary>
    /// XML namespace of the link filters, written and read by LinkFilterInfo and its collection.
    /// </summary>
    internal static class BelroTiaNamespaces
    {
        internal const string TalbeTia = SR.XmlNamespaceName;
    }
}
