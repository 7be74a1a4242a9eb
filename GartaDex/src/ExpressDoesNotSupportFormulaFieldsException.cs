/*
 * Exception for a file name. The name is passed as the base message argument and stored in Data
 * under the key FilePath, and FileName reads it back from there.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class ExpressDoesNotSupportFormulaFieldsException : BelroTiaException
    {
        /// <summary>
        /// The key text differs from the property name FileName; code that reads Data directly must
        /// use FilePath.
        /// </summary>
        private const string FilePathKey = "FilePath";

        public string FileName => (string)Data[FilePathKey];

        /// <summary>
        /// Chains with a null inner exception so that the Data entry is written in one place.
        /// </summary>
        public ExpressDoesNotSupportFormulaFieldsException( string fileName ) : this( fileName, (Exception)null )
        {
        }

        public ExpressDoesNotSupportFormulaFieldsException( string fileName, Exception inner ) : base( fileName, inner )
        {
            this.Data[FilePathKey] = fileName;
        }

        protected ExpressDoesNotSupportFormulaFieldsException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
