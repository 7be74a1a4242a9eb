/*
 * Builds one log text from a custom message plus the exception's base exception and stack trace.
 * When the result reaches a fixed size, it keeps the head and the tail around a '..' line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelviZa.Stelvio.Logging
{
    public static class ExceptionMessageFormatter
    {
        public static string FormatExceptionLog(Exception exception, string customMessage)
        {
            return LengthCheck(
                customMessage + Environment.NewLine + ExceptionDetails(exception));
        }

        private static string ExceptionDetails(Exception exception)
        {
            // A null exception yields a single 'Exception:' section reading null in place of the
            // two sections, so callers may pass null.
            var exceptionPropertiesList = exception != null
                ? new List<(string categoryName, string exceptionProperty)>
                    {
                        ("BaseException", exception.GetBaseException().ToString()),
                        ("StackTrace", exception.StackTrace)
                    }
                : new List<(string categoryName, string exceptionProperty)>
                    {
                        ("Exception", "null")
                    };

            // Each section is a blank line, its category name with a colon, then its text on the
            // following line.
            return string.Join(Environment.NewLine,
                exceptionPropertiesList.Select(t =>
                    $"{Environment.NewLine}{t.categoryName}:{Environment.NewLine}{t.exceptionProperty}"));
        }

        /// <summary>
        /// Strings of this length or longer are cut by LengthCheck.
        /// </summary>
        private static readonly int _exceptionDetailsMaxLength = 32766;


        private static string LengthCheck(string str)
        {
            // Keeps the first 16377 and the last 16383 characters. For example, a 40000-character
            // string loses its middle 7240 characters, which are replaced by a line holding '..'.
            if (str.Length >= _exceptionDetailsMaxLength)
                return str.Substring(0, _exceptionDetailsMaxLength / 2 - 6) + Environment.NewLine + ".." +
                       Environment.NewLine + str.Substring(str.Length - _exceptionDetailsMaxLength / 2,
                           _exceptionDetailsMaxLength / 2);

            return str;
        }
    }
}
