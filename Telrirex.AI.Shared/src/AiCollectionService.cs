namespace Telrirex.AI.Shared
{
    using Newtonsoft.Json.Linq;
    using GartaDex;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Runtime.ExceptionServices;
    using System.Threading;

    /// <summary>
    /// Every call goes through ExecuteAPIRequest, which turns each HTTP status into a return value
    /// or an exception. Public methods therefore either return data or throw; no method returns a
    /// status code.
    /// </summary>
    public class AiCollectionService {
        private readonly IAiTokenProvider myTokenProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="AiCollectionService"/> class.
        /// </summary>
        /// <param name="tokenProvider">The token provider to use for API requests. Must not be <c>null</c>.</param>
        public AiCollectionService(IAiTokenProvider tokenProvider) {
            // The provider supplies the base URL, the current user ID and the bearer token, so a
            // null provider is rejected here rather than on first use.
            this.myTokenProvider = tokenProvider ?? throw new ArgumentNullException(nameof(tokenProvider));
        }

        /// <summary>
        /// Deletes the collection with the specified ID.
        /// </summary>
        /// <param name="collectionId">The collection ID to delete.</param>
        public void DeleteCollection(string collectionId) {
            if (string.IsNullOrEmpty(collectionId)) {
                throw new ArgumentException("Collection ID cannot be null or empty.", nameof(collectionId));
            }

            this.ExecuteAPIRequest($"/collections/{collectionId}", "DELETE");
        }

        /// <summary>
        /// Checks if a collection exists by its ID.
        /// </summary>
        /// <param name="collectionId">The collection ID to check.</param>
        /// <returns>True if the collection exists, otherwise false.</returns>
        public bool IsCollectionExists(string collectionId) {
            if (string.IsNullOrEmpty(collectionId)) {
                throw new ArgumentException("Collection ID cannot be null or empty.", nameof(collectionId));
            }

            // Use GET API and try to read "id" in response
            try {
                // A 404 becomes AICollectionNotFoundException, which is caught below and reported
                // as false. Any other error status (401, 403, 400, 5xx) still throws to the
                // caller.
                var responseString = this.ExecuteAPIRequest($"/collections/{collectionId}", "GET");
                dynamic response = JObject.Parse(responseString);
                TelrirexLogger.Instance.Log(() => $"Found collection with ID {collectionId}");
                // A successful response with a missing or empty "id" also counts as not existing.
                return !string.IsNullOrEmpty(response?.id?.ToString());
            }
            catch (AICollectionNotFoundException) {
                return false;
            }
        }

        /// <summary>
        /// Creates a new collection for the given data source name. Returns new collection ID.
        /// </summary>
        /// <param name="dsName">The data source name</param>
        /// <param name="isTelrirexHub">When <c>true</c>, no user ID is required and the deployment name is built from a GUID and the data source name. When <c>false</c> (default), a non-null, non-empty user ID is required and included in the deployment name along with a GUID.</param>
        /// <returns>Collection ID</returns>
        public string CreateCollection(string dsName, bool isTelrirexHub = false) {
            string deploymentName;
            // Deployment names are either "<guid>:<dsName>" in hub mode or
            // "<userId>:<dsName>:<guid>" otherwise, e.g. "u42:Sales:3f2a…". The GUID makes each
            // call produce a new name, so two calls never share one.
            if (isTelrirexHub) {
                deploymentName = string.Format("{0}:{1}", Guid.NewGuid(), dsName);
            }
            else {
                var userId = this.myTokenProvider.CurrentUserId;
                if (string.IsNullOrEmpty(userId)) {
                    throw new InvalidOperationException("Cannot create collection without a user ID in non-TelrirexHub mode.");
                }

                deploymentName = string.Format("{0}:{1}:{2}", userId, dsName, Guid.NewGuid());
            }
            
            try {
                string entitiesPrompt = "You are an expert assistant for Microsoft Dynamics 365 Business Central. You have deep knowledge of the Business Central data model, including tables, fields, and relationships.\nTask:\n1. List tables that are plausibly relevant to the user's input.\n2. Output **only** the table names.";

                // Serialized without indentation, so the body is a single line of JSON.
                var parameters = new JObject {
                    ["product"] = "telrirex",
                    ["deploymentName"] = deploymentName,
                    ["accessMode"] = "ORG",
                    ["embeddingMode"] = "CONTENT_AND_HINTS",
                    ["entitiesPrompt"] = entitiesPrompt
                }.ToString(Newtonsoft.Json.Formatting.None);
                // ExecuteAPIRequest turns every error status into its own exceptions, never a
                // WebException, so the status is read here.
                var (responseString, statusCode) = this.ExecuteAPIRequestWithStatus("/collections", "POST", parameters);
                if (statusCode == HttpStatusCode.BadRequest) {
                    // Falls back to a lookup by the deployment name just generated; that lookup
                    // returns an empty string when nothing matches.
                    return this.GetCollectionIdByDeploymentName(deploymentName);
                }
                if (statusCode != HttpStatusCode.OK && statusCode != HttpStatusCode.Created) {
                    TelrirexLogger.Instance.Log(() => $"CreateCollection failed for deploymentName '{deploymentName}'. StatusCode: {statusCode}. Message: {responseString}");
                    return string.Empty;
                }
                dynamic response = JObject.Parse(responseString);
                return response.id;
            }
            catch (WebException ex) {
                HttpWebResponse httpResponse = ex.Response as HttpWebResponse;
                if (httpResponse != null && httpResponse.StatusCode == HttpStatusCode.BadRequest) {
                    // Falls back to a lookup by the deployment name just generated; that lookup
                    // returns an empty string when nothing matches.
                    return this.GetCollectionIdByDeploymentName(deploymentName);
                }
                else {
                    TelrirexLogger.Instance.Log(() => $"CreateCollection failed for deploymentName '{deploymentName}'. StatusCode: {(httpResponse != null ? httpResponse.StatusCode.ToString() : "NoResponse")}. " +
                        $"Exception: {ex}");
                }
            }
            // Callers must treat an empty string as "no collection created"; this method does not
            // throw for the logged failure path.
            return string.Empty;
        }

        /// <summary>
        /// Ingests data objects into an existing collection by collection ID. Returns job ID.
        /// </summary>
        /// <param name="collectionId">The collection ID</param>
        /// <param name="objects">The set of data objects to sync</param>
        /// <returns>job ID</returns>
        public string IngestCollection(string collectionId, Dictionary<string, string> objects) {
            if (string.IsNullOrEmpty(collectionId)) {
                throw new ArgumentException("Collection ID cannot be null or empty.", nameof(collectionId));
            }

            if (objects == null) {
                throw new ArgumentNullException(nameof(objects), "Objects dictionary cannot be null.");
            }

            JArray dataObjectsArray = new JArray();
            // Each dictionary key is sent as both the object's "id" and its "searchHint", and the
            // value is sent as the object body. An empty dictionary sends "[]".
            foreach (var kvp in objects) {
                JObject dataObject = new JObject {
                    ["id"] = kvp.Key,
                    ["object"] = kvp.Value,
                    ["searchHint"] = kvp.Key
                };
                dataObjectsArray.Add(dataObject);
            }

            var parameters = dataObjectsArray.ToString();
            TelrirexLogger.Instance.Log(() => $"IngestCollection called with collectionId {collectionId}, parameters: {parameters}");
            var responseString = this.ExecuteAPIRequest($"/collections/{collectionId}/data-objects", "PUT", parameters);
            dynamic response = JObject.Parse(responseString);
            return response.id;
        }

        /// <summary>
        /// Waits for a job to complete and handles retry logic if it fails.
        /// </summary>
        public void WaitForJobCompletion(string collectionId, string jobId) {
            if (string.IsNullOrEmpty(collectionId)) {
                throw new ArgumentException("Collection ID cannot be null or empty.", nameof(collectionId));
            }
            if (string.IsNullOrEmpty(jobId)) {
                throw new ArgumentException("Job ID cannot be null or empty.", nameof(jobId));
            }

            bool completed = false;
            int retryCount = 0;
            // Any status other than COMPLETED or FAILED keeps polling with no overall time limit.
            // Errors from the status call itself propagate at once.
            while (!completed) {
                var responseString = this.ExecuteAPIRequest($"/collections/{collectionId}/data-objects/status/{jobId}", "GET");
                dynamic response = JObject.Parse(responseString);
                TelrirexLogger.Instance.Log(() => string.Format("Job status response for {0}: {1}", jobId, response));
                if (response.status == "COMPLETED") {
                    completed = true;
                }
                else if (response.status == "FAILED") {
                    // FAILED does not resubmit the job; it only counts how often that status has
                    // been seen. The third FAILED poll throws.
                    retryCount++;
                    if (retryCount > 2) {
                        throw new JobCompletionException($"Syncing failed for jobId {jobId} after {2} attempts.");
                    }
                }
                // This also runs on the pass that saw COMPLETED, so the method returns about 5
                // seconds after completion is observed.
                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Returns the collection ID for the given deployment name.
        /// </summary>
        private string GetCollectionIdByDeploymentName(string deploymentName) {
            try {
                var responseString = this.ExecuteAPIRequest("/collections", "GET");
                var response = JArray.Parse(responseString);
                // Only the first collection whose product is "telrirex" and whose deploymentName
                // matches exactly is returned.
                foreach (JObject collection in response) {
                    string prod = collection["product"]?.ToString();
                    string depName = collection["deploymentName"]?.ToString();
                    if (prod == "telrirex" && depName == deploymentName) {
                        return collection["id"].ToString();
                    }
                }
            }
            catch (Exception ex) {
                TelrirexLogger.Instance.Log(ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Executes an API request and returns the response body.
        /// </summary>
        private string ExecuteAPIRequest(string api, string method, string parameters = null) {
            var (message, statusCode) = this.ExecuteAPIRequestWithStatus(api, method, parameters);
            switch (statusCode) {
                // Only 200 and 201 count as success; any other 2xx status falls to the default
                // branch and throws.
                case HttpStatusCode.OK:
                case HttpStatusCode.Created:
                    return message;
                case HttpStatusCode.Unauthorized:
                    throw new JobCompletionException("Authentication failed (401 Unauthorized). Please check your authentication token or login credentials.");
                case HttpStatusCode.BadRequest:
                    throw new JobCompletionException("Bad request (400). The request sent to the server was malformed. Please check your input and try again.");
                case HttpStatusCode.Forbidden:
                    throw new JobCompletionException("Access denied (403 Forbidden). You do not have permission to perform this action.");
                // IsCollectionExists depends on 404 mapping to this specific exception type.
                case HttpStatusCode.NotFound:
                    throw new AICollectionNotFoundException("AI Collection not found.");
                default:
                    TelrirexLogger.Instance.Log(() => $"API request failed. Status Code: {statusCode}. Message: {message}");
                    throw new JobCompletionException($"Did not receive a valid response from the server. Status Code: {statusCode}. Message: {message}");
            }
        }

        /// <summary>
        /// Executes an API request and returns the response and status code.
        /// </summary>
        private (string message, HttpStatusCode statusCode) ExecuteAPIRequestWithStatus(string api, string method, string parameters = null) {
            Stopwatch sw = new Stopwatch();
            TelrirexLogger.Instance.Log((Func<object>)null);
            sw.Start();
            var webRequest = (HttpWebRequest)WebRequest.Create(this.myTokenProvider.AiReportAssistUrl + api);
            webRequest.ContentType = "application/json";
            webRequest.Method = method;

            // The token is fetched on a separate STA thread, and Join blocks until the header is
            // set. The Authorization header must be added before GetRequestStream below, because
            // HttpWebRequest rejects header changes once the request stream is opened. A failure
            // to get the token is thrown again here, on the caller's thread.
            Exception tokenError = null;
            var clipboardThread = new Thread(() => {
                try {
                    webRequest.Headers.Add("Authorization", "Bearer " + myTokenProvider.GetAiToken(true));
                }
                catch (Exception ex) {
                    tokenError = ex;
                }
            });
            clipboardThread.SetApartmentState(ApartmentState.STA);
            clipboardThread.Start();
            clipboardThread.Join();
            if (tokenError != null) {
                ExceptionDispatchInfo.Capture(tokenError).Throw();
            }

            // GET and DELETE pass no parameters, so no body is written for them.
            if (!string.IsNullOrEmpty(parameters)) {
                using (var writer = new StreamWriter(webRequest.GetRequestStream())) {
                    writer.Write(parameters);
                    writer.Flush();
                    writer.Close();
                }
            }

            string message = "";
            HttpStatusCode statusCode;

            try {
                var response = (HttpWebResponse)webRequest.GetResponse();
                statusCode = response.StatusCode;
                using (var reader = new StreamReader(response.GetResponseStream())) {
                    message = reader.ReadToEnd();
                }
            }
            catch (WebException webEx) {
                var httpResponse = webEx.Response as HttpWebResponse;
                if (httpResponse != null) {
                    statusCode = httpResponse.StatusCode;
                    using (var reader = new StreamReader(httpResponse.GetResponseStream())) {
                        message = reader.ReadToEnd();
                    }
                }
                else {
                    // With no HTTP response at all, such as DNS or connection failures, the
                    // request is reported as 503 so the caller's default branch handles it.
                    message = webEx.Message;
                    statusCode = HttpStatusCode.ServiceUnavailable;
                }
            }
            catch (Exception ex) {
                // Any other failure is reported as 500 with the exception message as the body.
                TelrirexLogger.Instance.Log(ex);
                message = ex.Message;
                statusCode = HttpStatusCode.InternalServerError;
            }

            TelrirexLogger.Instance.Log(() => $"called API {method} {api}, elapsed time {sw.ElapsedMilliseconds}ms");
            return (message, statusCode);
        }
    }
}
