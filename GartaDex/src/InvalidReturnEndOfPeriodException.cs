/*
 * Exception with no fields, built empty, around an inner exception, or through deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class InvalidReturnEndOfPeriodException : BelroTiaException
    {
        /// <summary>
        /// With no explicit base call, the base's parameterless constructor runs.
        /// </summary>
        public InvalidReturnEndOfPeriodException()
        {
        }

        public InvalidReturnEndOfPeriodException( Exception inner ) : base( innerException: inner )
        {
        }

        protected InvalidReturnEndOfPeriodException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
