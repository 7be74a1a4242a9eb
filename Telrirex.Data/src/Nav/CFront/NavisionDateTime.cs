/*
 * Wraps the 64-bit number CFront uses for a Navision DateTime, read as a UTC value. The implicit
 * conversion takes the first eight bytes of a NavisionValue of type DateTime, and Parse has
 * String_2_Datetime write the number into unmanaged memory. Value passes the number to
 * Datetime_2_YMDHMST, reads seven integer parts back and builds a UTC DateTime from them. Every
 * unmanaged block is freed in a finally block.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Telrirex.Data.Nav.CFront
{
  /// <summary>
  ///     Represents the Navision DateTime field data type.
  ///     Storage: 8 bytes (UTC); zero is the undefined date-time.
  /// </summary>
  internal readonly struct NavisionDateTime
  {
    /// <summary>
    /// Zero stands for the undefined date-time.
    /// </summary>
    private readonly ulong memberDateTime;

    private NavisionDateTime(ulong value)
    {
      memberDateTime = value;
    }

    /// <summary>
    ///     The stored value as UTC; null for the undefined date-time.
    /// </summary>
    public DateTime? Value
    {
      get
      {
        // Zero returns null before any native call, where NavisionDate returns DateTime.MinValue
        // instead.
        if (memberDateTime == 0) return null;

        // Eight blocks of long size are allocated. Blocks 0 to 6 receive the parts in the order
        // the DateTime constructor takes them, and block 7 carries the input value.
        var pointers = new IntPtr[8];
        var parts = new int[7];
        try
        {
          for (int i = 0; i < pointers.Length; i++) pointers[i] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
          // The eight stored bytes go into the last block, which is the input of the native call.
          Marshal.Copy(GetBytes(), 0, pointers[7], 8);
          CFWrapper.Instance.Datetime_2_YMDHMST(pointers[0], pointers[1], pointers[2], pointers[3], pointers[4], pointers[5], pointers[6], pointers[7]);
          // Only the first int of each output block is read, into parts[i].
          for (int i = 0; i < parts.Length; i++) Marshal.Copy(pointers[i], parts, i, 1);
          // The DateTime constructor throws if a part is out of range, for example a month of 0.
          return new DateTime(parts[0], parts[1], parts[2], parts[3], parts[4], parts[5], parts[6], DateTimeKind.Utc);
        }
        finally
        {
          foreach (var pointer in pointers) if (pointer != IntPtr.Zero) Marshal.FreeHGlobal(pointer);
        }
      }
    }

    public NavisionFieldType FieldType => NavisionFieldType.DateTime;

    public static implicit operator NavisionDateTime(NavisionValue value)
    {
      if (value.FieldType != NavisionFieldType.DateTime) throw new CFrontException(string.Format(Properties.Resources.IncorrectFieldType, NavisionFieldType.DateTime));
      // Only the first eight bytes are read, in machine byte order. A shorter array makes
      // BitConverter throw.
      return new NavisionDateTime(BitConverter.ToUInt64(value.Bytes, 0));
    }

    public static NavisionDateTime Parse(string s)
    {
      if (s == null || s.Length > Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture))
        throw new CFrontException(string.Format(Properties.Resources.InvalidNavisionString, Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)));

      var dateTimeArray = new long[1];
      var unManagedMem = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
      try
      {
        CFWrapper.Instance.String_2_Datetime(unManagedMem, CFWrapper.Instance.Ansi_To_OEMBuff(s));
        Marshal.Copy(unManagedMem, dateTimeArray, 0, 1);
        // unchecked keeps the bit pattern when the signed long is read back as ulong.
        return new NavisionDateTime(unchecked((ulong)dateTimeArray[0]));
      }
      finally
      {
        Marshal.FreeHGlobal(unManagedMem);
      }
    }

    public byte[] GetBytes() => BitConverter.GetBytes(memberDateTime);
  }
}
