using System;

using Telrirex.Data.Shared.Nav;
using GartaDex;

namespace Telrirex.Data.Nav
{
  /// <summary>
  /// Filter parser for web service
  /// </summary>
  /// <remarks>
  /// This class overrides certain behaviors for Web Service data access.
  /// </remarks>
  internal class NavWebServiceFilterParser : NavFilterParser
  {
    /// <summary>
    /// Web service data source type.
    /// </summary>
    private DataSourceType DataSourceType { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="NavWebServiceFilterParser" /> class.
    /// </summary>
    /// <param name="type">The source datasource type.</param>
    public NavWebServiceFilterParser(DataSourceType type) : base(null, null, null)
    {
      // The base parser is built with three nulls, so this type relies only on the data source
      // type to decide how dates are transformed.
      DataSourceType = type;
    }

    /// <summary>
    /// Transforms the DateTime back into UTC time for Telrirex SOAP data sources, as needed.
    /// </summary>
    /// <param name="dateTime">The original date value.</param>
    /// <param name="isUtcDateTime">if set to <c>true</c> [is UTC date time].</param>
    /// <param name="navFieldType">Type of the nav field.</param>
    /// <returns></returns>
    protected override DateTime TransformDateTime(DateTime dateTime, bool isUtcDateTime, NavFieldType navFieldType)
    {
      // Only the two SOAP source types convert local input to UTC here; every other source, and
      // any value already flagged as UTC, falls through to the base rules unchanged.
      if (!isUtcDateTime && (DataSourceType == DataSourceType.NavRtcSoapRoleTailored || DataSourceType == DataSourceType.NavRtcSoapWebClient))

        // When using Telrirex Soap Dtae Time we want to make sure the odata filter is in utc date time. If the Data Source is configured to user local time it will have the filtering set for loca time and it will be transformed to utc.
        return dateTime.ToUniversalTime();
      else
        // If data source type is not Telrirex Soap then it is Telrirex odata.

        // If the field is NOT DateTime field, use utcDateTime flag as the default.
        // If it is DateTime Field and not set to UTC then use utcDateTime flag as the default.
        return base.TransformDateTime(dateTime, isUtcDateTime, navFieldType);
    }
  }
}
