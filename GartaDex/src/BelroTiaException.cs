/*
 * Defines a serializable exception type with the usual constructor set; the serialization
 * constructor lets instances be rebuilt from serialized data, and the inner-exception-only
 * overload passes a null message so the base default text applies.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    class BelroTiaException : Exception
    {
        public BelroTiaException()
        { }

        public BelroTiaException(string message)
            : base(message)
        { }

        public BelroTiaException(string message, Exception innerException)
            : base(message, innerException)
        { }

        public BelroTiaException(Exception innerException)
            : base(null, innerException)
        { }
        protected BelroTiaException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
