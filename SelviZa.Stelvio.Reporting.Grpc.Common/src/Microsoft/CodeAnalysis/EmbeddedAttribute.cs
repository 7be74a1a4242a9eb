using System;

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// This attribute is used to mark types that are embedded from other assemblies.
    /// </summary>
    internal sealed partial class EmbeddedAttribute : Attribute
    {
    }
}
