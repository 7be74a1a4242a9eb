/*
 * Reports user-data layout and key errors, with a message built from a resource format given a
 * newline, the sheet name and the detail text, in that order.
 */
using System;
using System.Runtime.Serialization;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Excel
{
    [Serializable]
    class UserDataException : BelroTiaException
    {
        public UserDataException(string sheetName, string message)
            : base(UserDataErrorMessage(sheetName, message))
        {
        }

        /// <summary>
        /// This constructor lets the [Serializable] exception be rebuilt during deserialization.
        /// </summary>
        protected UserDataException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        private static string UserDataErrorMessage(string sheetName, string message)
        {
            return string.Format(StringResources.UserDataErrorMessage, Environment.NewLine, sheetName, message);
        }
    }
}
