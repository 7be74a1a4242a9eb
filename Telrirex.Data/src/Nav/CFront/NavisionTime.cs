using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Telrirex.Data.Nav.CFront
{
  /// <summary>
  ///     Represents the Navision Time field data type.
  ///     Storage: DWORD (32 bits)
  /// </summary>
  /// <seealso cref="Jet.Data.Nav.CFront.NavisionValue" />
  internal readonly struct NavisionTime
  {
    /// <summary>
    /// Raw time value as produced by the native library. Zero marks an undefined time, and a
    /// default instance holds zero: Value returns null for it and ToHourMinuteSecondThousandth
    /// returns four zeros. Comparisons and equality use this number directly.
    /// </summary>
    private readonly uint memberTime;

    /// <summary>
    ///     Initializes a new instance of the <see cref="NavisionTime" /> struct.
    /// </summary>
    /// <param name="hour">The hour.</param>
    /// <param name="minute">The minute.</param>
    /// <param name="second">The second.</param>
    /// <param name="milliseconds">The milliseconds.</param>
    public NavisionTime(int hour, int minute, int second, int milliseconds)
    {
      // The native library encodes the parts, and no range check happens here.
      memberTime = HMST_To_Time(hour, minute, second, milliseconds);
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="NavisionTime" /> struct.
    /// </summary>
    /// <param name="value">The value.</param>
    private NavisionTime(uint value)
    {
      // Takes the stored number unchanged. Used for values read from a field.
      memberTime = value;
    }

    /// <summary>
    ///     Gets the maximum value.
    /// </summary>
    /// <value>The maximum value.</value>
    public static NavisionTime MaxValue => new NavisionTime(DateTime.MaxValue.Hour, DateTime.MaxValue.Minute,
                                                             DateTime.MaxValue.Second, DateTime.MaxValue.Millisecond);

    /// <summary>
    ///     Gets the minimum value.
    /// </summary>
    /// <value>The minimum value.</value>
    public static NavisionTime MinValue => new NavisionTime(DateTime.MinValue.Hour, DateTime.MinValue.Minute,
                                                             DateTime.MinValue.Second, DateTime.MinValue.Millisecond);

    /// <summary>
    ///     Gets or sets the value.
    /// </summary>
    /// <value>The value.</value>
    public DateTime? Value
    {
      get
      {
        // An undefined time has no DateTime form, so null is returned without calling the native
        // library.
        if (memberTime == 0) return null;

        var times = Time_To_HMST(memberTime);

        // The date part is the current local date, and only the time of day comes from the stored
        // value. The index order is hour, minute, second, thousandths, as filled by Time_To_HMST.
        return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                             times[0], times[1], times[2], times[3]);
      }
    }

    /// <summary>
    ///     Gets the type of the field.
    /// </summary>
    /// <value>The type of the field.</value>
    public NavisionFieldType FieldType => NavisionFieldType.Time;

    #region Explicit Casts

    /// <summary>
    ///     Implements the operator (NavisionTime).
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>The result of the operator.</returns>
    public static implicit operator NavisionTime(NavisionValue value)
    {
      // Although this conversion is implicit, it throws CFrontException for a non-Time field. Only
      // the first four bytes are read, in machine byte order, which matches GetBytes. Fewer than
      // four bytes makes BitConverter throw.
      if (value.FieldType != NavisionFieldType.Time) throw new CFrontException(string.Format(Properties.Resources.IncorrectFieldType, NavisionFieldType.Time));
      return new NavisionTime(BitConverter.ToUInt32(value.Bytes, 0));
    }
    #endregion

    #region Operators

    /// <summary>
    ///     Compares the specified x.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The result of the operator.</returns>
    public static int Compare(NavisionTime x, NavisionTime y)
    {
      // Ordering uses the unsigned stored number, the same one the relational operators compare.
      if (x.memberTime > y.memberTime) return 1;
      else if (x.memberTime == y.memberTime) return 0;
      else return -1;
    }

    /// <summary>
    ///     The equals
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The result of the function.</returns>
    public static bool Equals(NavisionTime x, NavisionTime y) => x.memberTime == y.memberTime;

    /// <summary>
    ///     Implements the operator ==.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The result of the operator.</returns>
    public static bool operator ==(NavisionTime x, NavisionTime y) => Equals(x, y);

    /// <summary>
    ///     Does not equal
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The result of the function.</returns>
    public static bool NotEquals(NavisionTime x, NavisionTime y) => !Equals(x, y);

    /// <summary>
    ///     Implements the operator !=.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The result of the operator.</returns>
    public static bool operator !=(NavisionTime x, NavisionTime y) => !Equals(x, y);

    /// <summary>
    ///     Greater thans the specified x.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The result of the function.</returns>
    public static bool GreaterThan(NavisionTime x, NavisionTime y) => x.memberTime > y.memberTime;

    /// <summary>
    ///     Implements the operator &gt;.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The result of the operator.</returns>
    public static bool operator >(NavisionTime x, NavisionTime y) => GreaterThan(x, y);

    /// <summary>
    ///     Greater thans the or equal.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The result of the function.</returns>
    public static bool GreaterThanOrEqual(NavisionTime x, NavisionTime y) => x.memberTime >= y.memberTime;

    /// <summary>
    ///     Implements the operator &gt;=.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The result of the operator.</returns>
    public static bool operator >=(NavisionTime x, NavisionTime y) => GreaterThanOrEqual(x, y);

    /// <summary>
    ///     Lesss the than.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The result of the function.</returns>
    public static bool LessThan(NavisionTime x, NavisionTime y) => x.memberTime < y.memberTime;

    /// <summary>
    ///     Implements the operator &lt;.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The result of the operator.</returns>
    public static bool operator <(NavisionTime x, NavisionTime y) => LessThan(x, y);

    /// <summary>
    ///     Lesss the than or equal.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The result of the function.</returns>
    public static bool LessThanOrEqual(NavisionTime x, NavisionTime y) => x.memberTime <= y.memberTime;

    /// <summary>
    ///     Implements the operator &lt;=.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The result of the operator.</returns>
    public static bool operator <=(NavisionTime x, NavisionTime y) => LessThanOrEqual(x, y);

    /// <summary>
    ///     Parses the specified s.
    /// </summary>
    /// <param name="s">The s.</param>
    /// <returns>The result of the operator.</returns>
    public static NavisionTime Parse(string s)
    {
      // The length is limited the same way as a Text value before native parsing, and null raises
      // CFrontException.
      if (s == null || s.Length > Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture))
        throw new CFrontException(string.Format(Properties.Resources.InvalidNavisionString, Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)));

      return new NavisionTime(String_To_Time(s));
    }
    #endregion

    #region Non-Overridden Data Types Methods

    /// <summary>
    ///     Converts to hourminutesecondthousandth.
    /// </summary>
    /// <returns>The result of the function.</returns>
    public int[] ToHourMinuteSecondThousandth()
    {
      // For zero this returns a fresh {0, 0, 0, 0} without a native call.
      if (memberTime == 0) return new int[4];
      else return Time_To_HMST(memberTime);
    }
    #endregion

    #region Overridden Methods

    /// <summary>
    ///     Determines whether the specified <see cref="object" />, is equal to this instance.
    /// </summary>
    /// <param name="x">The <see cref="object" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object x)
    {
      // Null or any object that is not a NavisionTime gives false.
      if (x == null || x.GetType() != typeof(NavisionTime))
        return false;
      else
        return Equals(this, (NavisionTime)x);
    }

    /// <summary>
    ///     Determines whether the specified x is equal to this instance.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <returns>The result of the operator.</returns>
    public bool Equals(NavisionTime x) => Equals(this, x);

    /// <summary>
    ///     Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    ///     A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    public override int GetHashCode() => base.GetHashCode();

    /// <summary>
    ///     Returns a <see cref="string" /> that represents this instance.
    /// </summary>
    /// <returns>
    ///     A <see cref="string" /> that represents this instance.
    /// </returns>
    public override string ToString() => Time_To_String(memberTime);
    #endregion

    /// <summary>
    ///     Gets the bytes.
    /// </summary>
    /// <returns>The result of the function.</returns>
    public byte[] GetBytes() => BitConverter.GetBytes(memberTime);

    #region Private Methods

    /// <summary>
    ///     Hours the minute second thousandth to time.
    /// </summary>
    /// <param name="hour">The hour.</param>
    /// <param name="minute">The minute.</param>
    /// <param name="second">The second.</param>
    /// <param name="thousandths">The thousandths.</param>
    /// <returns>The result of the function.</returns>
    private static uint HMST_To_Time(int hour, int minute, int second, int thousandths)
    {
      var timeArray = new int[1];
      // The native call writes its result through a pointer, so one int of unmanaged memory is
      // lent to it. The finally block frees it even when the call throws.
      var unManagedMemHours = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
      try
      {
        CFWrapper.Instance.HMST_2_Time(unManagedMemHours, hour, minute, second, thousandths);
        Marshal.Copy(unManagedMemHours, timeArray, 0, 1);
        // Convert.ToUInt32 throws OverflowException if the native result has its sign bit set when
        // read as int.
        return Convert.ToUInt32(timeArray[0]);
      }
      finally
      {
        Marshal.FreeHGlobal(unManagedMemHours);
      }
    }

    /// <summary>
    ///     Time to hminutesecondthousand.
    /// </summary>
    /// <param name="timeValue">The time value.</param>
    /// <returns>The result of the function.</returns>
    private static int[] Time_To_HMST(uint timeValue)
    {
      var unManagedMemHours = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
      var unManagedMemMinutes = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
      var unManagedMemSeconds = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
      var unManagedMemThousandths = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
      // Slots are filled in the order hour, minute, second, thousandths, and Value and
      // ToHourMinuteSecondThousandth index them that way.
      var hms = new int[4];
      try
      {
        // Each part comes back through its own int-sized buffer. All four are freed below whether
        // or not the call succeeds.
        CFWrapper.Instance.Time_2_HMST(unManagedMemHours, unManagedMemMinutes, unManagedMemSeconds, unManagedMemThousandths, timeValue);
        Marshal.Copy(unManagedMemHours, hms, 0, 1);
        Marshal.Copy(unManagedMemMinutes, hms, 1, 1);
        Marshal.Copy(unManagedMemSeconds, hms, 2, 1);
        Marshal.Copy(unManagedMemThousandths, hms, 3, 1);
        return hms;
      }
      finally
      {
        Marshal.FreeHGlobal(unManagedMemHours);
        Marshal.FreeHGlobal(unManagedMemMinutes);
        Marshal.FreeHGlobal(unManagedMemSeconds);
        Marshal.FreeHGlobal(unManagedMemThousandths);
      }
    }

    /// <summary>
    ///     Strings to time.
    /// </summary>
    /// <param name="stringTimeValue">The string time value.</param>
    /// <returns>The result of the function.</returns>
    private static uint String_To_Time(string stringTimeValue)
    {
      var timeArray = new int[1];
      var unManagedMem = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
      try
      {
        // The native parser takes OEM bytes, so the ANSI string is encoded first.
        var buffer = CFWrapper.Instance.Ansi_To_OEMBuff(stringTimeValue);
        CFWrapper.Instance.String_2_Time(unManagedMem, buffer);
        Marshal.Copy(unManagedMem, timeArray, 0, 1);
        return Convert.ToUInt32(timeArray[0]);
      }
      finally
      {
        Marshal.FreeHGlobal(unManagedMem);
      }
    }

    /// <summary>
    ///     Times to string.
    /// </summary>
    /// <param name="time">The time.</param>
    /// <returns>The result of the function.</returns>
    private static string Time_To_String(uint time)
    {
      // The output buffer is MaxBinarySize bytes long and its length is passed as Int16. That size
      // must therefore stay within 32767, or Convert.ToInt16 throws.
      var buffer = new byte[Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)];
      CFWrapper.Instance.Time_2_String(buffer, Convert.ToInt16(buffer.Length), time);
      // The native text is OEM and is decoded to ANSI before it is returned.
      return CFWrapper.Instance.OEM_To_AnsiBuff(buffer);
    }
    #endregion
  }
}
