using System;
using System.Runtime.Serialization;
using GartaDex;

namespace Jet.TagAPI.Reporting.Tag
{
    /// <summary>
    /// Thrown when a serialized exception cannot be rebuilt. The type name that could not be
    /// rebuilt is kept in Data; the message is the deserialization error text.
    /// </summary>
    [Serializable]
    internal class ExceptionInfoDeserializationException : BelroTiaException
    {
        private const string TypeNameKey = "TypeName";

        public string TypeName => (string)Data[TypeNameKey];

        public ExceptionInfoDeserializationException(string typeName, string message, Exception inner) : base(message, inner)
        {
            this.Data[TypeNameKey] = typeName;
        }

        protected ExceptionInfoDeserializationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
