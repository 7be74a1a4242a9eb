using System;

namespace Telrirex.Data.Nav.CFront
{
  /// <summary>
  ///     Defines the Navision Value, the raw bytes and field type of a Navision field.
  /// </summary>
  internal struct NavisionValue
  {
    /// <summary>
    ///     Gets or sets the bytes.
    /// </summary>
    /// <value>The bytes.</value>
    public byte[] Bytes { get; set; }

    /// <summary>
    ///     Gets or sets the type of the field.
    /// </summary>
    /// <value>The type of the field.</value>
    public NavisionFieldType FieldType { get; set; }

    #region Operators

    /// <summary>
    ///     Implements the operator ==.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The result of the operator.</returns>
    public static bool operator ==(NavisionValue x, NavisionValue y) => Equals(x, y);

    /// <summary>
    ///     Does not equal
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The result of the function.</returns>
    public static bool NotEquals(NavisionValue x, NavisionValue y) => !Equals(x, y);

    /// <summary>
    ///     Implements the operator !=.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The result of the operator.</returns>
    public static bool operator !=(NavisionValue x, NavisionValue y) => !Equals(x, y);

    /// <summary>
    ///     Determines whether the specified <see cref="object" />, is equal to this instance.
    /// </summary>
    /// <param name="x">The <see cref="object" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object x)
    {
      // Null or any object that is not a NavisionValue gives false. Otherwise only Bytes is
      // compared, by content. Two values are therefore equal when their arrays hold the same
      // bytes, and FieldType is ignored. The == and != operators reach
      // this override through object.Equals.
      if (x == null || x.GetType() != typeof(NavisionValue))
        return false;
      else
        return CFWrapper.CheckByteArray(Bytes, ((NavisionValue)x).Bytes);
    }

    /// <summary>
    ///     Equalses the specified x.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <returns>The result of the function.</returns>
    public bool Equals(NavisionValue x) => Equals(this, x);
    #endregion

    #region Overridden Methods

    /// <summary>
    ///     Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    ///     A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    public override int GetHashCode() => NavByteConverter.GetBytesHashCode(Bytes);
    #endregion
  }
}
