/*
 * Exception that names a field. The field goes to the base as the message argument and into Data
 * under the public FieldKey, so callers can read it through Field or the dictionary.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class FlowFieldMissingFieldException : BelroTiaException
    {
        /// <summary>
        /// Public so that code holding only Data can find the field; the text FlowField is also
        /// used by other exception types in this program.
        /// </summary>
        public const string FieldKey = "FlowField";

        public FlowFieldMissingFieldException( string field ) : this( field: field, inner: null )
        {
        }

        public FlowFieldMissingFieldException( string field, Exception inner ) : base( field, innerException: inner )
        {
            // Written after the base constructor has run; a null field yields a null Field.
            this.Data[FieldKey] = field;
        }

        protected FlowFieldMissingFieldException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }

        public string Field => (string)Data[FieldKey];
    }
}
