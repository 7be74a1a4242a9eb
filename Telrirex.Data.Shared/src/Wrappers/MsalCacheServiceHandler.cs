/*
 * Reads and writes a serialized token cache kept by a remote SOAP service over HTTPS.
 * GetMsalCacheAsync and SetMsalCacheAsync first store the settings they receive in a shared static
 * field. They then pass a SOAP body to InvokeMsalCacheServiceRequestAsync, which picks the route
 * and credentials and posts the envelope built by BuildSoapRequestMessageAsync. When Windows
 * authentication is off, the envelope header carries an access token from RefreshTokenAsync. That
 * method finds the token endpoint through OpenID discovery and exchanges the stored refresh token
 * for an access token. Every later step reads the settings from the static field, so it sees
 * whichever settings the most recent call stored.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml.Linq;
using GartaDex;
using GartaDex.Networking;
using GartaDex.Resources;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Telrirex.Data.Shared.Wrappers
{
    /// <summary>
    /// Handler for acquiring cache from the MsalCache Service exposed by WCF
    /// </summary>
    internal static class MsalCacheServiceHandler
    {
        #region Static Fields
        /// <summary>
        /// Shared by every method below and replaced by each public call before any request is
        /// made.
        /// </summary>
        private static JetSettingsForMsal MsalSettings = new JetSettingsForMsal();
        /// <summary>
        /// Used as the server-certificate callback on every service request; its constructor
        /// argument is passed exactly as written.
        /// </summary>
        private static JetSslCertificateValidator JstCertValidator { get; } = new JetSslCertificateValidator("4337343036333045453346463146373930414430");
        #endregion

        #region Internal Members
        /// <summary>
        /// <para>Acquires the Jet Cache from the WCF Service endpoint.</para>
        /// </summary>
        /// <param name="msalSettings"><para>The MSAL (Secure Sign-on) settings.</para></param>
        /// <returns><para><see cref="byte"/>[] - The Jet cache returned from the service.</para></returns>
        public static async Task<byte[]> GetMsalCacheAsync(JetSettingsForMsal msalSettings)
        {
            // Must be stored before the request, because the request and token helpers read this
            // static field rather than a parameter.
            MsalSettings = msalSettings;
            byte[] msalCache = null;

            try
            {
                const string soapBody = "<s:Body><GetMsalCache xmlns=\"https://BelroTia/PrinoRio/Services/2018/9\"></GetMsalCache></s:Body>";
                var xmlStringResponse = await InvokeMsalCacheServiceRequestAsync("GetMsalCache", soapBody);

                XDocument soapResponse = XDocument.Parse(xmlStringResponse);
                XNamespace soapServices = "https://BelroTia/PrinoRio/Services/2018/9";
                // The result element is found by its namespace-qualified name anywhere in the
                // response. If it is absent the method returns null, not an empty array. A present
                // but malformed value makes FromBase64String throw.
                string msalServiceCache = soapResponse.Descendants(soapServices + "GetMsalCacheResult").FirstOrDefault()?.Value;
                if (msalServiceCache != null)
                    msalCache = Convert.FromBase64String(msalServiceCache);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return msalCache;
        }

        /// <summary>
        /// <para>Sets the Msal Cache via the Jet MsalCache Service</para>
        /// </summary>
        /// <param name="msalSettings"><para>The MSAL (Secure Sign-on) settings.</para></param>
        /// <param name="cache"><para>The Jet cache to serialize to the service via SOAP.</para></param>
        public static async Task SetMsalCacheAsync(JetSettingsForMsal msalSettings, byte[] cache)
        {
            MsalSettings = msalSettings;
            // A null cache is sent as an empty cache element rather than being left out, so the
            // service still receives the call.
            string base64Cache = cache is null ? string.Empty : Convert.ToBase64String(cache);
            // The base64 alphabet contains no XML-special characters, so the value can be joined
            // into the markup without escaping.
            string soapBody = "<s:Body>" +
                                "<SetMsalCache xmlns=\"https://BelroTia/PrinoRio/Services/2018/9\">" +
                                    "<cache>" + base64Cache + "</cache>" +
                                "</SetMsalCache>" +
                              "</s:Body>";
            await InvokeMsalCacheServiceRequestAsync("SetMsalCache", soapBody);
        }

        private static async Task<string> InvokeMsalCacheServiceRequestAsync(string methodName, string body)
        {
            // Adds TLS 1.2 and 1.3 to the process-wide protocol set without removing protocols
            // that are already enabled, which affects every later connection in the process.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            string result = string.Empty;
            try
            {
                // The trailing slash matters: the relative route below is resolved against this
                // base address, and without the slash its last segment would be replaced.
                var baseAddress = $"https://{MsalSettings.ConfigurationServiceServer}:{MsalSettings.ConfigurationServicePort}/Jet.Services/";
                // With Windows authentication the handler sends the current user's default
                // credentials and the windows route is used. Otherwise identity travels as a token
                // in the SOAP header.
                var httpClientHandler = MsalSettings.UseWindowsAuth ? new HttpClientHandler { UseDefaultCredentials = true } : new HttpClientHandler();
                httpClientHandler.ServerCertificateCustomValidationCallback = JstCertValidator.ValidateJetGeneratedSslCertHandler;
                using var httpClient = new HttpClient(httpClientHandler) { BaseAddress = new Uri(baseAddress) };
                var serviceRoute = MsalSettings.UseWindowsAuth ? "MsalCacheService/windows/v1.0/" : "MsalCacheService/v1.0/";
                var soapRequest = new HttpRequestMessage(HttpMethod.Post, serviceRoute);
                // The SOAPAction value is the contract namespace plus the method name passed in,
                // for example GetMsalCache or SetMsalCache.
                soapRequest.Headers.Add("SOAPAction", $"https://BelroTia/PrinoRio/Services/2018/9/IMsalCacheService/{methodName}");
                string request = await BuildSoapRequestMessageAsync(body);
                soapRequest.Content = new StringContent(request, System.Text.Encoding.UTF8, "text/xml");
                // The body is read as a string whatever the HTTP status, so an error response
                // reaches the caller as text to parse.
                result = await httpClient.SendAsync(soapRequest).Result.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        private static async Task<string> BuildSoapRequestMessageAsync(string body)
        {
            // A new session identifier is made for each request. The access token is fetched only
            // when Windows authentication is off. The version is this assembly's version.
            string sessionIdentifier = Guid.NewGuid().ToString(),
                accessToken = !MsalSettings.UseWindowsAuth ? await GetAccessTokenAsync() : string.Empty,
                version = typeof(MsalCacheServiceHandler).Assembly.GetName().Version.ToString();
            // Header values are joined in as raw strings. The culture is sent as its numeric LCID
            // and the time zone as whole minutes from UTC, so a UTC+05:30 zone gives 330 and
            // UTC-08:00 gives -480.
            string request = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                                  "<s:Header>" +
                                      "<sessionIdentifier xmlns=\"http://www.belrotia.com/Jet.Configuration.Shared\">" + sessionIdentifier + "</sessionIdentifier>" +
                                      (!MsalSettings.UseWindowsAuth ? "<AccessToken xmlns=\"http://www.belrotia.com/Jet.Configuration.Shared\">" + accessToken + "</AccessToken>" : string.Empty) +
                                      "<machine xmlns=\"http://www.belrotia.com/Jet.Configuration.Shared\">" + Environment.MachineName + "</machine>" +
                                      "<version xmlns=\"http://www.belrotia.com/Jet.Configuration.Shared\">" + version + "</version>" +
                                      "<applicationIdentifier xmlns=\"http://www.belrotia.com/Jet.Configuration.Shared\">Essentials</applicationIdentifier>" +
                                      string.Format("<culture xmlns=\"http://www.belrotia.com/Jet.Configuration.Shared\">{0}</culture>", CultureInfo.CurrentUICulture.LCID) +
                                      string.Format("<timezoneOffset xmlns=\"http://www.belrotia.com/Jet.Configuration.Shared\">{0}</timezoneOffset>", (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMinutes) +
                                      "<VsDebuggerCausalityData xmlns=\"http://schemas.microsoft.com/vstudio/diagnostics/servicemodelsink\"></VsDebuggerCausalityData>" +
                                  "</s:Header>" +
                                  body +
                              "</s:Envelope>";
            return request;
        }

        private static async Task<string> GetAccessTokenAsync()
        {
            string refreshToken = await RefreshTokenAsync();
            // An empty result is passed through unchanged. Otherwise the string is parsed as a
            // JWT, which throws if it is not well-formed, and its raw encoded form is returned.
            return string.IsNullOrEmpty(refreshToken) ? refreshToken : new JwtSecurityToken(refreshToken)?.RawData;
        }

        private static async Task<string> RefreshTokenAsync()
        {
            const string jstClientId = "YOUR_CLIENT_ID";
            // Both settings are checked before any network call, so a missing hub address or
            // refresh token fails at once with a specific exception.
            if (string.IsNullOrEmpty(MsalSettings.JetHubUri))
                throw new BelroTiaException(string.Format(StringResources.JetHubUriRequiredMessage, "Jet Hub"));
            if (string.IsNullOrEmpty(MsalSettings.RefreshToken))
                throw new MissingIdentityServerRefreshTokenException(string.Format(StringResources.UserMustLoginToOffice365MessageV2, "Jet Hub"));

            // If discovery fails, an empty dictionary comes back and the token_endpoint lookup
            // below throws KeyNotFoundException.
            var discoveryResponse = await GetDiscoveryResponseAsync(MsalSettings.JetHubUri);
            using var httpClient = new HttpClient();
            // A standard OAuth 2.0 refresh-token grant, sent as form-encoded fields.
            var content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("refresh_token", MsalSettings.RefreshToken),
                new KeyValuePair<string, string>("client_id", jstClientId),
                new KeyValuePair<string, string>("grant_type", "refresh_token")
            });
            var tokenEndpoint = discoveryResponse["token_endpoint"].ToString();
            using var response = httpClient.PostAsync(tokenEndpoint, content).Result;
            // A non-success status throws here, before the body is parsed.
            response.EnsureSuccessStatusCode();
            JObject tokenResponse = JObject.Parse(await response.Content.ReadAsStringAsync());
            // Only the access token is returned. If the response has no access_token property, the
            // indexer yields null and ToString throws.
            return tokenResponse["access_token"].ToString();
        }

        private static async Task<Dictionary<string, object>> GetDiscoveryResponseAsync(string jetHubUri)
        {
            const string identityServiceRoute = "identity";
            // A hub address with or without a trailing slash gives the same result: the address
            // followed by exactly one slash and then "identity".
            string identityHubUri = Combine(jetHubUri, identityServiceRoute);
            using var httpClient = new HttpClient();
            var discoveryResponse = httpClient.GetAsync(identityHubUri + "/.well-known/openid-configuration").Result;
            // A failure status or a null deserialization result falls through to an empty
            // dictionary instead of throwing.
            if (discoveryResponse.IsSuccessStatusCode)
            {
                var discoveryObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(await discoveryResponse.Content.ReadAsStringAsync());
                if (discoveryObject != null)
                    return discoveryObject;
            }
            return new Dictionary<string, object>();
        }

        private static string Combine(string uri1, string uri2)
        {
            // Both sides are trimmed before joining, so "a/" with "/b" and "a" with "b" both give
            // "a/b"; a null argument throws.
            uri1 = uri1.TrimEnd('/');
            uri2 = uri2.TrimStart('/');
            return uri1 + "/" + uri2;
        }
        #endregion
    }
}
