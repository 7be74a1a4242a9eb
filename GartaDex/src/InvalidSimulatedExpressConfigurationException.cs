/*
 * Exception without data of its own, created either empty or around an inner exception.
 */
using System;

namespace GartaDex
{
    [Serializable]
    internal class InvalidSimulatedExpressConfigurationException : BelroTiaException
    {
        public InvalidSimulatedExpressConfigurationException() : base()
        {
        }

        public InvalidSimulatedExpressConfigurationException( Exception inner ) : base( innerException: inner )
        {
        }
    }
}
