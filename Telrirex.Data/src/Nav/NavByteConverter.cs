using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;

using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using GartaDex;

namespace Telrirex.Data.Nav
{
  /// <summary>
  /// Converts bytes streaming from NAV native database to the representative value
  /// </summary>
  internal class NavByteConverter
  {
    #region Static Fields

    /// <summary>
    /// Each thread builds its own table on first use, so no locking is needed and threads never
    /// share a half-filled array.
    /// </summary>
    [ThreadStatic]
    private static decimal[] myPower10;

    #endregion

    #region Static Properties

    /// <summary>
    /// Gets the power10.
    /// </summary>
    private static decimal[] Power10
    {
      get
      {
        if (myPower10 == null)
        {
          // Holds 10^0 to 10^28; 28 is the largest scale a decimal can represent, so any exponent
          // outside that range has to be split across two divisions.
          myPower10 = new decimal[29];
          myPower10[0] = decimal.One;
          for (int index = 1; index < 29; index++)
          {
            myPower10[index] = myPower10[index - 1] * new decimal(10);
          }
          return myPower10;
        }
        return myPower10;
      }
    }

    #endregion

    #region Static Methods

    /// <summary>
    /// This method converts bytes that SQLServer NVarChar uses to String with <see cref="System.Text.Encoding.Unicode" /> encoding and enclose it with single quote. 
    /// </summary>
    /// <param name="bytes">The bytes.</param>
    /// <param name="startIndex">The start index.</param>
    /// <param name="length">The length.</param>
    /// <returns>A converted value as string.</returns>
    public static string GetTextFromBytes(byte[] bytes, int startIndex, ref int length)
    {
      var index = startIndex;
      // Scans UTF-16 code units two bytes at a time and stops at the first 0x0000 pair or at the
      // byte limit. The check reads bytes[index + 1], so an odd length or a buffer ending right at
      // the limit can read one byte past the range.
      for (; !(index >= startIndex + length || (bytes[index] == 0 & bytes[index + 1] == 0)); index += 2) ;
      // The caller's length is overwritten with the byte count actually decoded, which lets
      // GetRecordIDFromBytes find where the next field begins.
      length = index - startIndex;
      
      var result = Encoding.Unicode.GetString(bytes, startIndex, length);

      // If value contains some range modifiers, or if it contains empty string,
      // then it must be quoted as a string.
      if (result.Contains('&') || result.Contains('|') || result.Contains('(') || result.Contains(')') || result.Contains(".."))
        return result.Quote('\'');

      // Blank or whitespace-only text is quoted as well, so that a filter sees it as an explicit
      // empty value and not as a missing one.
      if (string.IsNullOrWhiteSpace(result))
        result = $"'{result}'";

      return result;
    }

    /// <summary>
    /// This method converts bytes that SQLServer Int uses to Date.
    /// </summary>
    /// <param name="language">The module language information.</param>
    /// <param name="bytes">The bytes.</param>
    /// <param name="index">The index.</param>
    /// <returns>A converted value as string.</returns>
    public static string GetDateFromBytes(NavLanguageInfo language, byte[] bytes, int index = 0)
    {
      var dateNumber = BitConverter.ToInt32(bytes, index);
      // Zero is the stored blank date. It is returned as a fixed literal and never goes through
      // the calendar conversion.
      if (dateNumber == 0)
        return NavLanguageModule.DefaultBlankDate;

      // The low bit carries a flag: an even value means a "C"-prefixed (closing) date, and an odd
      // value means a normal date.
      var isUtc = (dateNumber & 1) == 0;
      var result = NavDateToDateTime(dateNumber).DateToString(new CultureInfo(language.LCID));

      if (isUtc)
      {
        result = "C" + result;
      }

      return result;
    }

