/*
 * Exception naming a field. The field is handed to the base as the message argument and kept in
 * Data under FieldKey, where Field reads it.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class MissingFlowFilterFieldException : BelroTiaException
    {
        /// <summary>
        /// The key text FlowField is also used by FlowFieldMissingFieldException and
        /// InvalidFlowFieldSyntaxException.
        /// </summary>
        public const string FieldKey = "FlowField";

        public MissingFlowFilterFieldException( string field ) : this( field: field, inner: null )
        {
        }

        public MissingFlowFilterFieldException( string field, Exception inner ) : base( field, innerException: inner )
        {
            // A null field is kept as null and comes back from Field unchanged.
            this.Data[FieldKey] = field;
        }

        protected MissingFlowFilterFieldException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }

        public string Field => (string)Data[FieldKey];
    }
}
