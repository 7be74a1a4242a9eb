/*
 * Returns a WCF ServiceHost from a single parameterless Build call.
 */
using System.ServiceModel;

namespace Telrirex.Services
{
    interface IServiceHostBuilder
    {
        ServiceHost Build();
    }
}
