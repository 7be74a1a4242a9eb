using System;
using Telrirex.Data.Shared;
using Telrirex.Drilldown;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Browser.ViewModels
{
  /// <summary>
  /// Represents the visual model for the entity that contains navigation and other value information.
  /// </summary>
  internal class ValueViewModel : ViewModelBase
  {
    #region Private Data Members

    DrilldownCommand myDrilldownCommand;
    DataSourceInfo myDataSource;

    #endregion

    #region Public Interface

    /// <summary>
    /// Gets the underlying value associated with this view model.
    /// </summary>
    public object Value { get; private set; }

    /// <summary>
    /// Gets the drilldown command associated with this view model.
    /// </summary>
    public DrilldownCommand DrilldownCommand
    {
      get
      {
        if (myDrilldownCommand == null)
        {
          // Created lazily once and reused; can-execute reflects AllowDrilldown and a non-null
          // Value, both fixed at construction.
          myDrilldownCommand = new DrilldownCommand(Drilldown, arg => AllowDrilldown && Value != null);
        }
        return myDrilldownCommand;
      }
    }

    /// <summary>
    /// Replaces the Windows Forms mnemonic marker '&amp;' with WPF's '_' so the access key shows
    /// correctly in a WPF menu.
    /// </summary>
    public string DrilldownCaption => StringResources.DrilldownMenuCaption.Replace('&', '_');

    public string DrilldownHotKey => StringResources.BrowserDrillDownHotKeyCaption;

    public string DrilldownInputGestureText => StringResources.DrilldownInputGestureCaption;

    #endregion

    #region Construction

    /// <summary>
    /// Initializes a new instance of the ValueViewModel class.
    /// </summary>
    /// <param name="value">A value associated with this view model.</param>
    /// <param name="dataSourceName">Name of the data source.</param>
    /// <param name="companyName">Name of the company.</param>
    /// <param name="tableName">Name of the table.</param>
    /// <param name="fieldName">Name of the field.</param>
    /// <param name="allowDrilldown">Indicates whether drilldown from the view model is allowed.</param>
    public ValueViewModel(object value, string dataSourceName, string companyName, string tableName, string fieldName, bool allowDrilldown = true)
    {
      // Empty strings are rejected as well as null, both reported as ArgumentNullException. The
      // company name is not checked because it is used only for sources that support companies.
      if (String.IsNullOrEmpty(dataSourceName))
      {
        throw new ArgumentNullException("dataSourceName");
      }
      if (String.IsNullOrEmpty(tableName))
      {
        throw new ArgumentNullException("tableName");
      }
      if (String.IsNullOrEmpty(fieldName))
      {
        throw new ArgumentNullException("fieldName");
      }

      this.Value = value;
      this.DataSourceName = dataSourceName;
      this.CompanyName = companyName;
      this.TableName = tableName;
      this.FieldName = fieldName;
      this.AllowDrilldown = allowDrilldown;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Filters the table on this field by the value's string form; the command's can-execute keeps
    /// a null Value, which the constructor accepts, from reaching here.
    /// </summary>
    private void Drilldown()
    {
      var query = new QueryInfo(QueryTypes.Records, this.TableName);
      query.StringFilters.Add(this.FieldName, this.Value.ToString());

      //Run drilldown
      if (this.DataSource.SupportsCompanies)
      {
        DrilldownManager.Instance.Drilldown(query, this.DataSourceName, CompanyName);
      }
      else
      {
        DrilldownManager.Instance.Drilldown(query, this.DataSourceName, null);
      }
    }

    #endregion

    #region Private Properties

    string DataSourceName { get; set; }

    string CompanyName { get; set; }

    string TableName { get; set; }

    string FieldName { get; set; }

    /// <summary>
    /// Gets the data source associated with the current instance.
    /// </summary>
    DataSourceInfo DataSource
    {
      get
      {
        // Looked up by name on first use and cached for the lifetime of this instance, so later
        // changes to the settings are not seen.
        if (myDataSource == null)
        {
          myDataSource = JetDataSourceSettings.DataSources[DataSourceName];
        }
        return myDataSource;
      }
    }

    bool AllowDrilldown { get; set; }

    #endregion
  }
}
