/*
 * Declares asynchronously fetching a named secret as type T, with a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SelviZa.Stelvio.Core.Utils
{
    public interface ISecretsManagerProvider
    {
        Task<T> GetSecretAsync<T>(string secretName, CancellationToken cancellationToken);
    }
}
