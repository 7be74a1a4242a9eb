/*
 * Lists six member handling kinds; Property, at zero, is the default.
 */
using System.Reflection;

namespace GartaDex.Attributes
{
    [Obfuscation(Exclude = true)]
    internal enum SerializeMemberType { Property, Field, None, AlwaysCopy, LocalPath, ServerSetting }
}
