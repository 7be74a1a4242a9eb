// Stand-in for ServiceStack v3's JsonServiceClient (ServiceStack.Common.dll), which NuGet does not serve:
// Send<TResponse>(request) posts the request as JSON to {baseUri}/json/reply/{RequestType} and reads the
// JSON response, over HttpClient with ServiceStack.Text.
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ServiceStack.Text;

namespace ServiceStack.ServiceClient.Web
{
    public class JsonServiceClient : IDisposable
    {
        private readonly HttpClient myClient = new HttpClient();

        public JsonServiceClient(string baseUri)
        {
            BaseUri = baseUri;
        }

        public string BaseUri { get; }

        public TResponse Send<TResponse>(object request)
        {
            var uri = BaseUri.TrimEnd('/') + "/json/reply/" + request.GetType().Name;
            var content = new StringContent(JsonSerializer.SerializeToString(request, request.GetType()), Encoding.UTF8, "application/json");
            // Run off the caller's synchronization context so a UI thread blocking here cannot deadlock.
            return Task.Run(async () =>
            {
                using (var response = await myClient.PostAsync(uri, content).ConfigureAwait(false))
                {
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new WebServiceException(response.StatusCode, response.ReasonPhrase, body);
                    }
                    return JsonSerializer.DeserializeFromString<TResponse>(body);
                }
            }).GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            myClient.Dispose();
        }
    }

    public class WebServiceException : Exception
    {
        public WebServiceException(HttpStatusCode statusCode, string statusDescription, string responseBody)
            : base(statusDescription)
        {
            StatusCode = (int)statusCode;
            StatusDescription = statusDescription;
            ResponseBody = responseBody;
        }

        public int StatusCode { get; }

        public string StatusDescription { get; }

        public string ResponseBody { get; }
    }
}
