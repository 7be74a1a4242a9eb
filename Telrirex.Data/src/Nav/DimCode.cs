using System;

namespace Telrirex.Data.Nav
{
  /// <summary>
  /// A class describing a <c>DimCode</c> used to create selections in the Tailored App
  /// </summary>
  [Serializable]
  [System.Diagnostics.DebuggerDisplay("{Code} ({Caption})")]
  internal class DimCode
  {
    /// <summary>
    /// The <c>Code</c> of this <see cref="DimCode" />
    /// </summary>
    private readonly string myCode;

    /// <summary>
    /// The <c>Caption</c> of this <see cref="DimCode" />
    /// </summary>
    private readonly string myCaption;

    /// <summary>
    /// The <c>Code</c> of this <see cref="DimCode" />
    /// </summary>
    public string Code
    {
      get { return myCode; }
    }

    /// <summary>
    /// The <c>Caption</c> of this <see cref="DimCode" />
    /// </summary>
    public string Caption
    {
      get { return myCaption; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DimCode" /> class.
    /// </summary>
    /// <param name="code">The associated <see cref="Code" />.</param>
    /// <param name="caption">The associated <see cref="Caption" />.</param>
    public DimCode(string code, string caption)
    {
      // Code must be non-empty. Caption falls back to the code, so neither value is ever null and
      // GetHashCode cannot throw.
      if (string.IsNullOrEmpty(code))
      {
        throw new ArgumentNullException("code");
      }

      if (string.IsNullOrEmpty(caption))
      {
        caption = code;
      }

      myCode = code;
      myCaption = caption;
    }

    public override bool Equals(object obj)
    {
      if (obj == null ||
          GetType() != obj.GetType())
      {
        return false;
      }

      var other = (DimCode)obj;

      // Both code and caption must match. Two entries with the same code but different captions
      // are treated as distinct.
      return Code == other.Code && Caption == other.Caption;
    }

    public override int GetHashCode()
    {
      const int constructiveXor = 0;

      // XOR with zero has no effect. The hash is the XOR of the code and caption hashes, so if the
      // two are equal the hash is 0.
      return constructiveXor ^ Code.GetHashCode() ^ Caption.GetHashCode();
    }
  }
}
