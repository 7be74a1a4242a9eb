/*
 * Exception that carries integer Module and Code values besides its message; only the
 * three-argument constructor sets them, otherwise both stay zero.
 */
using System;
using System.Runtime.Serialization;

namespace Telrirex.Data.Nav.CFront
{
    [Serializable]
    internal class CFrontException : Exception
    {
        public int Module { get; private set; }

        public int Code { get; private set; }

        public CFrontException() { }

        public CFrontException(string message) : base(message) { }

        public CFrontException(string message, Exception inner) : base(message, inner) { }

        public CFrontException( string message, int module, int code ) : this(message)
        {
            Module = module;
            Code = code;
        }

        /// <summary>
        /// Restores only base exception data, so Module and Code deserialize as zero.
        /// </summary>
        protected CFrontException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
