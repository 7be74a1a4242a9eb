/*
 * Tests the licensing window's view models without WPF. The code page enables activation only once
 * it has a code, and reports a validation error until then. The start page, without Windows
 * sign-in, offers only the service-tier route. The details page, when the product refuses every
 * request, shows the refusal as a designer line. The activation token manager is a single shared
 * instance, so the tests using it run alone.
 */
using System;
using GartaDex;
using TalbeTia;
using Telrirex.Licensing.Shared;
using Telrirex.Licensing.ViewModels;
using Telrirex.Services.Shared.Models.Activation;
using Xunit;

namespace Backend.Tests.Licensing
{
    /// <summary>
    /// The activation pages of the licensing window (their view models; the window is WPF).
    /// </summary>
    [Collection("JetSettings")]
    public class ActivationPageTests : IDisposable
    {
        /// <summary>
        /// Reloading discards any settings a test changed, such as the configurator's sign-in mode.
        /// </summary>
        public void Dispose()
        {
            JetSettings.Instance.Reload();
        }

        [Fact]
        public void TheCodePageAsksForACodeBeforeItCanActivate()
        {
            var page = new ActivationCodeViewModel();

            Assert.False(page.ActivateEnabled);
            // The indexer returns the validation error for a property; before a code is entered
            // there is one.
            Assert.False(string.IsNullOrEmpty(page[nameof(page.ActivationCode)]));

            page.ActivationCode = Guid.NewGuid();

            Assert.True(page.ActivateEnabled);
            // After a code is set, there is no error for that property.
            Assert.Null(page[nameof(page.ActivationCode)]);
        }

        [Fact]
        public void WithoutWindowsSignInOnlyTheServiceTierIsOffered()
        {
            // The service-tier page's configurator is the one the window hands to the start page.
            var configurator = new ActivateViaServiceTierViewModel().Configurator;
            // With Windows sign-in off, the start page must fall back to the service tier.
            configurator.UseWindowsAuth = false;

            var page = new ActivateViewModel(false, configurator);

            // PrinoRio is the only route left; online, e-mail and token entry are all off, and a
            // message explains why.
            Assert.True(page.ActivateViaPrinoRioEnabled);
            Assert.False(page.ActivateOnlineEnabled || page.ActivateViaEmailEnabled || page.EnterActivationTokenEnabled);
            Assert.True(page.ShowOptionsDisabledMessage);
        }
    }

    /// <summary>
    /// The activation token manager is one instance for the whole add-in: run alone.
    /// </summary>
    [CollectionDefinition("ActivationTokenManager", DisableParallelization = true)]
    public class ActivationTokenManagerCollection
    {
    }

    /// <summary>
    /// Shares the collection with the licence manager tests because both initialize the same token
    /// manager.
    /// </summary>
    [Collection("ActivationTokenManager")]
    public class LicenceDetailsTests
    {
        /// <summary>
        /// The licence server as it is here: it refuses every request.
        /// </summary>
        private class RefusingProduct : IProduct
        {
            /// <summary>
            /// The default edition is enough; no test reads it.
            /// </summary>
            public EditionType Edition => default;

            public void Setup() { }

            public ActivationRequest GetActivationRequest(Guid activationCode = default) => throw new InvalidOperationException("Licence server refused.");

            public ActivationToken Activate(Guid activationCode = default) => throw new InvalidOperationException("Licence server refused.");

            public LicenseInfoToken GetLicenseInfo(Guid activationCode) => throw new InvalidOperationException("Licence server refused.");

            /// <summary>
            /// Every token is rejected, as every server call is.
            /// </summary>
            public bool TokenIsValid(ActivationToken activationToken) => false;
        }

        [Fact]
        public void ARefusedUserListShowsTheRefusalInsteadOfUsers()
        {
            // Initialize replaces the product the shared manager talks to, so the user lists below
            // come from RefusingProduct.
            ActivationTokenManager.Instance.Initialize(new RefusingProduct());
            var token = new ActivationToken(Guid.NewGuid(), null, null, Environment.UserDomainName, Environment.UserName);

            // Building the details asks the product for licence info, and that call throws.
            var details = new ActivationTokenInfoViewModel(token);

            Assert.Empty(details.Viewers);
            var line = Assert.Single(details.Designers);
            // The exception message is shown as the single designer line, and the viewer list
            // stays empty.
            Assert.Contains("Licence server refused.", line);
        }
    }
}
