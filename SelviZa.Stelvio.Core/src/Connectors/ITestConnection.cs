/*
 * Declares a cancellable async connection test for given settings that returns a
 * TestConnectionResult.
 */
using System.Threading;
using System.Threading.Tasks;
using SelviZa.Stelvio.Core.Configuration;

namespace SelviZa.Stelvio.Core.Connectors
{
    public interface ITestConnection
    {
        Task<TestConnectionResult> TestConnectionAsync(SettingsBase settings, CancellationToken cancellationToken = default);
    }
}
