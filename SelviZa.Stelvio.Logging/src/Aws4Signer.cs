/*
 * Builds the headers that sign an HTTP request with AWS Signature Version 4. The body is hashed,
 * and that hash and the content type are put in a header dictionary. The dictionary is passed to
 * Aws4SignerForAuthorizationHeader, whose result is added back as Authorization. Credentials,
 * service and region are fixed at construction; only the clock can be replaced.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using SelviZa.Stelvio.Logging.Externals.Aws4.Signers;

namespace SelviZa.Stelvio.Logging
{
    public class Aws4Signer
    {
        private readonly string _awsAccessKey;
        private readonly string _awsSecretKey;
        private readonly string _region;
        private readonly string _service;

        public Aws4Signer(string awsAccessKey, string awsSecretKey, string service, string region)
        {
            // Each argument is checked in parameter order and rejected if null, empty or
            // whitespace only, so the first bad one is the one reported.
            if (string.IsNullOrWhiteSpace(awsAccessKey))
                throw new ArgumentException("Parameter 'awsAccessKey' cannot be null or empty.", nameof(awsAccessKey));
            _awsAccessKey = awsAccessKey;

            if (string.IsNullOrWhiteSpace(awsSecretKey))
                throw new ArgumentException("Parameter 'awsSecretKey' cannot be null or empty.", nameof(awsSecretKey));
            _awsSecretKey = awsSecretKey;

            if (string.IsNullOrWhiteSpace(service))
                throw new ArgumentException("Parameter 'service' cannot be null or empty.", nameof(service));
            _service = service;

            if (string.IsNullOrWhiteSpace(region))
                throw new ArgumentException("Parameter 'region' cannot be null or empty.", nameof(region));
            _region = region;

            UtcNow = () => DateTime.UtcNow;
        }

        /// <summary>
        /// Clock for the signature timestamp, read once per Sign call. It defaults to
        /// DateTime.UtcNow and can be set to return a fixed time.
        /// </summary>
        public Func<DateTime> UtcNow { get; set; }

        public Dictionary<string, string> Sign(Uri endpoint, string httpMethod, string contentType, byte[] content)
        {
            var sigHeaders = new Dictionary<string, string>();

            byte[] hash;
            using (HashAlgorithm hashAlgorithm = Aws4SignerBase.CreateCanonicalRequestHashAlgorithm())
                hash = hashAlgorithm.ComputeHash(content);
            // The same hex string is used both as the X-Amz-Content-SHA256 header and as the
            // payload hash given to ComputeSignature, so both describe the same body bytes.
            var hashString = Aws4SignerBase.ToHexString(hash, true);

            sigHeaders["Content-Type"] = contentType;
            sigHeaders["X-Amz-Content-SHA256"] = hashString;

            var signer = new Aws4SignerForAuthorizationHeader
            {
                EndpointUri = endpoint,
                HttpMethod = httpMethod,
                Service = _service,
                Region = _region
            };

            // sigHeaders is passed in holding only Content-Type and X-Amz-Content-SHA256;
            // Authorization is added after the signature is computed.
            var authorization = signer.ComputeSignature(sigHeaders, string.Empty, hashString, _awsAccessKey, _awsSecretKey, UtcNow());

            sigHeaders["Authorization"] = authorization;

            // The caller gets three entries, Content-Type, X-Amz-Content-SHA256 and Authorization,
            // to attach to the outgoing request.
            return sigHeaders;
        }
    }
}
