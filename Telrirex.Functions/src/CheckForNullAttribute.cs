using System;

namespace Telrirex.Functions
{
    /// <summary>
    /// Marks a parameter or result that may be null and must be checked before use (annotation only).
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    internal sealed class CheckForNullAttribute : Attribute
    {
    }
}
