/*
 * Wraps the 32-bit number CFront uses for a Navision date and converts it through the native
 * wrapper. The implicit conversion reads the number from a NavisionValue of field type Date, and
 * Parse has the native parser turn text into that number. Value asks Date_To_YMDC for year, month,
 * day and a closing-date flag, then builds a DateTime from them. Every native call writes into
 * unmanaged memory that is allocated here and freed in a finally block, so a throwing call does
 * not leave the blocks behind.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Telrirex.Data.Nav.CFront
{
  /// <summary>
  ///     Represents the Navision Date field data type.
  ///     Storage: DWORD (32 bits); zero is the undefined date.
  /// </summary>
  internal readonly struct NavisionDate
  {
    /// <summary>
    /// Kept as CFront stored it. Apart from the zero check, this code never interprets it itself.
    /// </summary>
    private readonly uint memberDate;

    private NavisionDate(uint value)
    {
      memberDate = value;
    }

    /// <summary>
    ///     The date, at 23:59:59 for a closing date; DateTime.MinValue for the undefined date.
    /// </summary>
    public DateTime Value
    {
      get
      {
        // Zero returns before any native call, so the undefined date never reaches Date_2_YMD.
        if (memberDate == 0) return DateTime.MinValue;

        var ymdc = Date_To_YMDC(memberDate);
        var date = new DateTime(ymdc[0], ymdc[1], ymdc[2]);
        // A nonzero fourth element marks a closing date. It comes back one second before the next
        // midnight, so it differs from the normal date of the same day.
        return ymdc[3] != 0 ? date.Add(new TimeSpan(23, 59, 59)) : date;
      }
    }

    public NavisionFieldType FieldType => NavisionFieldType.Date;

    public static implicit operator NavisionDate(NavisionValue value)
    {
      if (value.FieldType != NavisionFieldType.Date) throw new CFrontException(string.Format(Properties.Resources.IncorrectFieldType, NavisionFieldType.Date));
      // Only the first four bytes are read, in machine byte order. A shorter array makes
      // BitConverter throw.
      return new NavisionDate(BitConverter.ToUInt32(value.Bytes, 0));
    }

    public static NavisionDate Parse(string s)
    {
      // The text length is checked against MaxBinarySize before any unmanaged memory is allocated.
      if (s == null || s.Length > Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture))
        throw new CFrontException(string.Format(Properties.Resources.InvalidNavisionString, Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)));

      var dateArray = new int[1];
      var unManagedMem = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
      try
      {
        // The text is converted to the OEM code page before the native parser reads it. The parser
        // writes the four-byte result into unManagedMem.
        CFWrapper.Instance.String_2_Date(unManagedMem, CFWrapper.Instance.Ansi_To_OEMBuff(s));
        Marshal.Copy(unManagedMem, dateArray, 0, 1);
        // unchecked keeps the bit pattern when the signed int is read back as uint, so a high-bit
        // value cannot throw even in a checked build.
        return new NavisionDate(unchecked((uint)dateArray[0]));
      }
      finally
      {
        Marshal.FreeHGlobal(unManagedMem);
      }
    }

    public byte[] GetBytes() => BitConverter.GetBytes(memberDate);

    /// <summary>
    ///     Year, month, day and the closing-date flag, in that order.
    /// </summary>
    private static int[] Date_To_YMDC(uint date)
    {
      var pointers = new IntPtr[4];
      var ymdc = new int[4];
      try
      {
        // One int-sized block is allocated per output. If an allocation throws, the slots still at
        // IntPtr.Zero are skipped when the finally block frees memory.
        for (int i = 0; i < pointers.Length; i++) pointers[i] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
        CFWrapper.Instance.Date_2_YMD(pointers[0], pointers[1], pointers[2], pointers[3], date);
        // Block i is copied into element i, so the order of the pointers passed to Date_2_YMD
        // fixes the year, month, day, flag order of the result.
        for (int i = 0; i < pointers.Length; i++) Marshal.Copy(pointers[i], ymdc, i, 1);
        return ymdc;
      }
      finally
      {
        foreach (var pointer in pointers) if (pointer != IntPtr.Zero) Marshal.FreeHGlobal(pointer);
      }
    }
  }
}
