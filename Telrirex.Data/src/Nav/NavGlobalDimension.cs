using System;
using System.Runtime.Serialization;

using Telrirex.Data.Shared.Nav;
using GartaDex;

namespace Telrirex.Data.Nav
{
  /// <summary>
  /// New-instance class for the metadata object: "Global Dimension".
  /// </summary>
  [DataContract]
  internal class NavGlobalDimension : IExtensibleDataObject
  {
    #region Constants

    /// <summary>
    /// A formatting string used to construct the virtual code field name
    /// </summary>
    private const string CodeFieldFormatString = "Global Dimension {0} Code";

    /// <summary>
    /// A formatting string used to construct the virtual filter field name
    /// </summary>
    private const string FilterFieldFormatString = "Global Dimension {0} Filter";

    #endregion
    #region Instance Fields

    /// <summary>
    /// This is used to lazily instantiate <see cref="Caption" />.  Since this can be computed, but may return null, it will be computed each time if it remains null.
    /// </summary>
    private string myCodeCaption;

    /// <summary>
    /// This is used to lazily instantiate <see cref="FilterCaption" />.  Since this can be computed, but may return null, it will be computed each time if it remains null.
    /// </summary>
    private string myFilterCaption;
    #endregion


    #region Instance Properties

    /// <summary>
    /// The global dimension number (greater than 0) as defined by the system
    /// </summary>
    [DataMember]
    public int Number { get; private set; }

    /// <summary>
    /// The global dimension code accessor name (DimensionCode)
    /// </summary>
    [DataMember]
    public string Code { get; private set; }

    /// <summary>
    /// The friendly name describing the global dimension (Global Dimension 1 Code)
    /// </summary>
    [DataMember]
    public string Name { get; private set; }

    /// <summary>
    /// The filter accessor name (DimensionFilter)
    /// </summary>
    [DataMember]
    public string FilterName { get; private set; }

    /// <summary>
    /// The user-friendly caption name (GL Setup -> Global Dimension 1 Caption).  Defaults to the FriendlyName.
    /// </summary>
    [DataMember]
    public string Caption
    {
      get
      {
        // An empty or null stored caption falls back to Name, so Caption never returns empty once
        // Name is set.
        if (string.IsNullOrEmpty(myCodeCaption))
        {
          myCodeCaption = Name;
        }
        return myCodeCaption;
      }
      private set { myCodeCaption = value; }
    }

    /// <summary>
    /// The user-friendly caption name (Fund Center Filter) as defined by the system.  Defaults to the FilterName.
    /// </summary>
    [DataMember]
    public string FilterCaption
    {
      get
      {
        // Falls back to FilterName in the same way Caption falls back to Name.
        if (string.IsNullOrEmpty(myFilterCaption))
        {
          myFilterCaption = FilterName;
        }
        return myFilterCaption;
      }
      private set { myFilterCaption = value; }
    }
    #endregion


    #region IExtensibleDataObject Members

    public ExtensionDataObject ExtensionData { get; set; }
    #endregion


    #region Constructors/Finalizers

    /// <param name="number">The global dimension (greater than 0) to be represented</param>
    /// <param name="code">The global dimension code</param>
    /// <param name="caption">The user-friendly caption name for this field instance</param>
    /// <param name="filterCaption">The user-friendly caption name for the filter instance</param>
    public NavGlobalDimension(int number, string code, string caption = null, string filterCaption = null)
    {
      if (number <= 0)
      {
        // The number is used in the generated field names, for example "Global Dimension 1 Code",
        // so it must be positive.
        throw new ArgumentException("The global dimension number must be greater than 0.");
      }

      if (string.IsNullOrEmpty(code))
      {
        throw new NavGlobalDimensionNullCodeFieldException(new ArgumentNullException("code"));
      }

      Number = number;
      Code = code;
      Caption = caption;
      FilterCaption = filterCaption;
      // Name and FilterName are always derived from the number and never come from the caller. For
      // example, number 2 gives "Global Dimension 2 Filter".
      Name = string.Format(CodeFieldFormatString, number);
      FilterName = string.Format(FilterFieldFormatString, number);
    }
    #endregion


    #region Methods

    public override bool Equals(object obj)
    {
      if (obj == null ||
          GetType() != obj.GetType())
      {
        return false;
      }

      NavGlobalDimension other = (NavGlobalDimension) obj;

      // Identity depends only on the dimension number. Code and captions are ignored, which
      // matches GetHashCode.
      return Number == other.Number;
    }

    public override int GetHashCode()
    {
      return Number.GetHashCode();
    }
    #endregion
  }
}
