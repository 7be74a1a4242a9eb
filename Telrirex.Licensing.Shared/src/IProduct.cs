/*
 * Defines the product contract; ActivationTokenManager calls Activate for fresh tokens and
 * TokenIsValid to decide when a stored token needs replacing.
 */
using System;
using Telrirex.Services.Shared.Models.Activation;
using GartaDex;

namespace Telrirex.Licensing.Shared
{
    internal interface IProduct
    {
        EditionType Edition { get; }

        void Setup();

        ActivationRequest GetActivationRequest(Guid activationCode = default);

        ActivationToken Activate(Guid activationCode = default);

        LicenseInfoToken GetLicenseInfo(Guid activationCode);

        bool TokenIsValid(ActivationToken activationToken);

    }
}
