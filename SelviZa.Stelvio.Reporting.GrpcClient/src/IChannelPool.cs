using System.Threading.Tasks;
using Grpc.Core;

namespace SelviZa.Stelvio.Reporting.GrpcClient
{
	/// <summary>
	///     This interface exposes methods to interact with the <see cref="IChannelPool" />.
	/// </summary>
	public interface IChannelPool
	{
		/// <summary>
		///     Decrement the count of usages of a channel.
		/// </summary>
		/// <param name="connectionString">The connection string that is used as the key for the channel.</param>
		/// <returns>An awaitable <see cref="Task" />.</returns>
		Task DecrementChannelUsageAsync(string connectionString);

		/// <summary>
		///     Get a channel given the <paramref name="connectionString" />.
		/// </summary>
		/// <param name="connectionString">The connection string that can be used to get a channel.</param>
		/// <returns>An instance of <see cref="ChannelBase" /> to use to communicate with the server.</returns>
		ChannelBase GetChannel(string connectionString);
	}
}