    /// <summary>
    /// This method converts bytes that SQLServer BigInt uses to DateTime.
    /// </summary>
    /// <param name="language">Instance of <see cref="NavLanguageInfo" /> which is used to format the result.</param>
    /// <param name="bytes">The bytes.</param>
    /// <param name="index">The index.</param>
    /// <returns>
    /// A converted value as string.
    /// </returns>
    public static string GetDateTimeFromBytes(NavLanguageInfo language, byte[] bytes, int index = 0)
    {
      // Subtracting 1 moves the stored value to milliseconds counted from the base date. A raw 0
      // therefore becomes -1, which is the blank value.
      var dateTime = BitConverter.ToInt64(bytes, index) - 1;

      if (dateTime == -1)
      {
        return NavLanguageModule.BlankDateValue.DateTimeToString(new CultureInfo(language.LCID));
      }

      // Splits the value into a day count and milliseconds within the day, then rebuilds the odd,
      // normal-date encoding that NavDateToDateTime expects. For example, 90000000 ms gives day 1
      // (dateNumber 3) plus 3600000 ms, which is 36000000000 ticks.
      var dateNumber = 1 + 2 * (int) (dateTime / 86400000L);
      var ticks = dateTime % 86400000L * 1000 * 10;
      var result = NavDateToDateTime(dateNumber);
      // The stored value is UTC. It is marked as UTC so that ToLocalTime shifts it into the
      // server's local zone before formatting.
      result = new DateTime(result.Ticks + ticks, DateTimeKind.Utc);

      return result.ToLocalTime().DateTimeToString(new CultureInfo(language.LCID));
    }

    /// <summary>
    /// Gets the time from bytes.
    /// </summary>
    /// <param name="bytes">The bytes.</param>
    /// <param name="index">The index.</param>
    /// <returns>A converted value as string.</returns>
    public static string GetTimeFromBytes(byte[] bytes, int index = 0)
    {
      var time = BitConverter.ToInt32(bytes, index);
      // Zero is the stored blank time, given as the quoted empty filter literal.
      if (time == 0)
        return "''";
      // The stored value is milliseconds plus one, converted here to ticks. The result is only
      // formatted as a time of day.
      var time2 = new DateTime(10000L * (time - 1));

      return time2.ToLongTimeString();
    }

    /// <summary>
    /// Gets the decimal from bytes.
    /// </summary>
    /// <param name="bytes">The bytes.</param>
    /// <returns>A converted value as string.</returns>
    public static string GetDecimalFromBytes(byte[] bytes)
    {
      var signAndExponent = bytes[0];
      var bcdMantissaByte1 = bytes[1];
      var bcdMantissaByte25 = (uint) (bytes[2] | (bytes[3] << 8) | (bytes[4] << 16) | (bytes[5] << 24));
      var bcdMantissaByte69 = (uint) (bytes[6] | (bytes[7] << 8) | (bytes[8] << 16) | (bytes[9] << 24));
      var result = DecodeBcd(signAndExponent, bcdMantissaByte1, bcdMantissaByte25, bcdMantissaByte69);

      return result.ToString();
    }

    /// <summary>
    /// Gets the date formula from bytes.
    /// </summary>
    /// <param name="languageModule">Instance of <see cref="NavLanguageModule" /> which is used to format the result.</param>
    /// <param name="bytes">The bytes.</param>
    /// <returns>A converted value as string.</returns>
    public static string GetDateFormulaFromBytes(NavLanguageModule languageModule, byte[] bytes)
    {
      var length = bytes.Length;
      // The formula text stops at the first zero byte. A buffer that is all zeros, or that starts
      // with a zero byte, is treated as an empty formula.
      for (var i = 0; i < length; i++)
      {
        if (bytes[i] != 0) continue;
        length = i;
        break;
      }
      if (length == 0) return string.Empty;
      var dateFormulaValue = languageModule.OemEncoding.GetString(bytes, 0, length);
      return languageModule.ParseDateFormulaValue(dateFormulaValue);
    }

    /// <summary>
    /// This method converts a set of bytes that are used by SQLServer native data types to string.
    /// </summary>
    /// <param name="bytes">The bytes.</param>
    /// <param name="startingPositionIndex">Index of the starting position.</param>
    /// <returns>A converted value as string.</returns>
    public static string GetGuidFromBytes(byte[] bytes, int startingPositionIndex = 0)
    {
      var guidBytes = new byte[16];
      Array.Copy(bytes, startingPositionIndex, guidBytes, 0, 16);

      // Formatted in braces and upper case, as in {XXXXXXXX-XXXX-...}.
      return new Guid(guidBytes).ToString("B").ToUpperInvariant();
    }

