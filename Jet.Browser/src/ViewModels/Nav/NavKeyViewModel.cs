using System;
using System.Collections.Generic;
using System.Linq;
using Telrirex.Data.Nav;
using GartaDex;

namespace Telrirex.Browser.ViewModels.Nav
{
  /// <summary>
  /// Represents the visual model for a nav key.
  /// </summary>
  class NavKeyViewModel : ViewModelBase
  {
    #region Construction

    /// <summary>
    /// Initializes a new instance of the NavKeyViewModel class.
    /// </summary>
    /// <param name="key">A nav key.</param>
    public NavKeyViewModel(NavKey key)
    {
      // The properties dereference Key without checks, so a null key is rejected here.
      if (key == null)
      {
        throw new ArgumentNullException("key");
      }

      this.Key = key;
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets the comma-delimited string of key fields.
    /// </summary>
    public string KeyFields => Key.Fields.Join(",");

    /// <summary>
    /// Gets the captions of the sum index fields.
    /// </summary>
    public IEnumerable<string> SumIndexFields => Key.SumIndexFields.Select(
      @field => @field.Caption
      );

    #endregion

    #region Private Properties

    /// <summary>
    /// Gets the nav key associated with this view model.
    /// </summary>
    NavKey Key { get; set; }

    #endregion
  }
}
