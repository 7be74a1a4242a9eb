/*
 * Holds the raw bytes of a Navision DateFormula field and converts them to and from text with
 * CFront. Parse has String_2_DateFormula fill a fixed MaxDateFormulaSize buffer from text
 * converted to OEM. Value copies the bytes into unmanaged memory, has DateFormula_2_String write
 * the text into a MaxBinarySize buffer, and converts that buffer from OEM to ANSI. The implicit
 * conversion keeps the NavisionValue's bytes after checking the field type.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Telrirex.Data.Nav.CFront
{
  /// <summary>
  ///     Represents the Navision DateFormula field data type.
  ///     Storage: MaxDateFormulaSize (32) bytes.
  /// </summary>
  internal readonly struct NavisionDateFormula
  {
    /// <summary>
    /// This is null for a default-constructed struct. GetBytes then returns a zero-filled buffer of
    /// MaxDateFormulaSize instead.
    /// </summary>
    private readonly byte[] memberDateFormula;

    private NavisionDateFormula(byte[] value)
    {
      memberDateFormula = value;
    }

    /// <summary>
    ///     The formula as text, e.g. "CM+1D".
    /// </summary>
    public string Value
    {
      get
      {
        var size = Convert.ToInt32(NavisionSize.MaxDateFormulaSize, CultureInfo.InvariantCulture);
        var unManagedMem = Marshal.AllocHGlobal(size);
        try
        {
          // Math.Min keeps the copy inside the unmanaged block when the stored array is longer
          // than MaxDateFormulaSize.
          Marshal.Copy(GetBytes(), 0, unManagedMem, Math.Min(size, GetBytes().Length));
          var buffer = new byte[Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)];
          // The native call receives the output buffer and its length as a 16-bit count. It writes
          // the formula text into the buffer.
          CFWrapper.Instance.DateFormula_2_String(buffer, Convert.ToInt16(buffer.Length), unManagedMem);
          return CFWrapper.Instance.OEM_To_AnsiBuff(buffer);
        }
        finally
        {
          Marshal.FreeHGlobal(unManagedMem);
        }
      }
    }

    public NavisionFieldType FieldType => NavisionFieldType.DateFormula;

    public static implicit operator NavisionDateFormula(NavisionValue value)
    {
      if (value.FieldType != NavisionFieldType.DateFormula) throw new CFrontException(string.Format(Properties.Resources.IncorrectFieldType, NavisionFieldType.DateFormula));
      // The bytes are kept without any check on their length.
      return new NavisionDateFormula(value.Bytes);
    }

    public static NavisionDateFormula Parse(string s)
    {
      // Unlike the date parsers, the text limit here is MaxDateFormulaSize, which is also the size
      // of the stored buffer.
      if (s == null || s.Length > Convert.ToInt32(NavisionSize.MaxDateFormulaSize, CultureInfo.InvariantCulture))
        throw new CFrontException(string.Format(Properties.Resources.InvalidNavisionString, Convert.ToInt32(NavisionSize.MaxDateFormulaSize, CultureInfo.InvariantCulture)));

      var formula = new byte[Convert.ToInt32(NavisionSize.MaxDateFormulaSize, CultureInfo.InvariantCulture)];
      // The text is converted to OEM first. The native call then writes the parsed formula into
      // formula, within the length given.
      CFWrapper.Instance.String_2_DateFormula(formula, Convert.ToInt16(formula.Length), CFWrapper.Instance.Ansi_To_OEMBuff(s));
      return new NavisionDateFormula(formula);
    }

    public byte[] GetBytes() => memberDateFormula ?? new byte[Convert.ToInt32(NavisionSize.MaxDateFormulaSize, CultureInfo.InvariantCulture)];
  }
}
