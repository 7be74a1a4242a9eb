/*
 * Copies an instance by serializing it with the given serializer and deserializing that output
 * back as T.
 */
using SelviZa.Stelvio.Core.Configuration;

namespace SelviZa.Stelvio.Core.Extensions
{
    public static class SerializerExtensions
    {
        public static T Clone<T>(this ISerializer serializer, T instance)
        {
            var json = serializer.Serialize(instance);
            return serializer.Deserialize<T>(json);
        }
    }
}
