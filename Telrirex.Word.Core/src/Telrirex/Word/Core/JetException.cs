/*
 * Internal exception type whose constructors pass an optional message and inner exception to
 * Exception.
 */
using System;

namespace Telrirex.Word.Core
{
    internal class JetException : Exception
    {
        public JetException()
        {
        }

        public JetException(string message) : base(message)
        {
        }

        public JetException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
