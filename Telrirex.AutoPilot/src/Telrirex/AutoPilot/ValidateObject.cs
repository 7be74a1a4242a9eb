/*
 * Null-argument guard used as an extension method on any object.
 */
namespace Telrirex.AutoPilot
{
    using System;
    using GartaDex;
    using GartaDex.Resources;

    /// <summary>
    /// Marker attribute with no members, placed on the value CheckNotNull checks.
    /// </summary>
    internal sealed class ValidatedNotNullAttribute : Attribute { }

    internal static class ValidateObject
    {
        /// <summary>
        /// A null value throws BelroTiaException with the parameter name placed into the resource
        /// message, and any other value returns.
        /// </summary>
        public static void CheckNotNull([ValidatedNotNull] this object value, string parameterName)
        {
            if (value == null)
            {
                throw new BelroTiaException(string.Format(StringResources.RecipientRangeDoesNotExistMessage, parameterName));
            }
        }
    }
}
