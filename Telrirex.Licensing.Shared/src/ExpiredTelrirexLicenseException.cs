/*
 * Exception for an expired license, created from a message or rebuilt from serialized data by the
 * protected constructor.
 */
using System;
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Licensing.Shared
{
    [Serializable]
    internal class ExpiredTelrirexLicenseException : BelroTiaException
    {
        public ExpiredTelrirexLicenseException(string message) : base(message)
        {
        }

        protected ExpiredTelrirexLicenseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
