/*
 * Exception naming a field and the filter field it lacks. Only the field is passed to the base as
 * the message argument. Both values are stored in Data under public keys and read back through
 * Field and FilterField.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class SpecialFieldMissingFilterException : BelroTiaException
    {
        /// <summary>
        /// The key text Field is shared with the LinkSum exceptions, so a Data lookup should also
        /// check the exception type.
        /// </summary>
        public const string FieldKey = "Field";
        public const string FilterFieldKey = "FilterField";

        public SpecialFieldMissingFilterException( string field, string filterField ) : this( field: field, filterField: filterField, inner: null )
        {
        }

        /// <summary>
        /// filterField is kept only in Data under FilterFieldKey and does not appear in the message
        /// argument.
        /// </summary>
        public SpecialFieldMissingFilterException( string field, string filterField, Exception inner ) : base( field, innerException: inner )
        {
            this.Data[FieldKey] = field;
            this.Data[FilterFieldKey] = filterField;
        }

        protected SpecialFieldMissingFilterException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }

        public string Field => (string)Data[FieldKey];

        public string FilterField => (string)Data[FilterFieldKey];
    }
}