    /// <summary>
    /// A hash of the bytes, so arrays holding the same bytes hash alike; null gives 0.
    /// </summary>
    /// <param name="bytes">The bytes.</param>
    /// <returns>The hash code.</returns>
    public static int GetBytesHashCode(byte[] bytes)
    {
      int hash = 0;
      if (bytes != null)
        foreach (byte b in bytes)
          hash = unchecked(hash * 31 + b);
      return hash;
    }

    /// <summary>
    /// Gets the RecordID from byte converted to a string.
    /// </summary>
    /// <param name="schema">The schema provider.</param>
    /// <param name="languageModule">The language module.</param>
    /// <param name="bytes">The bytes.</param>
    /// <returns>A converted value as string.</returns>
    /// <exception cref="NavRecordIDFieldTypeNotSupportedException">Unsupported Nav field type.</exception>
    public static string GetRecordIDFromBytes(NavDataSourceSchema schema, NavLanguageModule languageModule, byte[] bytes)
    {
      if (bytes.Length == 0)
      {
        return string.Empty;
      }

      int tableId;
      if (!TryConvertTableId(bytes, out tableId))
      {
        return string.Empty;
      }

      NavTableInfo table;
      if (!schema.Tables.TryGetSchemaObject(tableId, out table))
      {
        return string.Empty;
      }

      // Layout: the first four bytes are the table id. After that come repeated pairs of a 2-byte
      // field type and a value, ending with a type of 0 or at the end of the buffer.
      var index = 4;
      var primaryKeyColumnValues = new List<string>();
      while (index <= bytes.Length - 2)
      {
        var fieldTypeClassID = BitConverter.ToUInt16(bytes, index);
        if (fieldTypeClassID == 0)
        {
          // Last element
          break;
        }

        index += 2;

        switch ((NavNativeFieldType) fieldTypeClassID)
        {
        case NavNativeFieldType.Code:
          // Skip false/true
          var startIndex = index + 1;
          var length = bytes.Length - startIndex;
          primaryKeyColumnValues.Add(GetTextFromBytes(bytes, startIndex, ref length));
          // Moves past the decoded text and its two-byte terminator.
          index = length + startIndex + 2;
          break;
        case NavNativeFieldType.Integer:
          primaryKeyColumnValues.Add(BitConverter.ToInt32(bytes, index).ToString());
          index += sizeof (int);
          break;
        case NavNativeFieldType.Option:
          var intValue = BitConverter.ToInt32(bytes, index);
          // Option keys depend on the position in the primary key: the count of values decoded so
          // far selects the key field whose option names are used.
          primaryKeyColumnValues.Add(table.PrimaryKey.Fields[primaryKeyColumnValues.Count]
                                                     .GetOptionName(intValue)
                                                     .ToString());
          index += sizeof (int);
          break;
        case NavNativeFieldType.Boolean:
          var value = BitConverter.ToBoolean(bytes, index);
          // Assumes BooleanOptionString lists false first and true second, separated by a comma.
          var languageParts = languageModule.BooleanOptionString.Split(",");
          var valueIndex = value ? 1 : 0;
          primaryKeyColumnValues.Add(languageParts[valueIndex]);
          index += sizeof (int);
          break;
        case NavNativeFieldType.Date:
          primaryKeyColumnValues.Add(GetDateFromBytes(languageModule.Language, bytes, index));
          index += sizeof (int);
          break;
        case NavNativeFieldType.GUID:
          primaryKeyColumnValues.Add(GetGuidFromBytes(bytes, index));
          // A GUID value ends the parse, so any bytes after it are ignored.
          index = bytes.Length;
          break;
        default:
          throw new NavRecordIDFieldTypeNotSupportedException(((NavNativeFieldType) fieldTypeClassID).ToString());
        }
      }

      // For example, a table with caption "Customer" and key values 10000 and 'A' gives "Customer:
      // 10000,'A'".
      return string.Format("{0}: {1}", table.Caption, primaryKeyColumnValues.Join(","));
    }

    #endregion

    #region Methods

    /// <summary>
    /// Convert NAV date to datetime
    /// </summary>
    /// <param name="date">date</param>
    /// <returns>datetime</returns>
    private static DateTime NavDateToDateTime(int date)
    {
      // Turns the odd-based day encoding into a day count and multiplies by 864000000000 ticks per
      // day. Integer division drops the low flag bit, so a closing date maps to the same day as
      // its normal date.
      date = (date - 737) / 2 + 2;
      return new DateTime(date * 864000000000);
    }

