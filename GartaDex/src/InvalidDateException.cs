/*
 * Exception holding date text. The text becomes the base message argument and is kept in Data
 * under DateString, which the DateString property reads back.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class InvalidDateException : BelroTiaException
    {
        private const string DateStringKey = "DateString";

        public string DateString => (string)Data[DateStringKey];

        /// <summary>
        /// The cast selects the Exception overload for the null argument; the chained constructor
        /// does the storing.
        /// </summary>
        public InvalidDateException( string dateString ) : this( dateString, (Exception)null )
        {
        }

        public InvalidDateException( string dateString, Exception inner ) : base( dateString, inner )
        {
            // Stored as given; a null dateString makes DateString return null.
            this.Data[DateStringKey] = dateString;
        }

        protected InvalidDateException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
