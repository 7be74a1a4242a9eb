using System;
using GartaDex;
using GartaDex.Attributes;
using GartaDex.Resources;

namespace Telrirex.Data.Shared
{
    /// <summary>
    /// This is a DataSourceInfo class that returns defaults for all settings.
    /// </summary>
    internal class NoDataSourceInfo : DataSourceInfo
    {
        /// <summary>
        /// The display name comes from the resource table once, when the type is first used, and is
        /// shared by every instance.
        /// </summary>
        private static string DataSourceName = StringResources.DataSourceType_NoDataSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="NoDataSourceInfo"/> class.
        /// </summary>
        public NoDataSourceInfo()
            : base(DataSourceName, DataSourceType.NoDataSource, false)
        {
        }

        /// <summary>
        /// Gets the drilldown views path.
        /// </summary>
        /// <value>The drilldown views path.</value>
        public override string DrilldownViewsPath
        {
            // An empty path means there is nowhere to look up drilldown views for this source.
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the favorite table path.
        /// </summary>
        /// <value>The favorite tables path.</value>
        public override string FavoriteTablesPath
        {
            // An empty path means there is nowhere to look up favorite tables for this source.
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets a value indicating whether is company case sensitive.
        /// </summary>
        /// <value>
        /// <c>true</c> if is company case sensitive; otherwise, <c>false</c>.
        /// </value>
        public override bool IsCompanyCaseSensitive
        {
            get
            {
                // With no companies at all, case handling of company names never matters.
                return false;
            }
        }

        /// <summary>
        /// Gets the max filter length.
        /// </summary>
        /// <value>The max filter length.</value>
        public override int MaxFilterLength
        {
            // Zero means no filter text fits, so callers that check the length before building a
            // filter will not build one.
            get { return 0; }
        }

        /// <summary>
        /// Gets a value indicating whether datasource supports sub queries.
        /// </summary>
        /// <value>
        /// <c>true</c> if datasource supports sub queries; otherwise, <c>false</c>.
        /// </value>
        public override bool SupportsSubQueries
        {
            // Every capability flag on this type is false, so callers that test a flag first take
            // their fallback path.
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether datasource supports binary queries.
        /// </summary>
        /// <value>
        /// <c>true</c> if datasource supports binary queries; otherwise, <c>false</c>.
        /// </value>
        public override bool SupportsBinaryQueries
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether datasource supports count queries.
        /// </summary>
        /// <value>
        /// <c>true</c> if datasource supports count queries; otherwise, <c>false</c>.
        /// </value>
        public override bool SupportsCountQueries
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether datasource supports caption queries.
        /// </summary>
        /// <value>
        /// <c>true</c> if datasource supports caption queries; otherwise, <c>false</c>.
        /// </value>
        public override bool SupportsCaptionQueries
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether [blank filter matches null].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [blank filter matches null]; otherwise, <c>false</c>.
        /// </value>
        [DefaultScope(SettingScope.User, SettingScope.Shared)]
        public override Services.Shared.Models.SettingValue<bool> BlankFilterMatchesNull
        {
            // The getter ignores anything stored by the setter, so this setting always reads false
            // for this source.
            get { return false; }
            // The value is still handed to the base class so that storing a setting works the same
            // as on other sources, even though it is never read back here.
            set { base.BlankFilterMatchesNull = value; }
        }

        /// <summary>
        /// Gets the default company.
        /// </summary>
        /// <value>The default company.</value>
        [DefaultScope(SettingScope.User)]
        public override Services.Shared.Models.SettingValue<string> DefaultCompany
        {
            // The getter always returns an empty company, whatever the setter stored.
            get { return string.Empty; }
            set { base.DefaultCompany = value; }
        }

        /// <summary>
        /// Gets a value indicating whether to display empty tables.
        /// </summary>
        /// <value>
        /// <c>true</c> if display empty tables; otherwise, <c>false</c>.
        /// </value>
        [DefaultScope(SettingScope.User)]
        public override Services.Shared.Models.SettingValue<bool> DisplayEmptyTables
        {
            // The getter always reads false, whatever the setter stored.
            get { return false; }
            set { base.DisplayEmptyTables = value; }
        }

        /// <summary>
        /// Gets a value indicating whether to display favorites.
        /// </summary>
        /// <value>
        /// <c>true</c> if display favorites; otherwise, <c>false</c>.
        /// </value>
        [DefaultScope(SettingScope.User)]
        public override Services.Shared.Models.SettingValue<bool> DisplayFavorites
        {
            // The getter always reads false, whatever the setter stored.
            get { return false; }
            set { base.DisplayFavorites = value; }
        }

        /// <summary>
        /// Gets a value indicating whether to display record count.
        /// </summary>
        /// <value>
        /// <c>true</c> if display record count; otherwise, <c>false</c>.
        /// </value>
        [DefaultScope(SettingScope.User)]
        public override Services.Shared.Models.SettingValue<bool> DisplayRecordCount
        {
            // The getter always reads false, whatever the setter stored.
            get { return false; }
            set { base.DisplayRecordCount = value; }
        }

        /// <summary>
        /// Gets a value indicating whether datasource supports compaines.
        /// </summary>
        /// <value>
        /// <c>true</c> if datasource supports companies; otherwise, <c>false</c>.
        /// </value>
        public override bool SupportsCompanies
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether datasource supports cube values.
        /// </summary>
        /// <value>
        /// <c>true</c> if datasource supports cube values; otherwise, <c>false</c>.
        /// </value>
        public override bool SupportsCubeValues
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether datasource supports flowfields.
        /// </summary>
        /// <value>
        /// <c>true</c> if datasource supports flowfields; otherwise, <c>false</c>.
        /// </value>
        public override bool SupportsFlowFields
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether datasource supports general ledgers.
        /// </summary>
        /// <value>
        /// <c>true</c> if datasource supports general ledgers; otherwise, <c>false</c>.
        /// </value>
        public override bool SupportsGL
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether datasource supports key specification.
        /// </summary>
        /// <value>
        /// <c>true</c> if datasource supports key specification; otherwise, <c>false</c>.
        /// </value>
        public override bool SupportsKeySpecification
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance supports links.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance supports links; otherwise, <c>false</c>.
        /// </value>
        public override bool SupportsLinks
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether datasource supports limit percentage.
        /// </summary>
        /// <value>
        /// <c>true</c> if datasource supports limit percentage; otherwise, <c>false</c>.
        /// </value>
        public override bool SupportsLimitPercentage
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the table list filter.
        /// </summary>
        /// <value>The table list filter.</value>
        [DefaultScope(SettingScope.User)]
        public override Services.Shared.Models.SettingValue<TableListFilter> TableListFilter
        {
            // The getter always returns the Tables filter, whatever the setter stored.
            get { return Data.Shared.TableListFilter.Tables; }
            set { base.TableListFilter = value; }
        }

        /// <summary>
        /// Gets a value indicating whether datasource supports formulafields.
        /// </summary>
        /// <value>
        /// <c>true</c> if datasource supports formulafields; otherwise, <c>false</c>.
        /// </value>
        public override bool SupportsFormulaFields
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether friendly names are supported.
        /// </summary>
        /// <value>
        ///   <c>true</c> if friendly names are supported; otherwise, <c>false</c>.
        /// </value>
        public override bool SupportsFriendlyNames
        {
            get { return false; }
        }

        /// <summary>
        /// Not supported for a NoDataSourceInfo.
        /// </summary>
        /// <exception cref="InvalidOperationException">Always thrown.</exception>
        public override DataSourceInfo Clone()
        {
            // This instance cannot be copied, so any code that clones data source settings must
            // not reach here with a NoDataSourceInfo.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Not supported for a NoDataSourceInfo.
        /// </summary>
        /// <param name="name"></param>
        /// <exception cref="InvalidOperationException">Always thrown.</exception>
        public override DataSourceInfo Clone(string name)
        {
            // The name is ignored and the call throws the same exception as Clone().
            return Clone();
        }
    }
}
