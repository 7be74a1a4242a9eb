/*
 * Declares an error type derived from BelroTiaException that adds no state of its own. Each
 * constructor only forwards its message, inner exception or serialization data to the base.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class JetMailException : BelroTiaException
    {
        public JetMailException()
        {
        }

        public JetMailException(String message) : base(message)
        {
        }

        public JetMailException(String message, Exception inner) : base(message, inner)
        {
        }

        protected JetMailException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
