/*
 * Exception naming a formula field. The field goes to the base as the message argument and into
 * Data under FieldKey, and Field returns it.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class InvalidFormulaSyntaxException : BelroTiaException
    {
        /// <summary>
        /// Shares the key text FormulaField with FormulaFieldMissingFormulaException.
        /// </summary>
        public const string FieldKey = "FormulaField";
        public InvalidFormulaSyntaxException( string field ) : this( field: field, inner: null )
        {
        }

        public InvalidFormulaSyntaxException( string field, Exception inner ) : base( field, innerException: inner )
        {
            // Written after the base call; whatever was passed, null included, is what Field
            // returns.
            this.Data[FieldKey] = field;
        }

        protected InvalidFormulaSyntaxException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }

        public string Field => (string)Data[FieldKey];
    }
}
