using System;
using System.Globalization;

namespace Telrirex.Data.Nav.CFront
{
  /// <summary>
  ///     Represents the Navision Text field data type.
  /// </summary>
  /// <seealso cref="Jet.Data.Nav.CFront.NavisionValue" />
  internal readonly struct NavisionText
  {
    /// <summary>
    /// OEM-encoded bytes as the native library holds them. Every string view decodes them to ANSI
    /// on each read. The array is kept by reference, not copied.
    /// </summary>
    private readonly byte[] memberText;

    /// <summary>
    ///     Initializes a new instance of the <see cref="NavisionText" /> struct.
    /// </summary>
    /// <param name="value">The value.</param>
    private NavisionText(byte[] value)
    {
      // Stores the caller's array itself, so this instance shares it with the NavisionValue it
      // came from.
      memberText = value;
    }

    /// <summary>
    ///     Gets or sets the value.
    /// </summary>
    /// <value>The value.</value>
    public string Value => CFWrapper.Instance.OEM_To_AnsiBuff(memberText);

    /// <summary>
    ///     Gets the type of the field.
    /// </summary>
    /// <value>The type of the field.</value>
    public NavisionFieldType FieldType => NavisionFieldType.Text;

    #region Explicit Casts

    /// <summary>
    ///     Implements the operator (NavisionText).
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>The result of the operator.</returns>
    public static implicit operator NavisionText(NavisionValue value)
    {
      // Although this conversion is implicit, it throws CFrontException for any field type other
      // than Text, so a plain assignment can fail at run time.
      if (value.FieldType != NavisionFieldType.Text) throw new CFrontException(string.Format(Properties.Resources.IncorrectFieldType, NavisionFieldType.Text));
      return new NavisionText(value.Bytes);
    }
    #endregion

    #region Operators

    /// <summary>
    ///     The equals
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The result of the function.</returns>
    public static bool Equals(NavisionText x, NavisionText y) => CFWrapper.CheckByteArray(x.memberText, y.memberText);

    /// <summary>
    ///     Implements the operator ==.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The result of the operator.</returns>
    public static bool operator ==(NavisionText x, NavisionText y) => Equals(x, y);

    /// <summary>
    ///     Does not equal
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The result of the function.</returns>
    public static bool NotEquals(NavisionText x, NavisionText y) => !Equals(x, y);

    /// <summary>
    ///     Implements the operator !=.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The result of the operator.</returns>
    public static bool operator !=(NavisionText x, NavisionText y) => !Equals(x, y);

    /// <summary>
    ///     Adds the specified x.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The result of the function.</returns>
    public static NavisionText Add(NavisionText x, NavisionText y)
    {
      // CFront treats strings as byte arrays. No termination-byte. Therefore it is not possible to add by CFront!
      if (x.memberText.Length + y.memberText.Length > Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture))
        throw new CFrontException(string.Format(Properties.Resources.InvalidNavisionStringLength, Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)));

      // The join is done on the decoded ANSI strings and the result is re-encoded to OEM, because
      // the byte buffers have no terminator to append after. The limit above is checked on the
      // byte lengths before this step.
      var result = x.Value + y.Value;
      return new NavisionText(CFWrapper.Instance.Ansi_To_OEMBuff(result));
    }

    /// <summary>
    ///     Implements the operator +.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The result of the operator.</returns>
    public static NavisionText operator +(NavisionText x, NavisionText y) => Add(x, y);

    /// <summary>
    ///     Parses the specified s.
    /// </summary>
    /// <param name="s">The s.</param>
    /// <returns>The result of the operator.</returns>
    public static NavisionText Parse(string s)
    {
      // The limit counts characters of the ANSI input, not bytes after OEM encoding. Null is
      // rejected with the same CFrontException as an overlong string.
      if (s == null || s.Length > Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture))
        throw new CFrontException(string.Format(Properties.Resources.InvalidNavisionString, Convert.ToInt32(NavisionSize.MaxBinarySize, CultureInfo.InvariantCulture)));

      return new NavisionText(CFWrapper.Instance.Ansi_To_OEMBuff(s));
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
      // Null or any object that is not a NavisionText gives false.
      if (x == null || x.GetType() != typeof(NavisionText))
        return false;
      else
        return Equals(this, (NavisionText)x);
    }

    /// <summary>
    ///     Determines whether the specified x is equal to this instance.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <returns>The result of the operator.</returns>
    public bool Equals(NavisionText x) => Equals(this, x);

    /// <summary>
    ///     Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    ///     A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    public override int GetHashCode() => NavByteConverter.GetBytesHashCode(memberText);

    /// <summary>
    ///     Returns a <see cref="string" /> that represents this instance.
    /// </summary>
    /// <returns>
    ///     A <see cref="string" /> that represents this instance.
    /// </returns>
    public override string ToString() => CFWrapper.Instance.OEM_To_AnsiBuff(memberText);
    #endregion

    /// <summary>
    ///     Gets the bytes.
    /// </summary>
    /// <returns>The result of the function.</returns>
    public byte[] GetBytes() => memberText;
  }
}
