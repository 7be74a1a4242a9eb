/*
 * Exception naming a field whose syntax was rejected. The field is passed to the base as the
 * message argument and kept in Data under FieldKey, and the Field property reads it back.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class InvalidFlowFieldSyntaxException : BelroTiaException
    {
        /// <summary>
        /// Same key text as FlowFieldMissingFieldException and MissingFlowFilterFieldException, so
        /// Data lookups must also check the type.
        /// </summary>
        public const string FieldKey = "FlowField";
        public InvalidFlowFieldSyntaxException( string field ) : this( field: field, inner: null )
        {
        }

        public InvalidFlowFieldSyntaxException( string field, Exception inner ) : base( field, innerException: inner )
        {
            // A null field is stored as null and Field then returns null.
            this.Data[FieldKey] = field;
        }

        protected InvalidFlowFieldSyntaxException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }

        public string Field => (string)Data[FieldKey];
    }
}
