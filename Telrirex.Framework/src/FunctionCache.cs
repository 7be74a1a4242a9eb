/*
 * Memoizes function results in process-wide dictionaries keyed by a hash of the function name and
 * arguments, with separate maps for design mode and report mode. TryFindResult registers a
 * function under its hash and returns any cached result; CacheResult later stores the computed
 * result. Results cached in report mode are also written to the design-mode result map, so
 * design-mode lookups can reuse them. Picture functions cache their PictureInfo and get it back on
 * lookup. Every lookup or store records the last function and result.
 */
using System;
using TalbeTia;
using Telrirex.Data;
using Telrirex.Data.Nav;
using Telrirex.Data.Shared;
using Telrirex.Functions;
using GartaDex;

namespace Telrirex.Framework
{
    #region Class Begin

    /// <summary>
    /// Provides a simple memory cache for function results so that random query execution time is avoided
    /// from formula to formula.
    /// </summary>
    internal static class FunctionCache
    {
        #region Private Variables

        /// <summary>
        /// Each result map is keyed by the same hash strings as the function map for its mode. All
        /// four maps are created on first use by the properties below.
        /// </summary>
        private static LargeDictionary<string, object> myDesignModeResults;
        private static LargeDictionary<string, object> myReportModeResults;
        private static LargeDictionary<string, JetFunction> myDesignModeFunctions;
        private static LargeDictionary<string, JetFunction> myReportModeFunctions;

        #endregion

        #region Private Properties

        private static LargeDictionary<string, object> DesignModeResults
        {
            get { return myDesignModeResults ?? (myDesignModeResults = new LargeDictionary<string, object>()); }
        }

        private static LargeDictionary<string, object> ReportModeResults
        {
            get { return myReportModeResults ?? (myReportModeResults = new LargeDictionary<string, object>()); }
        }

        private static LargeDictionary<string, JetFunction> DesignModeFunctions
        {
            get { return myDesignModeFunctions ?? (myDesignModeFunctions = new LargeDictionary<string, JetFunction>()); }
        }

