namespace Telrirex.Excel.Shared
{
    /// <summary>
    /// Constants shared by the Excel models.
    /// </summary>
    internal static class Global
    {
        /// <summary>
        /// The XML namespace of the snippet and layout elements (the one <see cref="Models.ReferenceCache"/> writes).
        /// </summary>
        public const string TelrirexSnippetsNamespaceUri = "http://www.vendor.example/snippets.ns";
    }

    /// <summary>
    /// Element names of the snippet XML.
    /// </summary>
    internal static class Snippets
    {
        public const string LocationElement = "location";
    }
}
