/*
 * Thrown when an error handler declines a BelviDorServiceError. The message is the error's
 * TranslatedMessage, and the error object itself is not stored. The protected constructor supports
 * exception serialization.
 */
using System;
using System.Runtime.Serialization;

namespace BelviDor.Shared.Client.Exceptions
{
    [Serializable]
    public class BelviDorServiceException : Exception
    {
        #region Constructor(s)

        public BelviDorServiceException(BelviDorServiceError belviDorServiceError)
            : base(belviDorServiceError.TranslatedMessage)
        {
        }

        protected BelviDorServiceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
