using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace Telrirex.Data.Nav
{
    /// <summary>
    /// Helper class for building the drilldown URL.
    /// </summary>
    internal static class NavWebServiceDrilldownUrlBuilder
    {
        // Constant only used within class
        private const string NavSchema = "dynamicsnav";

        // Constants needed to assemble the URL
        private const string RunPage = "runpage";
        /// <summary>
        /// Appended right after the page number; BuildQuery places any filter clause between this
        /// and Mode, so the order is page, filters, mode.
        /// </summary>
        private const string PageEquals = "page=";
        private const string Mode = "mode=View";

        // Method to build the URL used when we are connecting using RTC
        public static string BuildRTCDrilldownUrl(
            String server, int port,
            string instance, string company,
            int page,
            NavTableInfo table,
            IEnumerable<NavFilterInfo<string>> filters,
            string tenantId)
        {
            // All five reference arguments are checked before any encoding starts, so a null fails
            // here with its own name rather than inside UrlEncode or BuildQuery.
            if (server == null)
            {
                throw new ArgumentNullException(nameof(server));
            }
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }
            if (company == null)
            {
                throw new ArgumentNullException(nameof(company));
            }
            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }
            if (filters == null)
            {
                throw new ArgumentNullException(nameof(filters));
            }
            // Port 0 is accepted, and UriBuilder receives it unchanged.
            if (port < 0 || port > 65535)
            {
                throw new InvalidOperationException(
                    "Invalid port number (must be between 0 and 65535).");
            }
            if (page <= 0)
            {
                throw new InvalidOperationException(
                    "Invalid page number (must be greater than 0).");
            }

            // Need to encode spaces and ampersands but must not escape the slashes
            // Need to encode backslashes used in a URL path segment as UriBuilder's Uri will not encode it
            server = UrlEncode(server);
            // Instance and company are encoded one at a time before they are joined, so a slash
            // inside a name becomes %2F and does not add a path segment.
            instance = UrlEncode(instance);
            company = UrlEncode(company);

            // Format of this URL is described in MSDN under "Calling Pages in the Windows Client"
            // http://go.microsoft.com/fwlink/?linkid=188346

            string path = BuildRTCPath(instance, company);

            // The path is already encoded, which is why UriBuilder receives it as built and is not
            // given the raw names.
            var builder = new UriBuilder(NavSchema, server, port, path)
            {
                Query = BuildQuery(page, table, filters, false, tenantId)
            };

            return builder.ToString();
        }

        // Method to build the URL used when we are connecting using WSO
        public static string BuildWebDrilldownUrl(
            String server, int port,
            string instance,
            bool useSsl,
            string company,
            int page,
            NavTableInfo table,
            IEnumerable<NavFilterInfo<string>> filters,
            string tenantId)
        {
            if (server == null)
            {
                throw new ArgumentNullException(nameof(server));
            }
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }
            if (company == null)
            {
                throw new ArgumentNullException(nameof(company));
            }
            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }
            if (filters == null)
            {
                throw new ArgumentNullException(nameof(filters));
            }
            if (port < 0 || port > 65535)
            {
                throw new InvalidOperationException(
                    "Invalid port number (must be between 0 and 65535).");
            }
            if (page <= 0)
            {
                throw new InvalidOperationException(
                    "Invalid page number (must be greater than 0).");
            }

            // Need to encode spaces and ampersands but must not escape the slashes
            // Need to encode backslashes used in a URL path segment as UriBuilder's Uri will not encode it
            server = UrlEncode(server);
            // Instance is not encoded here because BuildPath keeps its slashes as path separators;
            // only company is encoded, and it travels in the query, not the path.
            company = UrlEncode(company);

            // Format of this URL is described in MSDN under "Calling Pages in the Windows Client"
            // http://go.microsoft.com/fwlink/?linkid=188346

            // Scheme for web clients is standard http/s
            // WSO Uri uses instance names without leading slash and with trailing slash.
            var builder = new UriBuilder()
            {
                Scheme = useSsl ? "https" : "http",
                Host = server,
                Port = port,
                Path = BuildPath(instance),
                Query = BuildQuery(page, table, filters, true, tenantId, company)
            };

            return builder.ToString();
        }

        // Encodes any characters individually - this needs to be applied to the individual (key, value)
        // pairs not just to the final url before creating it.
        private static string UrlEncode(string text)
        {
            // Need to do ampersand separately from the others as contains a percent sign
            // Required due to CreateQueryString UrlEncodes it
            text = text.Replace("&", UriAmpersand);

            // Need to do backslashes, slashes, spaces and question-marks separately as the system treats them specially
            text = text.Replace("\\", "%5C");
            // Replacing before UrlPathEncode means these characters reach it as %XX sequences it
            // leaves alone; for example "A/B C" becomes "A%2FB%20C".
            text = text.Replace("/", "%2F");
            text = text.Replace(" ", "%20");
            text = text.Replace("?", "%3F");

            // Encode any other characters
            text = HttpUtility.UrlPathEncode(text);

            return text;
        }

        // Allows us to get the instance/company/RunPage into a path
        private static string BuildRTCPath(string instance, string company)
        {
            // Produces "instance/company/runpage" with both names already encoded, for example
            // "Inst/My%20Co/runpage".
            StringBuilder path = new StringBuilder(instance);
            path.Append("/");
            path.Append(company);
            path.Append("/");
            path.Append(RunPage);

            return path.ToString();
        }

        private static string BuildQuery(int page, NavTableInfo table,
            IEnumerable<NavFilterInfo<string>> filters, bool isWebQuery, string tenantId, string company = null)
        {
            StringBuilder query = new StringBuilder();

            // Only the web client takes the company as a query value; the desktop URL carries it
            // in the path.
            if (isWebQuery)
            {
                query.Append(CompanyEquals);
                query.Append(company);
                query.Append("&");
            }

            // A null or empty tenant adds nothing, so the query then starts with the page.
            if (!string.IsNullOrEmpty(tenantId))
            {
                query.Append(TenantEquals);
                query.Append(UrlEncode(tenantId));
                query.Append("&");
            }

            query.Append(PageEquals);
            query.Append(page);

            // Filters need to be between page and mode
            if (filters.Any())
            {
                // The filter text can be empty even when filters exist, because filters with empty
                // values are skipped, so the separator is added only when something comes back.
                string filterText = BuildQueryFilters(table, filters, isWebQuery);
                if (filterText.Length > 0)
                {
                    query.Append("&");
                    query.Append(filterText);
                }
            }

            // Page mode must always be included
            query.Append("&");
            query.Append(Mode);

            return query.ToString();
        }

        private static string BuildQueryFilters(
            NavTableInfo table,
            IEnumerable<NavFilterInfo<string>> filters, bool isWebQuery)
        {
            // Construct the filters clause of the query
            StringBuilder builder = new StringBuilder();

            foreach (NavFilterInfo<string> filter in filters)
            {
                // For web service queries strip option prefix from the value
                // It will be there for filters based on filter lookups
                // from Telrirex.Server but it isn't supported through the service.
                if (isWebQuery)
                {
                    // This writes the trimmed value back into the caller's filter object, so a
                    // second call on the same filters finds no "@@" prefix left.
                    if (filter.Field.Type == NavFieldType.Option &&
                        filter.Value != null && filter.Value.StartsWith("@@"))
                    {
                        filter.Value = filter.Value.Substring(2);
                    }
                }

                // Filters with null or empty values are dropped instead of producing an empty IS
                // clause.
                if (!string.IsNullOrEmpty(filter.Value))
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(" AND ");
                    }

                    builder.Append("'");
                    builder.Append(table.Name);
                    builder.Append("'.'");
                    builder.Append(filter.Field.Name);
                    builder.Append("' IS '");
                    // Single quotes are doubled so the value cannot close the quoted literal; for
                    // example O'Neil becomes 'O''Neil'.
                    builder.Append(filter.Value.Replace("'", "''"));
                    builder.Append("'");
                }
            }

            // Need to add with initial ampersand if filters were added
            // No harm escaping the ampersand and equals sign
            if (builder.Length > 0)
            {
                string filterPrefix = isWebQuery ? WebFilterEquals : RTCFilterEquals;
                // The prefix goes in only after at least one clause exists, so an all-empty filter
                // set returns an empty string that BuildQuery skips.
                builder.Insert(0, filterPrefix);
            }

            // Need to encode spaces and ampersands
            return UrlEncode(builder.ToString());
        }

        private static string BuildPath(string instance)
        {
            var path = new StringBuilder(instance);

            // Remove leading slash if existing
            if (path.Length > 0 && path[0] == '/')
            {
                // Only one leading slash is removed; "//x" becomes "/x/".
                path.Remove(0, 1);
            }

            // Add trailing slash if not existing
            if (path.Length > 0 && path[path.Length - 1] != '/')
            {
                // An empty instance stays empty and gets no slash.
                path.Append('/');
            }

            return path.ToString();
        }

        private const string CompanyEquals = "company=";
        private const string UriAmpersand = "%26";
        private const string RTCFilterEquals = "$filter=";
        private const string WebFilterEquals = "filter=";
        private const string TenantEquals = "tenant=";
    }
}
