/*
 * Reads the address mode of a named range by rebuilding its reference text: RefersTo gives
 * "=Sheet!Address", or "=Address" when no sheet name is found. AddressMode then removes the
 * leading "=" and passes the rest to ExcelReference.ParseString.
 */
using GartaDex;
using OfficeOpenXml;
using System;
namespace PririNor.Extensions
{
    internal static class ExcelNamedRangeExtensions
    {
        public static AddressMode AddressMode(this ExcelNamedRange namedRange)
        {
            if (namedRange == null)
            {
                throw new ArgumentNullException(nameof(namedRange));
            }

            string refersTo = namedRange.RefersTo();
            // RefersTo always puts "=" in front, so this branch runs for every named range and
            // leaves bare reference text for the parser.
            if (refersTo.StartsWith("="))
            {
                refersTo = refersTo.Substring(1);
            }

            // Only the address mode is kept; the other two parsed outputs are thrown away.
            ExcelReference.ParseString(refersTo, out _, out _, out AddressMode addressMode);
            return addressMode;
        }

        public static string RefersTo(this ExcelNamedRange rangeName)
        {
            if (rangeName == null)
            {
                throw new ArgumentNullException(nameof(rangeName));
            }

            var range = (ExcelRangeBase)rangeName;
            string worksheetName = range.Worksheet?.Name;
            string address = ((ExcelAddress)rangeName).Address;

            return string.IsNullOrEmpty(worksheetName) ? "=" + address : "=" + worksheetName + "!" + address;
        }

    }
}
