using System;
using System.Net;
using System.Net.Http;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;

namespace Telrirex.DynamicWebServices
{
	/// <summary>
	/// Sends GET requests to a web service (optionally as an impersonated Windows user) and returns
	/// the body, the status code and the reason phrase.
	/// </summary>
	internal class ApiHelper : IDisposable
	{
		private readonly string myBaseUrl;
		private readonly WindowsUserImpersonator myImpersonator;
		private readonly Action<HttpRequestMessage> myAuthorizeHttpRequest;
		private readonly HttpClient myClient;

		/// <param name="baseUrl">The URL that relative paths are resolved against.</param>
		/// <param name="credentials">The credentials to send; null sends the current Windows user's with Windows authentication.</param>
		/// <param name="impersonator">The Windows user to run the request as, or null.</param>
		/// <param name="authorizeHttpRequest">Adds the authorization headers to each request, or null.</param>
		/// <param name="proxy">The proxy to use, or null for the system proxy.</param>
		/// <param name="timeout">The timeout in seconds.</param>
		public ApiHelper(string baseUrl, ICredentials credentials, WindowsUserImpersonator impersonator, Action<HttpRequestMessage> authorizeHttpRequest,
			IWebProxy proxy, int timeout = 300, NavWebServiceAuthenticationType authenticationType = NavWebServiceAuthenticationType.Windows, bool acceptAnyServerCertificate = false)
		{
			myBaseUrl = baseUrl;
			myImpersonator = impersonator;
			myAuthorizeHttpRequest = authorizeHttpRequest;

			var handler = new HttpClientHandler
			{
				Credentials = credentials,
				UseDefaultCredentials = credentials == null && authenticationType == NavWebServiceAuthenticationType.Windows,
				PreAuthenticate = true
			};
			if (proxy != null)
			{
				handler.Proxy = proxy;
			}
			if (acceptAnyServerCertificate)
			{
				handler.ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => true;
			}

			myClient = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(timeout > 0 ? timeout : 300) };
		}

		/// <summary>
		/// Gets <paramref name="url"/>, or the base URL joined with <paramref name="relativePath"/> when no URL is given.
		/// </summary>
		/// <returns>The body, the status code and the reason phrase; isTimeout tells that no answer came in time.</returns>
		public Tuple<string, HttpStatusCode, string> ApiGetResponse(string relativePath, out bool isTimeout, string url = null)
		{
			isTimeout = false;
			var request = new HttpRequestMessage(HttpMethod.Get, string.IsNullOrEmpty(url) ? myBaseUrl.TrimEnd('/') + "/" + relativePath.TrimStart('/') : url);
			myAuthorizeHttpRequest?.Invoke(request);

			using (myImpersonator?.Impersonate())
			{
				try
				{
					using (var response = myClient.SendAsync(request).GetAwaiter().GetResult())
					{
						string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
						return Tuple.Create(body, response.StatusCode, response.ReasonPhrase);
					}
				}
				catch (System.Threading.Tasks.TaskCanceledException)
				{
					// HttpClient reports its timeout as a cancelled task.
					isTimeout = true;
					return Tuple.Create(string.Empty, HttpStatusCode.RequestTimeout, "Timeout");
				}
			}
		}

		public void Dispose()
		{
			myClient.Dispose();
		}
	}
}
