/*
 * Exception that records a file name. The name is handed to the base as the message argument and
 * kept in Data under FilePath, which is where FileName reads it from.
 */
using System;
using System.Runtime.Serialization;

namespace GartaDex
{
    [Serializable]
    internal class ExpressDoesNotSupportLinkEqualsException : BelroTiaException
    {
        /// <summary>
        /// Same key text as ExpressDoesNotSupportFormulaFieldsException, so a Data lookup alone
        /// does not tell the two types apart.
        /// </summary>
        private const string FilePathKey = "FilePath";
        
        public string FileName => (string)Data[FilePathKey];
        
        public ExpressDoesNotSupportLinkEqualsException( string fileName ) : this( fileName, (Exception)null )
        {
        }

        public ExpressDoesNotSupportLinkEqualsException( string fileName, Exception inner ) : base( fileName, inner )
        {
            // A null fileName is stored as null and comes back as null from FileName.
            this.Data[FilePathKey] = fileName;
        }

        protected ExpressDoesNotSupportLinkEqualsException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }
    }
}
