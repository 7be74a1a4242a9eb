/*
 * Builds drilldown URLs from the scheme, host and path held in the private constants, followed by
 * a query string of name=value pairs. Both public overloads share BuildQueryString. The table
 * overload first looks up the table's drilldown form and yields an empty string when the table has
 * none.
 */
using System;
using System.Text;
using Telrirex.Data.Shared.Nav;
using GartaDex;

namespace Telrirex.Data.Nav
{
	internal class NavCFrontDrilldownUrlBuilder
	{
		#region Constructors

		public NavCFrontDrilldownUrlBuilder()
		{

		}

		#endregion

		#region Methods

		public static string BuildDrilldownUrl(NavCFrontDataSourceInfo info, int form)
		{
			UriBuilder uriBuilder = new UriBuilder(NavSchema, NavHostName)
			{
				Path = NavPath,
				Query = BuildQueryString(info, form, null, null, null)
			};
			// Returns the escaped absolute URI, whereas the table overload below returns
			// Uri.OriginalString.
			return uriBuilder.Uri.GetComponents(UriComponents.AbsoluteUri, UriFormat.UriEscaped);
		}

		public static string BuildDrilldownUrl(NavCFrontDataSourceInfo info, NavTableInfo table, string companyName, string view, string position)
		{
			string drilldownUrl = string.Empty;

			// A null form means the table has no drilldown form, which leaves drilldownUrl empty.
			var tableDrilldownForm = info.GetDrilldownForm(table.Number);
			if (tableDrilldownForm != null)
			{
				UriBuilder uriBuilder = new UriBuilder(NavSchema, NavHostName)
				{
					Path = NavPath,
					Query = BuildQueryString(info, tableDrilldownForm.Value, companyName, view, position)
				};
				drilldownUrl = uriBuilder.Uri.OriginalString;
			}
			return drilldownUrl;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Joins pairs with "&amp;" and escapes only the value, replacing ampersand, backslash,
		/// space and double quote with the URI constants; the name is appended as given.
		/// </summary>
		private static void AppendProperty(StringBuilder query, string propertyName, string propertyValue)
		{
			if (query.Length > 0)
			{
				query.Append("&");
			}
			query.Append(propertyName);
			query.Append("=");
			propertyValue = propertyValue.Replace("&", UriAmpersand);
			propertyValue = propertyValue.Replace("\\", UriBackSlash);
			propertyValue = propertyValue.Replace(" ", UriSpace);
			propertyValue = propertyValue.Replace("\"", UriQuote);
			query.Append(propertyValue);
		}

		/// <summary>
		/// Emits properties in a fixed order. For a Sql source with server "SRV", database "DB",
		/// company "My Co" and form 21, with no view or position, the result is
		/// servername=SRV&amp;database=DB&amp;company=My%20Co&amp;target=Form21&amp;servertype=MSSQL.
		/// Native sources omit the database, and Local sources omit the server name.
		/// </summary>
		private static string BuildQueryString(NavCFrontDataSourceInfo info, int form, string companyName, string view, string position)
		{
			StringBuilder query = new StringBuilder();

			NavServerType serverType = info.ServerType;
			if (serverType == NavServerType.Sql || serverType == NavServerType.Native)
			{
				// sql and native server connections need the server name
				AppendProperty(query, ServerNameProperty, info.Server);
			}

			if (serverType == NavServerType.Sql || serverType == NavServerType.Local)
			{
				// local and sql connections need the database name
				AppendProperty(query, DatabaseProperty, info.DatabaseName);
			}

			// An empty or null company falls back to the source's default company.
			companyName = (string.IsNullOrEmpty(companyName) ? info.DefaultCompany.Value : companyName);

			AppendProperty(query, CompanyProperty, companyName);

			string target = Form + form.ToString();
			AppendProperty(query, TargetProperty, target);

			if (!string.IsNullOrEmpty(view))
			{
				AppendProperty(query, ViewProperty, view);
			}

			if (!string.IsNullOrEmpty(position))
			{
				AppendProperty(query, PositionProperty, position);
			}

			// Every server type other than Sql, Local included, is reported as NativeServerType.
			var serverTypeString = (info.ServerType == NavServerType.Sql ? SqlServerType : NativeServerType);

			AppendProperty(query, ServerTypeProperty, serverTypeString);

			return query.ToString();
		}

		#endregion

		#region Constant
		public const string UriBackSlash = "%5C";
		public const string UriSlash = "%2F";
		public const string UriSpace = "%20";
		public const string UriQuestionMark = "%3F";

		private const string NavSchema = "navision";
		private const string NavHostName = "client";
		private const string NavPath = "run";

		private const string DatabaseProperty = "database";
		private const string ServerNameProperty = "servername";
		private const string ServerTypeProperty = "servertype";
		private const string CompanyProperty = "company";
		private const string TargetProperty = "target";
		private const string ViewProperty = "view";
		private const string PositionProperty = "position";

		private const string SqlServerType = "MSSQL";
		private const string NativeServerType = "NAVISION";

		private const string Form = "Form";

		private const string UriQuote = "%22";
		private const string UriAmpersand = "%26%26";
		
		#endregion
	}
}
