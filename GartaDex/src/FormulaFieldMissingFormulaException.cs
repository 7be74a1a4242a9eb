/*
 * Exception that names a formula field. It passes the field as the base message argument and keeps
 * it in Data under FieldKey, and Field reads it back.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class FormulaFieldMissingFormulaException : BelroTiaException
    {
        /// <summary>
        /// The key text FormulaField is shared with InvalidFormulaSyntaxException, so Data readers
        /// must also check the exception type.
        /// </summary>
        public const string FieldKey = "FormulaField";

        public FormulaFieldMissingFormulaException( string field ) : this( field: field, inner: null )
        {
        }

        public FormulaFieldMissingFormulaException( string field, Exception inner ) : base( field, innerException: inner )
        {
            // Stored exactly as given; a null field makes Field return null.
            this.Data[FieldKey] = field;
        }

        protected FormulaFieldMissingFormulaException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }

        public string Field => (string)Data[FieldKey];
    }
}
