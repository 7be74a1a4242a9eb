/*
 * Gets OAuth tokens from the Azure AD token endpoint and uses them to upload an Excel workbook to
 * the signed-in user's OneDrive for Business through Microsoft Graph, returning the file's web
 * URL. The three token properties are the only shared state: the ConnectWith methods fill them,
 * and Connect reuses an unexpired access token or falls back to the stored refresh token. Upload
 * calls Connect first. It then makes sure the Apps and Telrirex Reports folders exist, in that
 * order, and sends the bytes either in one PUT or, above the chunk size, through an upload session
 * in consecutive ranges. A non-success status on a token request returns false, while an error
 * member in token or Graph JSON throws.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Helpers;
using Telrirex.Encryption;
using GartaDex.Resources;
using Newtonsoft.Json;

namespace PririNor.Web.Areas.Reports.Helpers
{
    internal class OneDriveForBusinessClient
    {
        /// <summary>
        /// The OneDrive for Business client ID
        /// </summary>
        private const string ClientId = "YOUR_CLIENT_ID";
        /// <summary>
        /// Name under which the client secret is looked up through EncryptedConstants when token
        /// requests are built; the secret itself is not held in this class.
        /// </summary>
        private const string SecretKey = "OneDriveForBusinessKey";
        /// <summary>
        /// The value of the 'Redirect URI' of the Azure AD application the client ID relates to
        /// </summary>
        private const string AzureActiveDirectoryRedirectUri = "https://auth.storage.example/";

        private const string FormMediaType = "application/x-www-form-urlencoded";
        /// <summary>
        /// The Microsoft API endpoint
        /// </summary>
        private const string Endpoint = "https://graph.microsoft.com/v1.0/me";
        /// <summary>
        /// The Microsoft resource for which an authorization key is requested for
        /// </summary>
        private const string Resource = "https://graph.microsoft.com/";
        /// <summary>
        /// The chunk size for Microsoft API calls. If the number of bytes exceeds this number, a batch call will be performed
        /// </summary>
        /// <remarks>Adjust this number to be more aggressive/passive number if the scenario warrants it</remarks>
        private const long ChunkSize = 10485760; // 10 MB

        /// <summary>
        /// Replaced by each successful code or refresh-token exchange; Connect uses it only when
        /// the access token is missing or expired.
        /// </summary>
        public string RefreshToken { get; private set; }

        public string AccessToken { get; private set; }

        /// <summary>
        /// Local clock time, set to the moment of the token response plus expires_in seconds and
        /// compared against DateTime.Now, so no margin is kept before the real expiry.
        /// </summary>
        public DateTime AccessTokenExpiration { get; private set; }

        /// <summary>
        /// Returns true without any network call while AccessToken is non-empty and its expiration
        /// lies in the future; otherwise it exchanges RefreshToken, and returns false when there is
        /// none.
        /// </summary>
        public async Task<bool> Connect()
        {
            if (!string.IsNullOrEmpty(AccessToken) && AccessTokenExpiration > DateTime.Now) return true; // Access token is still valid

            return !string.IsNullOrEmpty(RefreshToken) && (await ConnectWithRefreshToken(RefreshToken));
        }

        /// <summary>
        /// A non-success HTTP status yields false and leaves the stored tokens unchanged, while a
        /// success body that carries an error member throws.
        /// </summary>
        public async Task<bool> ConnectWithCode(string code)
        {
            if (string.IsNullOrEmpty(code)) throw new ArgumentNullException("code");

            var response = await RequestMicrosoftResourceWithAuthorizationCode(code, Resource);

            if (response.IsSuccessStatusCode)
            {
                var json = Json.Decode(await response.Content.ReadAsStringAsync());

                ThrowIfErrorOccurred(json);
                
                AccessToken = json.access_token;

                // expires_in is taken as a string of whole seconds, so a value of "3600" sets the
                // expiration one hour after this line runs.
                AccessTokenExpiration = DateTime.Now.AddSeconds(int.Parse((string)json.expires_in));

                RefreshToken = json.refresh_token;

                return true;
            }

            return false;
        }

        public async Task<bool> ConnectWithRefreshToken(string refreshToken)
        {
            if (string.IsNullOrEmpty(refreshToken)) throw new ArgumentNullException("refreshToken");

            var response = await RequestMicrosoftResourceWithRefreshToken(refreshToken, Resource);

            if (response.IsSuccessStatusCode)
            {
                var json = Json.Decode(await response.Content.ReadAsStringAsync());

                ThrowIfErrorOccurred(json);

                AccessToken = json.access_token;

                AccessTokenExpiration = DateTime.Now.AddSeconds(int.Parse((string)json.expires_in));

                // The refresh token from the response replaces the one passed in, so later Connect
                // calls use the newest token.
                RefreshToken = json.refresh_token;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Stores a token obtained elsewhere without contacting the server and without touching
        /// RefreshToken; the token is kept even when already expired, and the return value only
        /// reports whether it is still in date.
        /// </summary>
        public bool ConnectWithAccessToken(string accessToken, DateTime tokenExpiration)
        {
            if (string.IsNullOrEmpty(accessToken)) throw new ArgumentNullException("accessToken");

            AccessToken = accessToken;

            AccessTokenExpiration = tokenExpiration;

            return AccessTokenExpiration > DateTime.Now;
        }

        /// <summary>
        /// Checks arguments before any network call, then returns an empty string when no valid
        /// token can be obtained, or else the web URL of the uploaded file; an empty byte array
        /// passes the checks and goes through the simple upload.
        /// </summary>
        public async Task<string> Upload(string fileName, byte[] bytes)
        {
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentNullException("fileName");

            if (bytes == null) throw new ArgumentNullException("bytes");

            var authenticationSuccess = await Connect();

            if (!authenticationSuccess) return string.Empty;

            return await UploadWorkbookToOneDriveForBusiness(fileName, bytes);
        }

        private async Task<HttpResponseMessage> RequestMicrosoftResourceWithAuthorizationCode(string code, string resource)
        {
            resource = Uri.EscapeUriString(resource);

            // The body is form-encoded; the redirect URI must match the one registered for the
            // client ID for the code exchange to be accepted.
            var requestContent = new StringContent(string.Format("client_id={0}&redirect_uri={1}&client_secret={2}&code={3}&grant_type=authorization_code&resource={4}", ClientId, HttpUtility.UrlEncode(AzureActiveDirectoryRedirectUri), EncryptedConstants.GetConstant(SecretKey), code, resource));

            using (var httpClient = new HttpClient())
            {
                requestContent.Headers.ContentType = MediaTypeHeaderValue.Parse(FormMediaType);

                return await httpClient.PostAsync("https://login.windows.net/common/oauth2/token", requestContent);
            }
        }

        private async Task<HttpResponseMessage> RequestMicrosoftResourceWithRefreshToken(string refreshToken, string resource)
        {
            resource = Uri.EscapeUriString(resource);

            // Same body as the code exchange, except that the refresh token and the refresh_token
            // grant type take the place of the code.
            var requestContent = new StringContent(string.Format("client_id={0}&redirect_uri={1}&client_secret={2}&refresh_token={3}&grant_type=refresh_token&resource={4}", ClientId, HttpUtility.UrlEncode(AzureActiveDirectoryRedirectUri), EncryptedConstants.GetConstant(SecretKey), refreshToken, resource));

            using (var httpClient = new HttpClient())
            {
                requestContent.Headers.ContentType = MediaTypeHeaderValue.Parse(FormMediaType);

                return await httpClient.PostAsync("https://login.windows.net/common/oauth2/token", requestContent);
            }
        }

        /// <summary>
        /// Runs three requests with one bearer-authorized client: create Apps at the drive root,
        /// create Telrirex Reports inside it, then upload. The order matters because the second
        /// request targets a path under Apps.
        /// </summary>
        private async Task<string> UploadWorkbookToOneDriveForBusiness(string fileName, byte[] bytes)
        {
            var jsonMediaType = MediaTypeHeaderValue.Parse("application/json");

            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = AuthenticationHeaderValue.Parse("bearer " + AccessToken);

                // Create top-level 'Apps' folder if not already present
                var thumbnailRequestContent = new StringContent("{\"name\" : \"Apps\", \"folder\" : { }, \"@name.conflictBehavior\" : \"fail\"}");
                thumbnailRequestContent.Headers.ContentType = jsonMediaType;
                var createFolderResponse = await httpClient.PostAsync("https://graph.microsoft.com/v1.0/me/drive/root/children", thumbnailRequestContent);

                // With conflictBehavior set to fail, an existing folder produces 409 Conflict,
                // which is treated as success so that repeated uploads reuse the folder; any other
                // failure throws with the status code.
                if (!createFolderResponse.IsSuccessStatusCode && createFolderResponse.StatusCode != HttpStatusCode.Conflict) //Conflict - Item already exists
                    throw new Exception(string.Format(StringResources.OneDriveForBusinessFolderCreationErrorMessageV2, "Telrirex Reports", createFolderResponse.StatusCode));

                // Create 'Telrirex Reports' folder inside the 'Apps' folder if not already present
                thumbnailRequestContent = new StringContent("{\"name\" : \"Telrirex Reports\", \"folder\" : { }, \"@name.conflictBehavior\" : \"fail\"}");
                thumbnailRequestContent.Headers.ContentType = jsonMediaType;
                createFolderResponse = await httpClient.PostAsync("https://graph.microsoft.com/v1.0/me/drive/root:/Apps:/children", thumbnailRequestContent);

                if (!createFolderResponse.IsSuccessStatusCode && createFolderResponse.StatusCode != HttpStatusCode.Conflict) //Conflict - Item already exists
                    throw new Exception(string.Format(StringResources.OneDriveForBusinessFolderCreationErrorMessageV2, "Telrirex Reports", createFolderResponse.StatusCode));

                // Upload the Excel workbook bytes to the 'Telrirex Reports' folder in OneDrive for Business
                createFolderResponse = await Upload(fileName, bytes, "/drive/root:/Apps/Telrirex Reports/{0}:/{1}", httpClient);

                // The body of a successful upload is Graph's item JSON, and its webUrl is what
                // Upload returns.
                if (createFolderResponse.IsSuccessStatusCode)
                {
                    //Calculate the cloud URL for the newly created Excel workbook
                    var json = Json.Decode(await createFolderResponse.Content.ReadAsStringAsync());

                    ThrowIfErrorOccurred(json);

                    return json.webUrl;
                }

                // Reached for any non-success status from either upload path, including a failed
                // upload-session request or a failed chunk.
                throw new Exception(string.Format(StringResources.OneDriveForBusinessWorkbookUploadErrorMessage, createFolderResponse.StatusCode));
            }
        }

        private async Task<HttpResponseMessage> Upload(string fileName, byte[] bytes, string uploadUriFormatString, HttpClient httpClient)
        {
            // ChunkSize is the dividing line: a workbook of exactly 10485760 bytes still goes in
            // one request, while 10485761 bytes switches to an upload session.
            if (bytes.Length <= ChunkSize)
                // For file sizes up to the chunk size, a simple upload request is used
                return await SimpleUpload(fileName, bytes, uploadUriFormatString, httpClient);
            
            // For larger file sizes, a resumable upload session is created
            return await BatchUpload(fileName, bytes, uploadUriFormatString, httpClient);
        }

        private async Task<HttpResponseMessage> SimpleUpload(string fileName, byte[] bytes, string uploadUriFormatString, HttpClient httpClient)
        {
            // With a file name of Q1.xlsx this yields /drive/root:/Apps/Telrirex
            // Reports/Q1.xlsx:/content; escaping turns the space into %20, and the result is
            // appended to Endpoint.
            var uploadUri = Uri.EscapeUriString(string.Format(uploadUriFormatString, fileName, "content"));

            var requestContent = new ByteArrayContent(bytes);

            requestContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");

            // The replace conflict behavior overwrites an existing file of the same name instead
            // of failing.
            return await httpClient.PutAsync(Endpoint + uploadUri + "?@name.conflictBehavior=replace", requestContent);
        }

        /// <summary>
        /// Creates an upload session, then PUTs consecutive byte ranges to the session URL until
        /// the server answers with anything other than 202 Accepted; that final response is
        /// returned for the caller to interpret.
        /// </summary>
        private async Task<HttpResponseMessage> BatchUpload(string fileName, byte[] bytes, string uploadUriFormatString, HttpClient httpClient)
        {
            var uploadUri = Uri.EscapeUriString(string.Format(uploadUriFormatString, fileName, "createUploadSession"));

            var parameterCollectionSerialized = JsonConvert.SerializeObject(new Dictionary<string, string> { { "@name.conflictBehavior", "replace" }, { "name", fileName } });

            var serializedBytes = Encoding.UTF8.GetBytes(parameterCollectionSerialized);

            var requestContent = new ByteArrayContent(serializedBytes);

            requestContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");

            var httpResponseMessage = await httpClient.PostAsync(Endpoint + uploadUri, requestContent);

            // A failed session request is returned unchanged, so
            // UploadWorkbookToOneDriveForBusiness reports its status code.
            if (!httpResponseMessage.IsSuccessStatusCode)
                return httpResponseMessage;

            dynamic json = Json.Decode(await httpResponseMessage.Content.ReadAsStringAsync());

            ThrowIfErrorOccurred(json);

            // The session URL is absolute, so chunk requests go to it directly rather than through
            // Endpoint.
            var createUploadSessionUploadUri = Uri.EscapeUriString(json.uploadUrl);
            
            long rangeFrom = 0;

            //Upload in chunks of 10,485,760 bytes or less
            while (true)
            {
                long currentChunkSize = ChunkSize;

                // Example with 26214400 bytes: ranges 0-10485759 and 10485760-20971519 are full
                // chunks. Then 20971520 plus ChunkSize exceeds the length, so the last chunk is
                // 26214400 % 10485760 = 5242880 bytes, covering 20971520-26214399.
                if (rangeFrom + ChunkSize > bytes.Length) // Last chunk may not be 10MB, so just grab the rest of the bytes in this circumstance
                    currentChunkSize = bytes.Length % ChunkSize;

                byte[] chunkBytes = new byte[currentChunkSize];

                Array.Copy(bytes, rangeFrom, chunkBytes, 0, currentChunkSize);

                requestContent = new ByteArrayContent(chunkBytes);

                requestContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");

                requestContent.Headers.ContentLength = currentChunkSize;

                // Content-Range carries inclusive start and end offsets plus the total length, for
                // example bytes 0-10485759/26214400 for the first chunk.
                requestContent.Headers.ContentRange = new ContentRangeHeaderValue(rangeFrom, rangeFrom + currentChunkSize - 1, bytes.Length);

                HttpResponseMessage response = await httpClient.PutAsync(createUploadSessionUploadUri, requestContent);

                // 202 Accepted means the server expects more ranges; any other success code marks
                // the finished upload and carries the item JSON.
                if (response.StatusCode != HttpStatusCode.Accepted)
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        // On an error status the session is deleted before the failed response is
                        // returned.
                        await httpClient.DeleteAsync(createUploadSessionUploadUri); // Cancel the upload if the response reflects an error
                    }

                    return response;
                }

                rangeFrom = rangeFrom + currentChunkSize;
            }
        }

        /// <summary>
        /// The token endpoint and Graph report failures in a top-level error object; its code and
        /// message become the exception text, and a body without one passes through.
        /// </summary>
        private void ThrowIfErrorOccurred(dynamic json)
        {
            if (json.error != null)
                throw new Exception(string.Format("{0}: {1}", json.error.code, json.error.message));
        }
    }
}
