/*
 * Exception for a failed formula evaluation that carries an ExcelErrorCodes value. The code-taking
 * constructors build their message by inserting the formula text into a resource format string.
 * The message-only constructors accept free text and set no code.
 */
using Telrirex.Excel.Shared.Enums;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Runtime.Serialization;

namespace Telrirex.Excel
{
    [Serializable]
    internal class ExcelEvaluationException : BelroTiaException
    {
        /// <summary>
        /// Assigned only by the two constructors that take a code; the message-only constructors
        /// leave it at the enum's default value.
        /// </summary>
        private readonly ExcelErrorCodes myErrorCode;
        public ExcelErrorCodes ErrorCode
        {
            get
            {
                return myErrorCode;
            }
        }

        public ExcelEvaluationException(ExcelErrorCodes code, string formula) : base(EvaluationFailedMessage(formula))
        {
            myErrorCode = code;
        }

        public ExcelEvaluationException(ExcelErrorCodes code, Exception inner, string formula) : base(EvaluationFailedMessage(formula), inner)
        {
            myErrorCode = code;
        }

        public ExcelEvaluationException(string message) : base(message)
        {
        }

        public ExcelEvaluationException(string message, Exception inner) : base(message, inner)
        {
        }

        protected ExcelEvaluationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Static so the code-taking constructors can build the message before the base constructor
        /// runs.
        /// </summary>
        private static string EvaluationFailedMessage(string formula)
        {
            return string.Format(StringResources.ExcelEvaluationFailedMessage, formula);
        }
    }
}
