using System;
using System.Text;
using GartaDex;

namespace Telrirex.DynamicWebServices
{
	internal static class NavWebServiceUrlBuilder
	{
		private const int MinimumPortNumber = 1;
		private const int MaximumPortNumber = 65535;

		/// <summary>
		/// Path is instance/WS/[company/]Services, so instance "BC" and company "Main" give
		/// BC/WS/Main/Services.
		/// </summary>
		public static string BuildServicesUrl(string server, int port, string instance, string company, bool useSsl, string tenantId)
		{
			ValidatePortNumber(port);
			var builder = GetBuilder(server, port, useSsl);
			var path = new StringBuilder(instance);
			path.Append("/WS/");
			if (!string.IsNullOrEmpty(company))
			{
				path.Append(company);
				path.Append("/");
			}
			path.Append("Services");

			builder.Path = path.ToString();

			if (!string.IsNullOrEmpty(tenantId))
			{
				// No leading '?' here, because UriBuilder.Query adds it.
				builder.Query = String.Format("tenant={0}", tenantId);
			}

			try
			{
				// Building the Uri can throw UriFormatException; it is rethrown with the builder
				// text to show which URL failed.
				return builder.Uri.AbsoluteUri;
			}
			catch (UriFormatException e)
			{
				throw new NavWebServiceUrlException(builder.ToString(), e);
			}
		}

		/// <summary>
		/// Build a URL for accessing a codeunit's methods.
		/// </summary>
		/// <param name="server">Server name or URI</param>
		/// <param name="port">Port number (1-65535)</param>
		/// <param name="instance">Service instance name</param>
		/// <param name="company">Company name</param>
		/// <param name="codeunitName">Codeunit name</param>
		/// <param name="useSsl">Use SSL/TLS encrypted connection</param>
		/// <param name="tenantId">Online tenant id (can be empty for on-prem)</param>
		public static string BuildCodeunitUrl(string server, int port, string instance, string company, string codeunitName, bool useSsl, string tenantId)
		{
			ValidatePortNumber(port);
			var builder = GetBuilder(server, port, useSsl);
			var path = new StringBuilder(instance);
			// Slashes are placed so that with no company the path is instance/WS/Codeunit/name,
			// not instance/WS//Codeunit.
			path.Append("/WS");
			if (!string.IsNullOrEmpty(company))
			{
				path.Append("/");
				path.Append(company);
			}
			path.Append("/Codeunit/");
			path.Append(codeunitName);

			builder.Path = path.ToString();

			if (!string.IsNullOrEmpty(tenantId))
			{
				builder.Query = String.Format("tenant={0}", tenantId);
			}

			try
			{
				return builder.Uri.AbsoluteUri;
			}
			catch (UriFormatException e)
			{
				throw new NavWebServiceUrlException(builder.ToString(), e);
			}
		}

		/// <summary>
		/// Unlike the SOAP builders, this takes no company and adds no tenant query.
		/// </summary>
		public static string BuildCodeunitUrlOData(string server, int port, string instance, string codeunitName, bool useSsl)
		{
			ValidatePortNumber(port);
			var builder = GetBuilder(server, port, useSsl);
			var path = new StringBuilder(instance);

			path.Append("/ODataV4/");
			// Only null skips the suffix; an empty name still appends "_", and "X" gives
			// instance/ODataV4/X_.
			if (codeunitName != null)
			{
				path.Append(codeunitName+"_");
			}

			builder.Path = path.ToString();

			try
			{
				return builder.Uri.AbsoluteUri;
			}
			catch (UriFormatException e)
			{
				throw new NavWebServiceUrlException(builder.ToString(), e);
			}
		}

		/// <summary>
		/// Build a URL for accessing a SystemService's methods.
		/// </summary>
		/// <param name="server">Server name or URI</param>
		/// <param name="port">Port number (1-65535)</param>
		/// <param name="instance">Service instance name</param>
		/// <param name="useSsl">Use SSL/TLS encrypted connection</param>
		/// <param name="tenantId">Online tenant id (can be empty for on-prem)</param>
		public static string BuildSystemServiceUrl(string server, int port, string instance, bool useSsl, string tenantId)
		{
			ValidatePortNumber(port);
			var builder = GetBuilder(server, port, useSsl);
			var path = new StringBuilder(instance);
			path.Append("/WS/SystemService");

			builder.Path = path.ToString();

			if (!string.IsNullOrEmpty(tenantId))
			{
				builder.Query = String.Format("tenant={0}", tenantId);
			}

			try
			{
				return builder.Uri.AbsoluteUri;
			}
			catch (UriFormatException e)
			{
				throw new NavWebServiceUrlException(builder.ToString(), e);
			}
		}

		/// <summary>
		/// Return the Service URL prefix by removing "/WS/" and trailing data
		/// </summary>
		public static string GetServiceUrlPrefix(string serviceUrl)
		{
			var index = serviceUrl.IndexOf(@"/WS/", StringComparison.InvariantCultureIgnoreCase);
			if (index > 0)
			{
				return serviceUrl.Substring(0, index);
			}
			else
			{
				return serviceUrl;
			}
		}

		private static void ValidatePortNumber(int port)
		{
			// Accepts 1 to 65535 inclusive, so 0 and negative ports throw.
			if (port < MinimumPortNumber || port > MaximumPortNumber)
			{
				throw new NavWebServiceConfigurationException();
			}
		}

		/// <summary>
		/// Create a UriBuilder initialised with server, port and scheme.
		/// </summary>
		/// <param name="server">Server host name or URI</param>
		/// <param name="port">Port number</param>
		/// <param name="useSsl">if true, use HTTPS</param>
		private static UriBuilder GetBuilder(string server, int port, bool useSsl)
		{
			// If a URI has been passed instead of a hostname...
			if (server.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || server.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				// ...take the HOST part
				server = new Uri(server).Host;
			}

			// Only the host of a passed URI is kept; its scheme, port and path are replaced by
			// useSsl and port.
			return new UriBuilder
			{
				Scheme = useSsl ? "https" : "http",
				Host = server,
				Port = port
			};
		}
	}
}