        private static LargeDictionary<string, JetFunction> ReportModeFunctions
        {
            get { return myReportModeFunctions ?? (myReportModeFunctions = new LargeDictionary<string, JetFunction>()); }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Also clears LastFunction and LastResult.
        /// </summary>
        public static void Purge()
        {
            DesignModeResults.Clear();
            ReportModeResults.Clear();
            DesignModeFunctions.Clear();
            ReportModeFunctions.Clear();
            ClearLast();
        }

        public static void CacheResult(JetFunction function, object result, bool designMode)
        {
            if (function == null)
            {
                throw new ArgumentNullException(nameof(function));
            }

            // For picture functions, the PictureInfo is cached instead of the supplied result;
            // TryGetCachedResult later restores it and returns an empty string.
            if (function.FunctionType == FunctionTypes.Picture)
            {
                result = function.PictureInfo;
            }

            if (AreResultsCacheable(function))
            {
                // The pattern match calls NFFunction's own ToHashString member, even if that
                // member hides the base method rather than overriding it.
                string functionHash = function is NFFunction nfFunction
                    ? nfFunction.ToHashString()
                    : function.ToHashString();

                // A report-mode call fills ReportModeResults, ReportModeFunctions and
                // DesignModeResults. A design-mode call fills only DesignModeFunctions and
                // DesignModeResults.
                if (!designMode)
                {
                    ReportModeResults[functionHash] = result;
                    ReportModeFunctions[functionHash] = function;
                }
                else
                {
                    DesignModeFunctions[functionHash] = function;
                }

                DesignModeResults[functionHash] = result;

                int cacheCount = designMode ? DesignModeResults.Count : ReportModeResults.Count;

                JetLogger.Instance.Log(() => $"Design mode: '{designMode}' Functions in cache: '{cacheCount}'");

                if (!designMode && JetSettings.Instance.IsCeipEnabled())
                {
                    // Row count for telemetry: null counts as 0, an array as its length, and
                    // anything else as 1. Any array rank or element type is counted this way.
                    int rows = result is null ? 0 : result.GetType().IsArray ? ((Array) result).Length : 1;

                    // The function name must parse as a JetFunctionNames member, and its value
                    // must fit in a byte; otherwise Enum.Parse or Convert.ToByte throws before
                    // SetLast runs.
                    int functionName = (int) Enum.Parse(typeof(JetFunctionNames), function.Name);

                    byte dataSourceType = GetDataSourceType(function.DataSourceName);
                    // Resolving the table id may open the function's data source.
                    string tableId = GetFunctionPrimaryTable(function);

                    ExcelAddInTelemetryManager.Instance.RecordFunction(Convert.ToByte(functionName),
                        function.TelemetryWhat, dataSourceType, tableId, rows);
                }
            }

            // Runs for cacheable and non-cacheable functions alike.
            SetLast(function, result);
        }

        /// <summary>
        /// Looks up a function by name and arguments. A function already registered for this mode
        /// only needs its result looked up. On a miss, a new function is built by the factory and,
        /// if cacheable, registered under the hash so that a later CacheResult fills it in.
        /// </summary>
        public static bool TryFindResult(JetFunctionNames functionName, object[] functionArgs, bool designMode,
            out JetFunction function, out object result)
        {
            JetLogger.Instance.Log(() => $"DesignMode: {designMode}");

            bool found = false;
            function = null;
            result = null;

            string functionHash = JetFunction.ToHashString(functionName.ToString(), functionArgs);

            if (((designMode && DesignModeFunctions.TryGetValue(functionHash, out function)) ||
                 (!designMode && ReportModeFunctions.TryGetValue(functionHash, out function))))
            {
                found = TryGetCachedResult(functionHash, function, designMode, out result);
            }
            else
            {
                function = JetFunctionFactory.CreateFunction(functionName, functionArgs);

                if (AreResultsCacheable(function))
                {
                    // The hash computed from the name and arguments is attached to the new
                    // function.
                    function.SetHashString(functionHash);
                    
                    if (designMode)
                    {
                        DesignModeFunctions[functionHash] = function;
                        // A new design-mode function looks in the report-mode results, so a value
                        // cached by an earlier report-mode run is found without running the query
                        // again.
                        found = TryGetCachedResult(functionHash, function, false, out result);
                    }
                    else
                    {
                        ReportModeFunctions[functionHash] = function;
                    }
                }
            }

            SetLast(function, result);

            JetLogger.Instance.Log(() => $"Found: {found}");

            return found;
        }

        /// <summary>
        /// Registers the function under its hash, which can include a record key, for the given
        /// mode, then looks up its result. Non-cacheable functions return false. A null function
        /// returns before SetLast, so the previous last function and result are kept.
        /// </summary>
        public static bool TryFindResult(JetFunction function, bool designMode, out object result, RecordKey key = null)
        {
            JetLogger.Instance.Log(() => $"DesignMode: {designMode}");

            bool found = false;
            result = null;

            if (function is null)
            {
                return false;
            }

            if (AreResultsCacheable(function))
            {
                string functionHash = function.ToHashString(key);

                if (designMode)
                {
                    DesignModeFunctions[functionHash] = function;
                }
                else
                {
                    ReportModeFunctions[functionHash] = function;
                }

                found = TryGetCachedResult(functionHash, function, designMode, out result);
            }

            SetLast(function, result);

            JetLogger.Instance.Log(() => $"Found: {found}");

            return found;
        }

        public static JetFunction LastFunction { get; private set; }

        public static object LastResult { get; private set; }

        public static void ClearLast()
        {
            
            SetLast(null, null);
        }

        #endregion

        #region Private Methods

        private static bool TryGetCachedResult(string functionHash, JetFunction function, bool designMode, out object result)
        {
            bool found = designMode
                ? DesignModeResults.TryGetValue(functionHash, out result)
                : ReportModeResults.TryGetValue(functionHash, out result);

            if (function.FunctionType == FunctionTypes.Picture && found)
            {
                // A cached picture entry holds a PictureInfo. It is copied back onto the function,
                // and the caller receives an empty string in place of the picture.
                function.PictureInfo = (PictureInfo) result;
                result = string.Empty;
            }

            return found;
        }

        private static void SetLast(JetFunction function, object result)
        {
            LastFunction = function;
            LastResult = result;
        }

        private static byte GetDataSourceType(string dataSourceName)
        {
            // Returns the configured source's type as a byte, or NoDataSource when the lookup
            // yields null.
            DataSourceInfo dataSourceInfo = JetDataSourceSettings.DataSources[dataSourceName];

            if (dataSourceInfo != null)
            {
                return Convert.ToByte(dataSourceInfo.Type);
            }

            return Convert.ToByte(DataSourceType.NoDataSource);
        }

        /// <summary>
        /// Nothing is cacheable while the setting is off. Data queries are cacheable unless they
        /// are MatchingRecordKey queries with no key. Utilities are cacheable except RecordKey and
        /// GetData. Command and cheat-sheet functions never are, and every other type is.
        /// </summary>
        private static bool AreResultsCacheable(JetFunction function)
        {
            if (!JetSettings.Instance.CacheFunctionResults)
            {
                return false;
            }

            switch (function.FunctionType)
            {
                case FunctionTypes.DataQuery:
                    return function.QueryInfo.QueryType != QueryTypes.MatchingRecordKey || function.QueryInfo.Key != null;
                case FunctionTypes.Utility:
                    return function.UtilityInfo.UtilityType != UtilityTypes.RecordKey && function.UtilityInfo.UtilityType != UtilityTypes.GetData;
                case FunctionTypes.BelroTiaCommand:
                case FunctionTypes.CheatSheet:
                    return false;
                default:
                    return true;
            }
        }

        private static string GetFunctionPrimaryTable(JetFunction function)
        {
            // Returns an empty string when the function names no table or when no data sources are
            // configured.
            if (string.IsNullOrEmpty(function.QueryInfo.Table) || JetDataSourceSettings.DataSources.Count == 0)
            {
                return string.Empty;
            }

            // Opening goes through DataSourceManager, which maps an empty or default name to the
            // default source and may prompt the user or throw if the open fails.
            IJetDataSource dataSource = DataSourceManager.Instance.OpenDataSource(function.DataSourceName);

            // NAV and Business Central sources return the table number as text, and GP sources
            // return the table name. Any other source type, or a table that is not found, gives an
            // empty string.
            if (dataSource.Info.IsNavDataSource || dataSource.Info.IsBusinessCentralDataSource)
            {
                if (((INavDataSource) dataSource).NavSchema.Tables.TryGetSchemaObject(function.QueryInfo.Table, out NavTableInfo tableInfo))
                {
                    return tableInfo.Number.ToString();
                }
            }
            else if (dataSource.Info.IsGpDataSource)
            {
                if (dataSource.Schema.Tables.TryGetSchemaObject(function.QueryInfo.Table, out TableInfo tableInfo))
                {
                    return tableInfo.Name;
                }
            }

            return string.Empty;
        }

        #endregion
    }

    #endregion
}
