/*
 * Reads an embedded text resource from the assembly that defines a given type, looking it up as
 * that assembly's name plus ".Resources." plus the resource name.
 */
using System;
using System.IO;

namespace GartaDex
{
    public static class Extensions
    {
        public static string GetEmbeddedResourceString(this Type type, string resourceName)
        {
            string resourcePath = type.Assembly.GetName().Name + ".Resources." + resourceName;
            using (Stream stream = type.Assembly.GetManifestResourceStream(resourcePath))
            {
                if (stream == null)
                {
                    // A missing resource throws here rather than yielding null or empty text.
                    throw new InvalidOperationException("Expected resource missing: " + resourcePath);
                }

                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
