/*
 * Exception carrying a period type string. The string is the base message argument and is also
 * kept in Data under PeriodType, where the PeriodType property reads it.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class InvalidPeriodTypeException : BelroTiaException
    {
        private const string PeriodTypeKey = "PeriodType";

        public string PeriodType => (string)Data[PeriodTypeKey];

        /// <summary>
        /// Chains with a null inner exception, cast so the Exception overload is chosen.
        /// </summary>
        public InvalidPeriodTypeException( string periodType ) : this( periodType, (Exception)null )
        {
        }

        public InvalidPeriodTypeException( string periodType, Exception inner ) : base( periodType, inner )
        {
            // Stored as given; a null periodType comes back as null.
            this.Data[PeriodTypeKey] = periodType;
        }

        protected InvalidPeriodTypeException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