    /// <summary>
    /// Method to Decode BCD back to decimal.
    /// </summary>
    /// <param name="signAndExponent">The sign and exponent.</param>
    /// <param name="bcdMantissaByte1">The BCD mantissa byte1.</param>
    /// <param name="bcdMantissaByte25">The BCD mantissa byte25.</param>
    /// <param name="bcdMantissaByte69">The BCD mantissa byte69.</param>
    /// <returns>Converted decimal value</returns>
    private static decimal DecodeBcd(byte signAndExponent, byte bcdMantissaByte1, uint bcdMantissaByte25, uint bcdMantissaByte69)
    {
      // A sign/exponent byte of zero means the value is zero, whatever the mantissa bytes hold.
      if (signAndExponent == 0)
      {
        return decimal.Zero;
      }
      // The low 7 bits are an exponent biased by 64. The high bit is the sign, which is applied
      // after the digits are decoded.
      var exp = (signAndExponent & 0x7F) - 64;
      long bcd;
      // The mantissa is taken from its highest nonzero group. Each wider group adds two or eight
      // digits, so the exponent is reduced by the number of digits behind the implied point: 17,
      // 15 or 7.
      if (bcdMantissaByte1 != 0)
      {
        bcd = DecodeBcd1(bcdMantissaByte1) + DecodeBcd4(bcdMantissaByte25) * 100L + DecodeBcd4(bcdMantissaByte69) * 10000000000L;
        exp -= 17;
      }
      else if (bcdMantissaByte25 != 0)
      {
        bcd = DecodeBcd4(bcdMantissaByte25) + DecodeBcd4(bcdMantissaByte69) * 100000000L;
        exp -= 15;
      }
      else
      {
        bcd = DecodeBcd4(bcdMantissaByte69);
        exp -= 7;
      }

      if ((signAndExponent & 0x80) != 0)
      {
        bcd = -bcd;
      }

      if (exp >= 0)
      {
        return bcd * Power10[exp];
      }

      if (exp >= -28)
      {
        return bcd / Power10[-exp];
      }

      // Divides in two steps because Power10 stops at 10^28. This stays in range as long as -(exp
      // + 20) is no greater than 28.
      return bcd / Power10[20] / Power10[-(exp + 20)];
    }

    /// <summary>
    /// Decodes BCD value passed as a second byte of a 8-byte (or larger) BCD number.
    /// </summary>
    /// <param name="bcd">The BCD.</param>
    /// <returns>Converted BCD digit</returns>
    private static uint DecodeBcd1(uint bcd)
    {
      if (bcd == 0)
        return 0;
      
      // Each nibble holds one decimal digit, with the high nibble as the tens digit. For example,
      // 0x42 decodes to 42.
      return (bcd & 15) + ((bcd >> 4 & 15) * 10);
    }

    /// <summary>
    /// Decodes 4-byte BCD value.
    /// </summary>
    /// <param name="bcd">The BCD.</param>
    /// <returns>Converted BCD digit.</returns>
    private static uint DecodeBcd4(uint bcd)
    {
      if (bcd == 0)
        return 0;

      // Eight nibbles give eight decimal digits. For example, 0x00001234 decodes to 1234.
      return (bcd & 15) +
            ((bcd >> 4 & 15) * 10) +
            ((bcd >> 8 & 15) * 100) +
            ((bcd >> 12 & 15) * 1000) +
            ((bcd >> 16 & 15) * 10000) +
            ((bcd >> 20 & 15) * 100000) +
            ((bcd >> 24 & 15) * 1000000) +
            (bcd >> 28) * 10000000;
    }

    /// <summary>
    /// Tries the convert table id.
    /// </summary>
    /// <param name="bytes">The bytes.</param>
    /// <param name="tableId">The table id.</param>
    /// <returns>
    /// A boolean true if successful
    /// </returns>
    private static bool TryConvertTableId(byte[] bytes, out int tableId)
    {
      tableId = 0;

      try
      {
        tableId = BitConverter.ToInt32(bytes, 0);
        // A table id of zero counts as invalid. A buffer shorter than four bytes makes the
        // conversion throw, and that is reported as false.
        return tableId != 0;
      }
      catch
      {
        return false;
      }
    }

    #endregion
  }
}
