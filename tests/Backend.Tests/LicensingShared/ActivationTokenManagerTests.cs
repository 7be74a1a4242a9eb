/*
 * Checks that the shared activation token manager ends up with no token when no token file exists,
 * and also when a saved token has expired and its renewal is refused. The stub product records the
 * code it was asked to activate and then throws, so each test checks both the manager's result and
 * the code it tried to activate with. Both tests run through the manager's single shared instance.
 * Tests in the same named collection do not run in parallel with each other.
 */
using System;
using System.IO;
using GartaDex;
using Telrirex.Licensing.Shared;
using Telrirex.Services.Shared.Models.Activation;
using Xunit;

namespace Backend.Tests.LicensingShared
{
    [Collection("ActivationTokenManager")]
    public class ActivationTokenManagerTests
    {
        /// <summary>
        /// The licence server as it is here: it refuses every activation.
        /// </summary>
        private class RefusingProduct : IProduct
        {
            /// <summary>
            /// Stays null until Activate runs, so a non-null value proves the manager attempted
            /// activation.
            /// </summary>
            public Guid? AskedCode { get; private set; }

            public EditionType Edition => default;

            public void Setup() { }

            public ActivationRequest GetActivationRequest(Guid activationCode = default) => throw new NotSupportedException();

            public ActivationToken Activate(Guid activationCode = default)
            {
                AskedCode = activationCode;
                throw new InvalidOperationException("Activation refused.");
            }

            public LicenseInfoToken GetLicenseInfo(Guid activationCode) => throw new NotSupportedException();

            /// <summary>
            /// A token dated one day in the past, as in the second test, fails this check and sends
            /// the manager to Activate.
            /// </summary>
            public bool TokenIsValid(ActivationToken activationToken) => activationToken.ExpirationDate > DateTime.UtcNow;
        }

        private static string TokenPath => Path.Combine(EnvironmentUtility.ApplicationDataPath, "Activation.token");

        [Fact]
        public void MissingTokenGetsNoLicence()
        {
            // Deleting from both application data folders keeps a leftover token from answering
            // the first test; File.Delete does nothing when the file is absent.
            File.Delete(TokenPath);
            File.Delete(Path.Combine(EnvironmentUtility.LocalApplicationDataPath, "Activation.token"));
            var product = new RefusingProduct();
            ActivationTokenManager.Instance.Initialize(product);

            Assert.Null(ActivationTokenManager.Instance.GetActivationToken());
            // Guid.Empty rather than null shows the manager still called Activate, with the
            // default code, when it had no token.
            Assert.Equal(Guid.Empty, product.AskedCode);
        }

        [Fact]
        public void ExpiredTokenIsNotKeptWhenRenewalIsRefused()
        {
            var code = Guid.NewGuid();
            // The expiry one day back makes TokenIsValid false, so the manager must renew with
            // this token's code.
            new ActivationToken(code, null, null, Environment.UserDomainName, Environment.UserName) { ExpirationDate = DateTime.UtcNow.AddDays(-1) }.Save(TokenPath);
            try
            {
                var product = new RefusingProduct();
                ActivationTokenManager.Instance.Initialize(product);

                Assert.Null(ActivationTokenManager.Instance.GetActivationToken());
                // Renewal was requested with the saved token's code, and the refusal left no token
                // behind.
                Assert.Equal(code, product.AskedCode);
            }
            finally
            {
                // Removing the file keeps this expired token from reaching later tests.
                File.Delete(TokenPath);
            }
        }
    }
}
