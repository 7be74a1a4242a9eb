using System;

namespace GartaDex.Attributes
{
    /// <summary>
    /// Marks a property that JetXmlSerializer writes and reads, as an element named after the
    /// property. Field and LocalPath store the named backing field instead of calling the
    /// property; the other member types go through the property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    internal sealed class SerializeAttribute : Attribute
    {
        public SerializeAttribute(SerializeMemberType memberType = SerializeMemberType.Property, string fieldName = null)
        {
            MemberType = memberType;
            FieldName = fieldName;
        }

        public SerializeMemberType MemberType { get; }

        public string FieldName { get; }
    }

    /// <summary>
    /// Marks a serialized property whose text is stored encrypted.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    internal sealed class EncryptAttribute : Attribute
    {
    }
}
