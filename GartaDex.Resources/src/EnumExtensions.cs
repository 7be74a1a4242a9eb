using System;
using System.Resources;

namespace GartaDex.Resources;

/// <summary>
/// Utility methods for converting enumeration values to the literal string values.<br />
/// NOTE: These methods require string resources found in <seealso cref="StringResources"/>
/// </summary>
public static class EnumExtensions
{
    /// <summary>
    /// The <see cref="GetTranslatedValue"/> extension provides the literal value associated with an
    /// enumerartion value.<br />
    /// NOTE: The enumeration must be decorated with an attribute of <seealso cref="ResourceKeyAttribute" />.
    /// </summary>
    /// <param name="enumeration">The enumeration <see cref="Enum"/>.</param>
    /// <param name="useAlternativeKey">If true, the Alternative Key specified in the <seealso cref="ResourceKeyAttribute" />
    /// will be used to lookup the resource.</param>
    /// <returns>The string value of the enumeration <see cref="Enum"/>.</returns>
    public static string GetTranslatedValue(this Enum enumeration, bool useAlternativeKey = false)
    {
        // A null enumeration throws here, since GetType is called on it directly.
        var enumerationType = enumeration.GetType();
        // GetEnumName returns null for a value with no named member, such as a combined flags
        // value, so GetField and the next line fail for those.
        var field = enumerationType.GetField(enumerationType.GetEnumName(enumeration));
        var attributes = field.GetCustomAttributes(typeof(ResourceKeyAttribute), true);
        if (attributes.Length > 0)
        {
            // Resources come from StringResources unless the attribute names another resource
            // type.
            var resourceManager = StringResources.ResourceManager;
            var attribute = (ResourceKeyAttribute)attributes[0];
            if (attribute.ResourceManagerType != null)
            {
                // Create ResourceManager object dynamically.
                resourceManager = new ResourceManager(attribute.ResourceManagerType);
            }
            // An empty or missing alternate key falls back to the primary key rather than
            // returning nothing.
            if (useAlternativeKey && !string.IsNullOrEmpty(attribute.AlternateKey))
            {
                return resourceManager.GetString(attribute.AlternateKey);
            }
            return resourceManager.GetString(attribute.Key);
        }
        // Members without the attribute show their code name, untranslated.
        return enumeration.ToString();

    }
}
