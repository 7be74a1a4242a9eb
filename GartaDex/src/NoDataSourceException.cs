/*
 * Exception with no data of its own, created either empty or around an inner exception.
 */
using System;

namespace GartaDex
{
    [Serializable]
    internal class NoDataSourceException : BelroTiaException
    {
        public NoDataSourceException()
        {
        }

        public NoDataSourceException( Exception inner ) : base( innerException: inner )
        {
        }
    }
}
