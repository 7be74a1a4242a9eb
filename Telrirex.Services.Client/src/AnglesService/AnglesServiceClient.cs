/*
 * Wraps a reporting web service that is reached through a single lazily created HttpClient: it
 * uploads a workbook as a multipart form, lists connections filtered to the supported storage
 * types, reads error text from an upload response, and stores AI collection details on a
 * connection. Every request method first sets the client's default Bearer header to a freshly
 * fetched token and then blocks until the call completes, so calls on one instance overwrite each
 * other's header. The methods fail in different ways: the upload logs and returns a 500 response,
 * the connection list wraps errors in BelroTiaException, and the collection update logs and
 * swallows errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Telrirex.Data;
using Telrirex.PlatformIntegration;
using Telrirex.Services.Shared.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Services.Client.AnglesService
{
    internal class AnglesServiceClient : IDisposable
    {
        /// <summary>
        /// Created on first use of AnglesWebClient and then reused for every request until Dispose
        /// releases it.
        /// </summary>
        private HttpClient myHttpWebClient;
        /// <summary>
        /// Guards Dispose(bool) so the client is released at most once.
        /// </summary>
        private bool myDisposed;

        public HttpClient AnglesWebClient => myHttpWebClient ??= new HttpClient();

        public HttpResponseMessage UploadReport(byte[] workbookBytes, string workbookPath, string connectionId, string reportName, string description, string company)
        {
            try
            {
                using var formData = new MultipartFormDataContent();
                var fileContent = new ByteArrayContent(workbookBytes);
                fileContent.Headers.ContentType =
                    MediaTypeHeaderValue.Parse("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
                // The sent file name keeps the report name but must end in the workbook's
                // extension, e.g. "Sales" with workbook path "C:\out\q1.xlsx" becomes
                // "Sales.xlsx", while "Sales.xlsx" is left as it is; the comparison is
                // case-sensitive.
                var fileName = reportName;
                var ext = Path.GetExtension(fileName);
                if (string.IsNullOrWhiteSpace(ext) || ext != ".xlsx")
                {
                    fileName += Path.GetExtension(workbookPath);
                }
                // The part name is sent quoted, as "report", because the header value is written
                // verbatim.
                fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                {
                    Name = "\"report\"",
                    FileName = fileName
                };
                formData.Add(fileContent);

                // Also include report name, description and company in the url
                var queryParams = new List<string>();
                // Each empty value is left out of the query, so with only a description set the
                // URL ends in "?description=...".
                if (!string.IsNullOrEmpty(reportName))
                {
                    queryParams.Add("reportName=" + Uri.EscapeDataString(reportName));
                }
                if (!string.IsNullOrEmpty(description))
                {
                    queryParams.Add("description=" + Uri.EscapeDataString(description));
                }
                if (!string.IsNullOrEmpty(company))
                {
                    queryParams.Add("company=" + Uri.EscapeDataString(company));
                }

                var queryString = string.Join("&", queryParams);
                var requestUrl = PlatformIntegrationService.Instance.AnglesProfessionalUrl + "/Report/" + connectionId;
                if (!string.IsNullOrEmpty(queryString))
                {
                    requestUrl += "?" + queryString;
                }

                var webClient = AnglesWebClient;
                // The token is fetched again on every call and set as a default header on the
                // shared client, so it also applies to any later request on this client.
                webClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", GetAuthToken());
                var response = webClient.PostAsync(requestUrl, formData).Result; // we need this to be synchronous
                return response;
            }
            catch (Exception ex)
            {
                // Any failure, including a network error or a missing setting, is logged rather
                // than thrown, and the caller gets the synthetic response below.
                TelrirexLogger.Instance.Log(ex);
            }

            // A failed upload reports a failure status here.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }

        public IEnumerable<AnglesConnection> GetConnections()
        {
            try
            {
                var webClient = AnglesWebClient;
                webClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", GetAuthToken());

                // Get all connections (0-30)
                var response = webClient
                    .GetAsync(PlatformIntegrationService.Instance.AnglesProfessionalUrl + "/Connection/0/30")
                    .Result; // we need this to be synchronous
                if (!response.IsSuccessStatusCode)
                {
                    // Thrown inside the try, so callers receive it wrapped in
                    // BelroTiaException with this as the inner exception.
                    throw new HttpRequestException(string.Format("Request to Angles failed with status code {0}", response.StatusCode));
                }

                // A JSON body of "null" would deserialize to null, which the Where call below
                // would reject with an exception.
                var allConnections =
                    JsonConvert.DeserializeObject<IEnumerable<AnglesConnection>>(response.Content
                        .ReadAsStringAsync().Result);
                // Substorage types are lower-cased before the lookup, so the supported list must
                // hold lower-case names to match.
                var supportedSubStorageTypes = EnvironmentUtility.GetAnglesSupportedConnections();
                // Where is deferred, so this filter runs when the caller enumerates the result,
                // outside this try block, and errors raised there are not wrapped in
                // BelroTiaException.
                return allConnections.Where(connection =>
                {
                    return supportedSubStorageTypes.Contains(connection.SubStorageType.ToLowerInvariant());
                });
            }
            catch (Exception e)
            {
                throw new BelroTiaException("An error occurred while getting connections from Angles.", e);
            }
        }

        public string GetAuthToken()
        {
            // Passing true is required by this token call; each request method calls this again
            // rather than caching the token.
            return PlatformIntegrationService.Instance.GetReportsCenterToken(true);
        }

        public string HandleUploadReportResponse(HttpResponseMessage response)
        {
            try
            {
                // If we get 400, it could be that we have more than x number of collections and we can't add a new one.
                // The response we get has format of
                // {
                //   "errors": {
                //     "Query": [
                //       "Cannot create or configure AI Collection in Ai Managed Connections. You have reached the maximum number of \\\"40\\\" AI Collections."
                //     ]
                //   },
                //   "title": "invalid query",
                // }
                // We need to parse it and return the error message

                var contentType = response.Content.Headers.ContentType?.MediaType;
                // The body is read before the content type is checked, so reading errors also land
                // in the catch below.
                var stringResult = response.Content.ReadAsStringAsync().Result;

                if (contentType != null && contentType.Contains("application/json"))
                {
                    // A JSON body without an "errors" object falls through to the text/plain
                    // check, fails it, and ends as an empty string.
                    var errors = JObject.Parse(stringResult)["errors"] as JObject;
                    if (errors != null)
                    {
                        // Each message becomes "field : message", e.g. the sample above yields one
                        // line starting "Query : Cannot create or configure AI Collection".
                        var messages = errors.Properties().SelectMany(error => error.Value.Select(message => $"{error.Name} : {message}"));
                        return string.Join(Environment.NewLine, messages);
                    }
                }

                if (contentType != null && contentType.Contains("text/plain"))
                {
                    return stringResult;
                }
            }
            catch (Exception e)
            {
                TelrirexLogger.Instance.Log(e);
            }

            // An empty string means no usable message: parsing failed, or the content type was
            // neither JSON nor plain text, or it was missing.
            return string.Empty;
        }

        public void UpdateAiCollectionInfo(AnglesConnection connection, string collectionId, string lastConfigured)
        {
            // Both values are required; if either is missing nothing is sent and the connection
            // keeps its stored properties.
            if (string.IsNullOrEmpty(collectionId) || string.IsNullOrEmpty(lastConfigured))
            {
                return;
            }

            try
            {
                var webClient = AnglesWebClient;
                webClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", GetAuthToken());

                // The URL is built from the connection's ClientDbId with a trailing slash.
                var requestUrl = PlatformIntegrationService.Instance.AnglesProfessionalUrl + "/Connection/extendedproperties/" + connection.ClientDbId + "/";
                // The two values are sent as a JSON array of name/value pairs.
                var request = new StringContent(JsonConvert.SerializeObject(new List<ExtendedProperties>
                    {
                        new ExtendedProperties()
                        {
                            Name = "AICollectionID", Value = collectionId
                        },
                        new ExtendedProperties()
                        {
                            Name = "AICollectionLastConfiguredDate", Value = lastConfigured
                        },
                    }),
                    Encoding.UTF8,
                    "application/json"
                );

                var response = webClient.PostAsync(requestUrl, request).GetAwaiter().GetResult();
                // A non-success status throws here, but the catch only logs it, so callers are
                // never told that the update failed.
                response.EnsureSuccessStatusCode();
            }
            catch (Exception e)
            {
                TelrirexLogger.Instance.Log(e);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!myDisposed)
            {
                // The client is released only on the explicit Dispose path; from the finalizer,
                // managed objects may already be finalized and are left alone.
                if (disposing)
                {
                    myHttpWebClient?.Dispose();
                }
                myDisposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put clean-up code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            // Explicit disposal has already done the cleanup, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only when Dispose was never called, and then releases nothing.
        /// </summary>
        ~AnglesServiceClient()
        {
            // Do not change this code. Put clean-up code in 'Dispose(bool disposing)' method
            Dispose(disposing: false);
        }
    }
}
