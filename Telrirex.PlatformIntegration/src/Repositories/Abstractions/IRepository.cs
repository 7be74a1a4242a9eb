using Grpc.Core;
using Telrirex.PlatformIntegration.Models.Configs;
using Telrirex.PlatformIntegration.Models.ProductApi;

namespace Telrirex.PlatformIntegration.Repositories.Abstractions;

/// <summary>
/// Defines the contract for platform-specific resource integration within the cloud environment.
/// </summary>
/// <remarks>Implementations of this interface should provide the necessary configuration variables
/// and create the gRPC channel used to reach the platform services.</remarks>
public interface IRepository
{
    ICloudConfigurationVariables ConfigurationVariables { get; }
    /// <summary>
    /// The request argument is optional and defaults to null, so a channel can be created without
    /// one.
    /// </summary>
    ChannelBase CreateGrpcChannel(BaseRequest request = null);
}
