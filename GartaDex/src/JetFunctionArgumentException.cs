/*
 * Shared parent for the function-argument exceptions in this program,
 * InvalidArrayArgumentException and InvalidWhatArgumentException. It adds nothing to
 * BelroTiaException and forwards the empty, message, message-plus-inner and serialization
 * constructors unchanged.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class JetFunctionArgumentException : BelroTiaException
    {
        public JetFunctionArgumentException() : base()
        {
        }

        public JetFunctionArgumentException( string message ) : base( message )
        {
        }

        public JetFunctionArgumentException( string message, Exception inner ) : base( message, inner )
        {
        }

        protected JetFunctionArgumentException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
