using System.IO;

namespace Telrirex.Snippets.Resources
{
    /// <summary>
    /// Resources of the snippets: the schema that a snippet file is checked against.
    /// </summary>
    internal static class SnippetResources
    {
        /// <summary>
        /// Gets the XML schema of a snippet file (SnippetSchema.xsd).
        /// </summary>
        public static byte[] SnippetSchema
        {
            get
            {
                using (Stream stream = typeof(SnippetResources).Assembly.GetManifestResourceStream("Telrirex.Snippets.Resources.SnippetSchema.xsd"))
                using (MemoryStream memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }
    }
}
