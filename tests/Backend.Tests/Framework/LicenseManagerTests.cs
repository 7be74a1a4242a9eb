using System;
using System.IO;
using GartaDex;
using Telrirex.Data.Shared.Ado;
using Telrirex.Framework;
using Telrirex.Licensing.Shared;
using Xunit;

namespace Backend.Tests.Framework
{
    /// <summary>
    /// The add-in's licence check with the professional product; the activation server here is
    /// out of reach, so every activation fails. The token manager and its token file are shared.
    /// </summary>
    [Collection("ActivationTokenManager")]
    public class LicenseManagerTests
    {
        [Fact]
        public void WithoutATokenAndWithTheActivationServerOutOfReachNothingIsAllowed()
        {
            File.Delete(Path.Combine(EnvironmentUtility.ApplicationDataPath, "Activation.token"));
            File.Delete(Path.Combine(EnvironmentUtility.LocalApplicationDataPath, "Activation.token"));
            ActivationTokenManager.Instance.Initialize(new BelroTiaProfessionalProduct(Environment.UserName));

            // Activating with a code asks the activation server, which cannot be reached.
            Assert.Null(ActivationTokenManager.Instance.GetActivationToken(Guid.NewGuid()));

            LicenseManager.Instance.Reset();

            Assert.False(LicenseManager.Instance.AllowDesign);
            Assert.False(LicenseManager.Instance.AllowView);
            Assert.Equal(UserTypes.Invalid, LicenseManager.Instance.GetCurrentUserType(new AdoDataSourceInfo("Sales", false)));
            Assert.False(File.Exists(Path.Combine(EnvironmentUtility.ApplicationDataPath, "Activation.token")));
        }
    }
}
