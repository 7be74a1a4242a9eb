using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SelviZa.Stelvio.Logging.Externals.Aws4.Signers
{
    /// <summary>
    /// Common parts of AWS Signature Version 4 (HMAC-SHA256) request signing.
    /// </summary>
    public abstract class Aws4SignerBase
    {
        public const string SCHEME = "AWS4";
        public const string ALGORITHM = "HMAC-SHA256";
        public const string TERMINATOR = "aws4_request";
        public const string ISO8601_BASIC_FORMAT = "yyyyMMddTHHmmssZ";
        public const string DATE_STRING_FORMAT = "yyyyMMdd";
        public const string X_AMZ_DATE = "X-Amz-Date";

        public Uri EndpointUri { get; set; }
        public string HttpMethod { get; set; }
        public string Region { get; set; }
        public string Service { get; set; }

        public static HashAlgorithm CreateCanonicalRequestHashAlgorithm()
        {
            return SHA256.Create();
        }

        public static string ToHexString(byte[] data, bool lowercase)
        {
            var builder = new StringBuilder(data.Length * 2);
            foreach (var b in data)
            {
                builder.Append(b.ToString(lowercase ? "x2" : "X2"));
            }

            return builder.ToString();
        }

        /// <summary>Header names, lower-cased, sorted and joined by ';'.</summary>
        protected static string CanonicalizeHeaderNames(IDictionary<string, string> headers)
        {
            return string.Join(";", headers.Keys.Select(k => k.ToLowerInvariant()).OrderBy(k => k, StringComparer.Ordinal));
        }

        /// <summary>One "name:value" line per header, names lower-cased and sorted, values trimmed.</summary>
        protected static string CanonicalizeHeaders(IDictionary<string, string> headers)
        {
            var builder = new StringBuilder();
            foreach (var header in headers.OrderBy(h => h.Key.ToLowerInvariant(), StringComparer.Ordinal))
            {
                builder.Append(header.Key.ToLowerInvariant()).Append(':').Append(header.Value?.Trim()).Append('\n');
            }

            return builder.ToString();
        }

        protected static string CanonicalResourcePath(Uri endpointUri)
        {
            var path = endpointUri.AbsolutePath;
            if (string.IsNullOrEmpty(path))
            {
                return "/";
            }

            return string.Join("/", path.Split('/').Select(Uri.EscapeDataString));
        }

        protected static byte[] ComputeKeyedHash(byte[] key, string data)
        {
            using (var hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(Encoding.UTF8.GetBytes(data));
            }
        }

        /// <summary>kSigning = HMAC(HMAC(HMAC(HMAC("AWS4" + secret, date), region), service), "aws4_request").</summary>
        protected static byte[] DeriveSigningKey(string awsSecretKey, string dateStamp, string region, string service)
        {
            var key = ComputeKeyedHash(Encoding.UTF8.GetBytes(SCHEME + awsSecretKey), dateStamp);
            key = ComputeKeyedHash(key, region);
            key = ComputeKeyedHash(key, service);
            return ComputeKeyedHash(key, TERMINATOR);
        }
    }

    /// <summary>
    /// Signs a request for sending the signature in the Authorization header.
    /// </summary>
    public class Aws4SignerForAuthorizationHeader : Aws4SignerBase
    {
        /// <summary>
        /// Adds the X-Amz-Date and Host headers to <paramref name="headers"/>, signs them with the
        /// body hash, and returns the Authorization header value.
        /// </summary>
        public string ComputeSignature(IDictionary<string, string> headers, string queryParameters, string bodyHash,
            string awsAccessKey, string awsSecretKey, DateTime requestDateTime)
        {
            var dateTimeStamp = requestDateTime.ToString(ISO8601_BASIC_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
            var dateStamp = requestDateTime.ToString(DATE_STRING_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
            headers[X_AMZ_DATE] = dateTimeStamp;
            headers["Host"] = EndpointUri.IsDefaultPort ? EndpointUri.Host : EndpointUri.Host + ":" + EndpointUri.Port;

            var signedHeaders = CanonicalizeHeaderNames(headers);
            var canonicalRequest = string.Join("\n", HttpMethod, CanonicalResourcePath(EndpointUri), queryParameters ?? string.Empty,
                CanonicalizeHeaders(headers), signedHeaders, bodyHash);

            string canonicalRequestHash;
            using (var hash = CreateCanonicalRequestHashAlgorithm())
            {
                canonicalRequestHash = ToHexString(hash.ComputeHash(Encoding.UTF8.GetBytes(canonicalRequest)), true);
            }

            var scope = $"{dateStamp}/{Region}/{Service}/{TERMINATOR}";
            var stringToSign = $"{SCHEME}-{ALGORITHM}\n{dateTimeStamp}\n{scope}\n{canonicalRequestHash}";
            var signature = ComputeKeyedHash(DeriveSigningKey(awsSecretKey, dateStamp, Region, Service), stringToSign);

            return $"{SCHEME}-{ALGORITHM} Credential={awsAccessKey}/{scope}, SignedHeaders={signedHeaders}, Signature={ToHexString(signature, true)}";
        }
    }
}
